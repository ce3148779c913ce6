namespace SelvaVel
{
    /// <summary>
    /// A coordinate system of the vector analysis. The shipped systems are kept in
    /// MCVarious.vaCoordSys_List only; a user-defined one is also an element of the model.
    /// </summary>
    public partial class VACoordSys : VAElement
    {
        public enum VACoordSys_Type { KARTESIAN, USER_DEFINED }

        private VACoordSys_Type vaCoordSysType;

        public VACoordSys(string name, VACoordSys_Type vaCoordSysType) : base(name)
        {
            this.vaCoordSysType = vaCoordSysType;
        }

        public VACoordSys_Type getVACoordSysType() { return vaCoordSysType; }
        /// <summary>
        /// True for a shipped system.
        /// </summary>
        public bool isProducerType() { return vaCoordSysType != VACoordSys_Type.USER_DEFINED; }
        public override VAElement_Type getVAElementType() { return VAElement_Type.COORD_SYS; }
    }
}
