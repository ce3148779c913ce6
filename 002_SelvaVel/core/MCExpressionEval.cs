using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// Numeric evaluation of expressions against the lists it was given: the result is a real or
    /// complex scalar or a matrix, each a new object without name and expression. Errors are
    /// exceptions whose Message the windows show; the evaluation honours MCTask.cancellationToken.
    /// depth is the nesting depth the evaluation starts with (the windows pass 0).
    /// </summary>
    public partial class MCExpressionEval : MCExpression
    {
        public MCExpressionEval(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl) : base(sl, ml, fl) { }
        public MCExpressionEval(MCExpression other) : base(other) { }

        public MCSymTab eval(string s, int depth = 0)
        {
            return toSymTab(new MCExprNumericEngine(this).walk(prepareForProcessing(s), depth));
        }
        /// <summary>
        /// The value of the function's definition; an abstract function has none.
        /// </summary>
        public MCSymTab eval(MCFct f, int depth = 0)
        {
            if (f.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT) throw new Exception("Die Funktion [" + f.name + "] ist abstrakt definiert und kann nicht numerisch berechnet werden!");
            return eval(f.fctStr, depth);
        }
        /// <summary>
        /// A matrix of the values of m's elements: an element with an expression gets its value,
        /// one without keeps its number.
        /// </summary>
        public MCSymTab eval(MCMat m, int depth = 0)
        {
            MCExprNumericEngine engine = new MCExprNumericEngine(this);
            MCMat r = new MCMat(string.Empty, m.rows, m.columns);
            for (int i = 0; i < m.rows; i++)
            {
                for (int k = 0; k < m.columns; k++)
                {
                    if (string.IsNullOrEmpty(m.m[i, k].str_value)) r.m[i, k].getNumericValueFrom(m.m[i, k]);
                    else r.m[i, k] = toScalar(engine.walk(prepareForProcessing(m.m[i, k].str_value), depth), "Das Element [" + (i + 1) + "," + (k + 1) + "] ist kein Skalar!");
                }
            }
            return new MCSymTab(string.Empty) { id = MCSymTab.MCExprId.MCMatrix, mcMat = r };
        }

        internal static MCSymTab toSymTab(MCExprValue<Complex> v)
        {
            return toSymTab(v, toScalar);
        }
        /// <summary>
        /// A scalar or matrix result, each value made a scalar by toScalar.
        /// </summary>
        internal static MCSymTab toSymTab<T>(MCExprValue<T> v, Func<T, MCScalar> toScalar)
        {
            MCSymTab r = new MCSymTab(string.Empty);
            if (v.isMatrix)
            {
                r.id = MCSymTab.MCExprId.MCMatrix;
                r.mcMat = new MCMat(string.Empty, v.m.GetLength(0), v.m.GetLength(1));
                for (int i = 0; i < r.mcMat.rows; i++) for (int k = 0; k < r.mcMat.columns; k++) r.mcMat.m[i, k] = toScalar(v.m[i, k]);
            }
            else
            {
                r.id = MCSymTab.MCExprId.MCScalar;
                r.mcScalar = toScalar(v.s);
            }
            return r;
        }
        internal static MCScalar toScalar(Complex z)
        {
            MCScalar s = new MCScalar(z.Real);
            if (z.Imaginary != 0)
            {
                s.valueType = MCScalar.MCScalarValueType.COMPLEX;
                s.z_value = z;
            }
            return s;
        }
        private static MCScalar toScalar(MCExprValue<Complex> v, string errNoScalar)
        {
            return v.isMatrix ? throw new Exception(errNoScalar) : toScalar(v.s);
        }

        /// <summary>
        /// True if fctStr refers to name, directly or through the definitions of the scalars,
        /// matrices and functions it uses. The element called name is not read, so a matrix
        /// checks each of its cells without going through all of them again.
        /// </summary>
        public bool checkForEndlessLoop(string fctStr, string name)
        {
            return MCVarious.isCyclicWith(mcScalarList, mcMatList, mcFctList, name, new List<MCScalar>(), new List<MCMat>(), new List<MCFct> { new MCFct(name, fctStr) });
        }

        /// <summary>
        /// True if the expression can only be handled symbolically: it uses, directly or through
        /// the functions it calls, an abstract function, a draft or a name in no list.
        /// </summary>
        public bool containsExclusiveFunctions(string fctStr)
        {
            return usesName(MCExprNode.parse(fctStr), nm =>
            {
                MCFct f = findFct(nm);
                MCScalar s = findScalar(nm);
                MCMat m = findMat(nm);
                return f?.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT || s?.scalarType == MCScalar.MCScalarType.DRAFT ||
                    m?.getMatrixType() == MCMat.MCMatValueType.DRAFT || (f == null && s == null && m == null && !constantNames.Contains(nm) &&
                    !scalarFunctionNames.Contains(nm) && !matrixFunctionNames.Contains(nm));
            }, new HashSet<string>(), new HashSet<string>());
        }
        /// <summary>
        /// False if name (a symbol or a function such as Sum) occurs in the expression or in the
        /// definitions of the functions it calls.
        /// </summary>
        public bool isReallyIndependentOf(string fctStr, string name)
        {
            return !usesName(MCExprNode.parse(fctStr), nm => string.CompareOrdinal(nm, name) == 0, new HashSet<string>(), new HashSet<string>());
        }
        /// <summary>
        /// True if a name of n passes test. Running variables of Sum and Product and the
        /// variables of a function called with arguments are bound and skipped.
        /// </summary>
        private bool usesName(MCExprNode n, Func<string, bool> test, HashSet<string> bound, HashSet<string> visited)
        {
            bound = new HashSet<string>(bound.Concat(n.allNodes().OfType<MCExprCall>()
                .Where(c => (c.name == "Sum" || c.name == "Product") && c.args.Length == 4 && c.args[1] is MCExprSym).Select(c => ((MCExprSym)c.args[1]).name)));
            foreach (MCExprNode x in n.allNodes())
            {
                bool isCall = x is MCExprCall;
                string nm = (x as MCExprSym)?.name ?? (x as MCExprCall)?.name;
                if (nm == null || (!isCall && bound.Contains(nm))) continue;
                if (test(nm)) return true;
                MCFct f = findFct(nm);
                if (f == null || f.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT || string.IsNullOrWhiteSpace(f.fctStr) || !visited.Add(nm)) continue;
                HashSet<string> vars = isCall ? new HashSet<string>(rxUserSymbol.Matches(f.dependencyStr ?? string.Empty).Select(v => v.Value)) : new HashSet<string>();
                if (usesName(MCExprNode.parse(f.fctStr), test, vars, visited)) return true;
            }
            return false;
        }
    }
}
