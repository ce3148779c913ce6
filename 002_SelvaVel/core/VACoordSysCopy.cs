using System.Linq;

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
            dest.basicCoordScalars = basicCoordScalars?.Select(x => x.getCopy()).ToArray();
            dest.xyz_von_uvw = xyz_von_uvw?.Select(x => x.getCopy()).ToArray();
            dest.h_uvw = h_uvw?.Select(x => x.getCopy()).ToArray();
            dest.dVCh = dVCh == null ? null : new VADVCharacteristics { dV = dVCh.dV.getCopy() };
            // the point and the unit vectors belong to the copy's system
            dest.r = (VAPosVector)r?.getCopy();
            if (dest.r != null) dest.r.vaCoordSys = dest;
            dest.e_uvw = e_uvw?.Select(x => (VAFieldVector)x?.getCopy()).ToArray();
            foreach (VAFieldVector e in (dest.e_uvw ?? new VAFieldVector[0]).Where(x => x != null)) e.vaCoordSys = dest;
        }
    }
}
