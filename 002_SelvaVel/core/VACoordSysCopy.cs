namespace SelvaVel
{
    /// <summary>
    /// Copies of a coordinate system, for the copy and rename dialogs, which work on copies of
    /// MCVarious.vaCoordSys_List and write them back with copyTo.
    /// </summary>
    public partial class VACoordSys
    {
        public override VAElement getCopy()
        {
            VACoordSys copy = new VACoordSys(name, vaCoordSysType);
            this.copyTo(copy);
            return copy;
        }
        /// <summary>
        /// Copies everything, the name included.
        /// </summary>
        public void copyTo(VACoordSys dest)
        {
            dest.name = this.name;
            dest.isDraft = this.isDraft;
            dest.vaCoordSys = this.vaCoordSys;
            dest.vaCoordSysType = this.vaCoordSysType;
        }
    }
}
