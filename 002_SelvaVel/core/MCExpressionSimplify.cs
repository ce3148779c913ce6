using System.Collections.Generic;

namespace SelvaVel
{
    /// <summary>
    /// Symbolic evaluation: where a value can't be computed (free variables, abstract functions,
    /// drafts) the result is the simplified expression text simplified_Str, numbers collected and
    /// neutral terms dropped, that MCExpressionEval reads again. A matrix result holds such a text
    /// per element; an element that is no number is a draft.
    /// </summary>
    public partial class MCExpressionSimplify : MCExpressionEval
    {
        public MCExpressionSimplify(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl) : base(sl, ml, fl) { }
        public MCExpressionSimplify(MCExpressionEval other) : base(other) { }

        public MCSymTab simplify(string s, int depth = 0)
        {
            MCSymTab r = toSymTab(new MCExprSymbolicEngine(this).walk(prepareForProcessing(s), depth), toScalar);
            if (r.isScalar()) r.simplified_Str = r.mcScalar.str_value;
            return r;
        }
        public MCSymTab simplify(MCFct f, int depth = 0)
        {
            return simplify(f.fctStr, depth);
        }

        /// <summary>
        /// A number keeps its value, anything else is a draft; both carry the text.
        /// </summary>
        internal static MCScalar toScalar(MCExprNode n)
        {
            MCScalar s = n is MCExprNum x ? toScalar(x.value) : new MCScalar(string.Empty, MCScalar.MCScalarType.DRAFT);
            s.str_value = n.ToString();
            return s;
        }
    }
}
