namespace SelvaVel
{
    /// <summary>
    /// Result of an evaluation or simplification: a scalar or a matrix, as id tells, and the
    /// simplified expression text.
    /// </summary>
    public partial class MCSymTab
    {
        public enum MCExprId { MCUndef, MCScalar, MCMatrix, MCFctDetermined }

        public string name;
        public MCExprId id;
        public MCScalar mcScalar;
        public MCMat mcMat;
        public string simplified_Str;

        public MCSymTab(string name)
        {
            this.name = name;
            this.id = MCExprId.MCUndef;
            this.mcScalar = null;
            this.mcMat = null;
            this.simplified_Str = string.Empty;
        }

        public bool isScalar() { return id == MCExprId.MCScalar && mcScalar != null; }
        public bool isRealScalar() { return isScalar() && mcScalar.isReal(); }
        public bool isMatrix() { return id == MCExprId.MCMatrix && mcMat != null; }
    }
}
