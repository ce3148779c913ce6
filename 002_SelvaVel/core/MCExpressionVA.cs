using System;

namespace SelvaVel
{
    public partial class MCExpression
    {
        /// <summary>
        /// True if the expression text needs braces as the first factor of a product: it is a
        /// sum or difference (or can't be read).
        /// </summary>
        public static bool isToBraceableMulOperand(string s)
        {
            try
            {
                return MCExprNode.parse(prepareForProcessing(s)).precedence < 2;
            }
            catch (FormatException)
            {
                return true;
            }
        }
    }
}
