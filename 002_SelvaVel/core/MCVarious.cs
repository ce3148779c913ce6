using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// Helpers shared by the windows: placing scalars, matrices and functions in the model lists
    /// (one name names one element of one kind), their validation before they are placed, and the
    /// global list of coordinate systems.
    /// </summary>
    public static partial class MCVarious
    {
        /// <summary>
        /// Which lists a placeMC*InList call changed.
        /// </summary>
        public class MCReg
        {
            public bool scalarListChanged;
            public bool matListChanged;
            public bool fctListChanged;
        }

        public static readonly VACoordSys vaCoordSys_Kartesian = new VACoordSys("Kartesisch", VACoordSys.VACoordSys_Type.KARTESIAN);
        /// <summary>
        /// The shipped coordinate systems followed by the user-defined ones of the model; the
        /// user-defined objects are the same as in the model's VA element list.
        /// </summary>
        public static List<VACoordSys> vaCoordSys_List = new List<VACoordSys> { vaCoordSys_Kartesian };

        /// <summary>
        /// Back to the shipped coordinate systems only.
        /// </summary>
        public static void resetVACoordSys_List()
        {
            vaCoordSys_List.Clear();
            vaCoordSys_List.Add(vaCoordSys_Kartesian);
        }

        #region place in list
        /// <summary>
        /// Copies s into the scalar of the same name, or adds it, and removes a matrix or function of that name.
        /// </summary>
        public static MCReg placeMCScalarInList(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl, MCScalar s)
        {
            MCScalar found = sl.Find(x => string.CompareOrdinal(x.name, s.name) == 0);
            if (found == null) sl.Add(s); else s.copyTo(found);
            return new MCReg { scalarListChanged = true, matListChanged = ml.Remove(new MCMat(s.name)), fctListChanged = fl.Remove(new MCFct(s.name)) };
        }
        public static MCReg placeMCMatInList(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl, MCMat m)
        {
            MCMat found = ml.Find(x => string.CompareOrdinal(x.name, m.name) == 0);
            if (found == null) ml.Add(m); else m.copyTo(found);
            return new MCReg { matListChanged = true, scalarListChanged = sl.Remove(new MCScalar(m.name)), fctListChanged = fl.Remove(new MCFct(m.name)) };
        }
        public static MCReg placeMCFctInList(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl, MCFct f)
        {
            MCFct found = fl.Find(x => string.CompareOrdinal(x.name, f.name) == 0);
            if (found == null) fl.Add(f); else f.copyTo(found);
            return new MCReg { fctListChanged = true, scalarListChanged = sl.Remove(new MCScalar(f.name)), matListChanged = ml.Remove(new MCMat(f.name)) };
        }
        #endregion place in list

        #region validation
        /// <summary>
        /// True if s may be placed in the lists: its name is an identifier and not reserved, its
        /// definition parses and does not depend on itself, directly or through other elements. An
        /// element of the same name counts as replaced. On false the reason is shown.
        /// </summary>
        public static bool validationCheck(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl, MCScalar s)
        {
            return validationCheck(sl, ml, fl, s.name, new List<MCScalar> { s }, new List<MCMat>(), new List<MCFct>());
        }
        public static bool validationCheck(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl, MCMat m)
        {
            return validationCheck(sl, ml, fl, m.name, new List<MCScalar>(), new List<MCMat> { m }, new List<MCFct>());
        }
        public static bool validationCheck(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl, MCFct f)
        {
            return validationCheck(sl, ml, fl, f.name, new List<MCScalar>(), new List<MCMat>(), new List<MCFct> { f });
        }
        private static bool validationCheck(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl, string name,
            List<MCScalar> itemS, List<MCMat> itemM, List<MCFct> itemF)
        {
            string nameError = string.Empty;
            if (MCExpression.isValidName(name, ref nameError) != MCOptions.MCCheckIdentifierError.NONE)
            {
                showMessage(nameError);
                return false;
            }
            string syntaxError = getSyntaxError(itemS, itemM, itemF);
            if (syntaxError != null)
            {
                showMessage("Syntaxfehler in der Definition von [" + name + "]:\r\n\n" + syntaxError);
                return false;
            }
            if (isCyclicWith(sl, ml, fl, name, itemS, itemM, itemF))
            {
                showMessage("Die Definition von [" + name + "] ist rekursiv: [" + name + "] hängt über seine Definition von sich selbst ab!");
                return false;
            }
            return true;
        }
        private static void showMessage(string text)
        {
            MCTask.showMessage?.Invoke(text, "Fehler");
        }
        #endregion validation

        #region identifiers in expressions
        /// <summary>
        /// Start and length of every identifier in an expression text: a letter or '_' followed by
        /// letters, digits or '_'. Numbers, "2.5e-3" included, are skipped.
        /// </summary>
        private static List<(int start, int length)> getIdentifierSpans(string text)
        {
            List<(int, int)> spans = new List<(int, int)>();
            int i = 0;
            while (i < text.Length)
            {
                if (char.IsDigit(text[i]) || (text[i] == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1]))) i = MCExprParser.numberEnd(text, i);
                else if (char.IsLetter(text[i]) || text[i] == '_')
                {
                    int start = i;
                    for (i++; i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'); i++) ;
                    spans.Add((start, i - start));
                }
                else i++;
            }
            return spans;
        }
        internal static IEnumerable<string> getIdentifiers(string text)
        {
            return getIdentifierSpans(text ?? string.Empty).Select(x => text.Substring(x.start, x.length));
        }
        /// <summary>
        /// Replaces every whole-identifier occurrence of from by to; returns the number of replacements.
        /// </summary>
        internal static int exchangeIdentifier(ref string text, string from, string to)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            int count = 0;
            foreach ((int start, int length) in Enumerable.Reverse(getIdentifierSpans(text)))
            {
                if (length == from.Length && string.CompareOrdinal(text, start, from, 0, length) == 0)
                {
                    text = text.Substring(0, start) + to + text.Substring(start + length);
                    count++;
                }
            }
            return count;
        }
        #endregion identifiers in expressions

        #region dependencies
        /// <summary>
        /// For each scalar, matrix and function name, the other names of the lists its definition
        /// uses. Drafts are never evaluated and add no dependency.
        /// </summary>
        internal static Dictionary<string, HashSet<string>> getDependencies(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl)
        {
            Dictionary<string, HashSet<string>> deps = new Dictionary<string, HashSet<string>>();
            foreach (string n in sl.Select(x => x.name).Concat(ml.Select(x => x.name)).Concat(fl.Select(x => x.name))) deps[n] = new HashSet<string>();

            Action<string, IEnumerable<MCScalar>> addScalars = (n, scalars) =>
            {
                foreach (MCScalar s in scalars.Where(x => x.scalarType != MCScalar.MCScalarType.DRAFT))
                    deps[n].UnionWith(getIdentifiers(s.str_value).Where(deps.ContainsKey));
            };
            sl.ForEach(s => addScalars(s.name, new[] { s }));
            ml.ForEach(m => addScalars(m.name, m.m.Cast<MCScalar>()));
            fl.ForEach(f => deps[f.name].UnionWith(getIdentifiers(f.fctStr).Where(deps.ContainsKey)));
            return deps;
        }
        /// <summary>
        /// True if name depends on itself once the items take the place of the elements of that
        /// name; those elements are not read.
        /// </summary>
        internal static bool isCyclicWith(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl, string name,
            List<MCScalar> itemS, List<MCMat> itemM, List<MCFct> itemF)
        {
            Predicate<string> other = x => string.CompareOrdinal(x, name) != 0;
            return isCyclic(getDependencies(sl.Where(x => other(x.name)).Concat(itemS).ToList(), ml.Where(x => other(x.name)).Concat(itemM).ToList(),
                fl.Where(x => other(x.name)).Concat(itemF).ToList()), name);
        }
        /// <summary>
        /// True if name depends on itself.
        /// </summary>
        internal static bool isCyclic(Dictionary<string, HashSet<string>> deps, string name)
        {
            HashSet<string> visited = new HashSet<string>();
            Stack<string> open = new Stack<string>(deps.GetValueOrDefault(name) ?? new HashSet<string>());
            while (open.Count > 0)
            {
                string n = open.Pop();
                if (string.CompareOrdinal(n, name) == 0) return true;
                if (visited.Add(n)) foreach (string d in deps[n]) open.Push(d);
            }
            return false;
        }
        #endregion dependencies
    }
}
