using System;

namespace SelvaVel
{
    /// <summary>
    /// The last step of a symbolic result: the text is parsed and written again in its simplified
    /// form, so it is a valid expression with numbers in the precision of the symbolic
    /// substitutes (HIGH). A syntax error throws.
    /// </summary>
    public partial class MCExpressionPlausibility : MCExpressionEval
    {
        public enum MCPlbPurpose { NOT_SPECIAL, INTEGRATION }

        /// <summary>
        /// purpose tells what the text is used for; the check is the same for every purpose.
        /// </summary>
        public MCExpressionPlausibility(MCExpression expr, MCPlbPurpose purpose) : base(expr) { }

        public string checkPlausibility(string s)
        {
            return MCExprNode.simplify(MCExprNode.parse(prepareForProcessing(s))).ToString();
        }
        /// <summary>
        /// Every element with an expression gets its checked text and, where it can be computed,
        /// its value; an element that can't be computed becomes a draft.
        /// </summary>
        public void checkPlausibility(MCMat m)
        {
            MCExprNumericEngine engine = new MCExprNumericEngine(this);
            foreach (MCScalar x in m.m)
            {
                if (string.IsNullOrEmpty(x.str_value)) continue;
                MCExprNode n = MCExprNode.simplify(MCExprNode.parse(prepareForProcessing(x.str_value)));
                x.str_value = n.ToString();
                try
                {
                    MCExprValue<System.Numerics.Complex> v = engine.walk(n, null, 0);
                    if (v.isMatrix) throw new Exception();
                    x.getNumericValueFrom(toScalar(v.s));
                    if (x.scalarType == MCScalar.MCScalarType.DRAFT) x.scalarType = MCScalar.MCScalarType.INTERMEDIATE;
                }
                catch (Exception e) when (!MCTask.isOperationCanceledException(e))
                {
                    x.scalarType = MCScalar.MCScalarType.DRAFT;
                }
            }
        }
    }
}
