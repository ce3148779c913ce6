using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// The parts of MCVarious that evaluate expressions: the syntax check of validationCheck,
    /// the cross-check of stored values against their expressions, and the Werte-Update.
    /// </summary>
    public static partial class MCVarious
    {
        /// <summary>
        /// In and out object of valueUpdate, which the windows run in a task.
        /// </summary>
        public class MCValueUpdateObjPassed
        {
            public enum RCCode { NO_ERROR = 0, EXCEPTION, CANCELLED_BY_USER }

            public List<MCScalar> mcScalarList;
            public List<MCMat> mcMatList;
            public List<MCFct> mcFctList;
            public List<VAElement> mcVAElementList;
            public RCCode rc = RCCode.NO_ERROR;
            public string excStr = string.Empty;
        }

        /// <summary>
        /// The message of the first expression of the items that does not parse, null if all do.
        /// </summary>
        private static string getSyntaxError(List<MCScalar> itemS, List<MCMat> itemM, List<MCFct> itemF)
        {
            IEnumerable<string> texts = itemS.Select(x => x.str_value).Concat(itemM.SelectMany(x => x.m.Cast<MCScalar>().Select(e => e.str_value)))
                .Concat(itemF.Select(x => x.fctStr)).Where(x => !string.IsNullOrWhiteSpace(x));
            foreach (string text in texts)
            {
                try
                {
                    MCExprNode.parse(text);
                }
                catch (FormatException e)
                {
                    return e.Message;
                }
            }
            return null;
        }

        /// <summary>
        /// The deviation of b from a relative to a: |a - b| / |a|.
        /// </summary>
        public static double deltaPrecision(MCScalar a, MCScalar b)
        {
            return MCScalar.abs(a - b) / MCScalar.abs(a);
        }
        /// <summary>
        /// True if value and expression of each element agree (toleranceForSymbolic, relative,
        /// absolute near 0), so a numeric operation works on current values. Otherwise it shows
        /// why and returns false. Drafts have no value and are left out.
        /// </summary>
        public static bool symbolicNumericGegencheck(MCExpressionEval e, MCMat mcMat)
        {
            for (int i = 0; i < mcMat.rows; i++)
                for (int k = 0; k < mcMat.columns; k++)
                    if (!gegencheck(e, mcMat.m[i, k], "des Elements [" + (i + 1) + "," + (k + 1) + "] der Matrix [" + mcMat.name + "]")) return false;
            return true;
        }
        public static bool symbolicNumericGegencheck(MCExpressionEval e, MCScalar s)
        {
            return gegencheck(e, s, "des Skalars [" + s.name + "]");
        }
        private static bool gegencheck(MCExpressionEval e, MCScalar s, string what)
        {
            if (s.scalarType == MCScalar.MCScalarType.DRAFT || string.IsNullOrEmpty(s.str_value)) return true;
            string err;
            try
            {
                MCSymTab r = e.eval(s.str_value, 0);
                double tol = MCOptions.getMainOptionElement().toleranceForSymbolic;
                bool agree = r.isScalar() && (MCScalar.abs(s) >= 1e-15 ? deltaPrecision(s, r.mcScalar) <= tol : MCScalar.abs(r.mcScalar) <= tol);
                if (agree) return true;
                err = "Der Wert " + what + " stimmt nicht mit seinem Ausdruck [" + s.str_value + "] überein! Bitte führen Sie zuerst ein Werte-Update durch.";
            }
            catch (Exception ex) when (!MCTask.isOperationCanceledException(ex))
            {
                err = "Der Ausdruck " + what + " kann nicht berechnet werden:\r\n\n" + ex.Message;
            }
            showMessage(err);
            return false;
        }

        /// <summary>
        /// Werte-Update: computes every scalar and matrix element from its expression, and every
        /// computed function (type SCALAR or MATRIX) with its target, in the order of their
        /// dependencies, in place. Drafts, abstract and symbolic functions stay. rc is NO_ERROR
        /// and excStr a summary, or EXCEPTION and excStr the elements that failed.
        /// </summary>
        public static void valueUpdate(MCValueUpdateObjPassed p)
        {
            List<MCScalar> sl = p.mcScalarList ?? new List<MCScalar>();
            List<MCMat> ml = p.mcMatList ?? new List<MCMat>();
            List<MCFct> fl = p.mcFctList ?? new List<MCFct>();
            MCExpressionEval ev = new MCExpressionEval(sl, ml, fl);
            Func<MCFct, bool> isComputed = f => f.mcFctAbstract != MCFct.MCFctAbstract.IS_ABSTRACT && !string.IsNullOrWhiteSpace(f.fctStr) &&
                (f.mcFctType == MCFct.MCFctType.SCALAR || f.mcFctType == MCFct.MCFctType.MATRIX);

            Dictionary<string, HashSet<string>> deps = getDependencies(sl, ml, fl);
            foreach (MCFct f in fl.Where(isComputed)) deps.GetValueOrDefault(f.targetName ?? string.Empty)?.Add(f.name);
            string errors = string.Empty;
            List<string> order = new List<string>();
            HashSet<string> done = new HashSet<string>();
            foreach (string n in deps.Keys.Where(x => isCyclic(deps, x)))
            {
                errors += "- [" + n + "] ist zyklisch definiert.\r\n";
                done.Add(n);
            }
            Action<string> visit = null;
            visit = n =>
            {
                if (!done.Add(n)) return;
                foreach (string d in deps[n]) visit(d);
                order.Add(n);
            };
            deps.Keys.ToList().ForEach(visit);

            int nS = 0, nM = 0, nF = 0;
            foreach (string n in order)
            {
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    foreach (MCScalar s in sl.Where(x => x.name == n && x.scalarType != MCScalar.MCScalarType.DRAFT && !string.IsNullOrEmpty(x.str_value)))
                    {
                        s.getNumericValueFrom(scalarOf(ev.eval(s.str_value, 0)));
                        nS++;
                    }
                    foreach (MCMat m in ml.Where(x => x.name == n))
                    {
                        List<MCScalar> elements = m.m.Cast<MCScalar>().Where(x => x.scalarType != MCScalar.MCScalarType.DRAFT && !string.IsNullOrEmpty(x.str_value)).ToList();
                        elements.ForEach(x => x.getNumericValueFrom(scalarOf(ev.eval(x.str_value, 0))));
                        if (elements.Count > 0) nM++;
                    }
                    foreach (MCFct f in fl.Where(x => x.name == n && isComputed(x)))
                    {
                        MCSymTab r = ev.eval(f, 0);
                        if (r.isScalar())
                        {
                            (f.mcScalar_result ??= new MCScalar(f.targetName)).getNumericValueFrom(r.mcScalar);
                            sl.Find(x => x.name == f.targetName)?.getNumericValueFrom(r.mcScalar);
                        }
                        else
                        {
                            r.mcMat.name = f.targetName;
                            f.mcMat_result = r.mcMat.getCopy();
                            MCMat target = ml.Find(x => x.name == f.targetName);
                            if (target?.rows == r.mcMat.rows && target.columns == r.mcMat.columns) target.getNumericValuesFrom(r.mcMat);
                            else if (target != null) r.mcMat.copyTo(target);
                        }
                        nF++;
                    }
                }
                catch (Exception e) when (!MCTask.isOperationCanceledException(e))
                {
                    errors += "- [" + n + "]: " + e.Message + "\r\n";
                }
            }
            p.rc = errors.Length == 0 ? MCValueUpdateObjPassed.RCCode.NO_ERROR : MCValueUpdateObjPassed.RCCode.EXCEPTION;
            p.excStr = errors.Length == 0 ? "Werte-Update abgeschlossen: " + nS + " Skalar(e), " + nM + " Matrix(en) und " + nF + " Funktion(en) neu berechnet." :
                "Folgende Elemente konnten nicht neu berechnet werden:\r\n\n" + errors;
        }
        private static MCScalar scalarOf(MCSymTab r)
        {
            return r.isScalar() ? r.mcScalar : throw new Exception("Das Ergebnis ist kein Skalar!");
        }
    }
}
