using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// A coordinate system of the vector analysis. The shipped systems are kept in
    /// MCVarious.vaCoordSys_List only; a user-defined one is also an element of the model.
    /// basicCoordScalars are x, y, z followed by the coordinates u, v, w (and further parameters);
    /// xyz_von_uvw give x, y, z in u, v, w, r is that point as position vector. The scale factors
    /// h_uvw, the unit vectors e_uvw (Cartesian components in u, v, w) and the volume element
    /// dVCh.dV are derived from them (VACoordSys_UserDefined.calcAndAssignValues).
    /// </summary>
    public partial class VACoordSys : VAElement
    {
        public enum VACoordSys_Type { KARTESIAN, USER_DEFINED }
        /// <summary>
        /// A cancelled calculation reports MCCancelException.RC_CANCELED.
        /// </summary>
        public enum VACoordSysError { NO_ERROR = 0, UNDEF = -1, EXCEPTION_ERROR = -2, CANCELLED_BY_USER = MCCancelException.RC_CANCELED }
        public enum VACoordSys_Orthogonal { UNDEF, NON_ORTHOGONAL, LEFT_HANDED, RIGHT_HANDED }

        /// <summary>
        /// The volume element dV (as factor of du dv dw) of the system.
        /// </summary>
        public class VADVCharacteristics
        {
            public MCScalar dV;
        }

        private VACoordSys_Type vaCoordSysType;

        public MCScalar[] basicCoordScalars;
        public MCFct[] xyz_von_uvw;
        public MCFct[] h_uvw;
        public VAFieldVector[] e_uvw;
        public VADVCharacteristics dVCh;
        public VAPosVector r;

        /// <summary>
        /// The Cartesian system gets its data here; a user-defined one has none until it is given
        /// its definition.
        /// </summary>
        public VACoordSys(string name, VACoordSys_Type vaCoordSysType) : base(name)
        {
            this.vaCoordSysType = vaCoordSysType;
            if (vaCoordSysType != VACoordSys_Type.KARTESIAN) return;
            setDefinition(new[] { "x", "y", "z" }, new[] { "x", "y", "z" });
            h_uvw = new[] { new MCFct("h_x", "1"), new MCFct("h_y", "1"), new MCFct("h_z", "1") };
            e_uvw = new VAFieldVector[3];
            for (int i = 0; i < 3; i++)
            {
                MCExprNode[] e = { new MCExprNum(i == 0 ? 1 : 0), new MCExprNum(i == 1 ? 1 : 0), new MCExprNum(i == 2 ? 1 : 0) };
                e_uvw[i] = unitVector(i, e);
            }
            dVCh = new VADVCharacteristics { dV = new MCScalar("dV", "1") };
        }

        public VACoordSys_Type getVACoordSysType() { return vaCoordSysType; }
        /// <summary>
        /// True for a shipped system.
        /// </summary>
        public bool isProducerType() { return vaCoordSysType != VACoordSys_Type.USER_DEFINED; }
        public override VAElement_Type getVAElementType() { return VAElement_Type.COORD_SYS; }

        /// <summary>
        /// The names of the coordinates u, v, w; null while the system has no definition.
        /// </summary>
        public string[] u => basicCoordScalars?.Skip(3).Take(3).Select(x => x.name).ToArray();

        /// <summary>
        /// The parameters uvw and x, y, z in them; r is the point (u, v, w).
        /// </summary>
        protected void setDefinition(string[] uvw, string[] xyz)
        {
            basicCoordScalars = new[] { "x", "y", "z" }.Concat(uvw).Select(x => new MCScalar(x, 0.0, MCScalar.MCScalarType.VARIABLE)).ToArray();
            xyz_von_uvw = new[] { new MCFct("x", xyz[0]), new MCFct("y", xyz[1]), new MCFct("z", xyz[2]) };
            r = new VAPosVector("r", this);
            for (int i = 0; i < 3; i++)
            {
                r.r_uvw.m[i, 0] = new MCScalar(r.r_uvw.m[i, 0].name, uvw[i]);
                r.r_kart.m[i, 0] = new MCScalar(r.r_kart.m[i, 0].name, xyz[i]);
            }
        }
        /// <summary>
        /// e_u, e_v or e_w with the Cartesian components e at the point r.
        /// </summary>
        private protected VAFieldVector unitVector(int i, MCExprNode[] e)
        {
            VAFieldVector v = new VAFieldVector("e_" + u[i], this);
            r.copyTo(v);
            v.name = "e_" + u[i];
            for (int k = 0; k < 3; k++) v.v_uvw.m[k, 0] = new MCScalar(v.v_uvw.m[k, 0].name, i == k ? 1 : 0, MCScalar.MCScalarType.INTERMEDIATE);
            v.v_kart = VASymbolic.toMat("v_kart", VAVectorField.kartNames, e, null);
            return v;
        }

        /// <summary>
        /// Puts the coordinate scalars that are missing into the lists (value 0); existing scalars
        /// keep their values.
        /// </summary>
        public void registerScalars(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl)
        {
            foreach (MCScalar s in basicCoordScalars ?? new MCScalar[0])
            {
                if (!sl.Contains(s)) MCVarious.placeMCScalarInList(sl, ml, fl, s.getCopy());
            }
        }

        /// <summary>
        /// Renames the identifier in the coordinates and in every expression of the system.
        /// </summary>
        public override int exchangeSymbolFromTo(string from, string to)
        {
            int count = 0;
            foreach (MCScalar s in (basicCoordScalars ?? new MCScalar[0]).Where(x => x.name == from))
            {
                s.name = to;
                count++;
            }
            foreach (MCFct f in (xyz_von_uvw ?? new MCFct[0]).Concat(h_uvw ?? new MCFct[0])) count += f.exchangeSymbolFromTo(from, to);
            foreach (VAFieldVector e in (e_uvw ?? new VAFieldVector[0]).Where(x => x != null)) count += e.exchangeSymbolFromTo(from, to);
            return count + (r?.exchangeSymbolFromTo(from, to) ?? 0) + (dVCh?.dV.exchangeSymbolFromTo(from, to) ?? 0);
        }

        /// <summary>
        /// The definition is written; a user-defined system derives the rest again when read.
        /// </summary>
        public override void writeToFile(BinaryWriter bw)
        {
            base.writeToFile(bw);
            bw.Write((int)vaCoordSysType);
            bw.Write(basicCoordScalars?.Length ?? 0);
            foreach (MCScalar s in basicCoordScalars ?? new MCScalar[0]) bw.Write(s.name);
            foreach (MCFct f in xyz_von_uvw ?? new MCFct[0]) bw.Write(f.fctStr);
        }
        public override bool readFromFile(BinaryReader br)
        {
            bool ok = base.readFromFile(br);
            vaCoordSysType = (VACoordSys_Type)br.ReadInt32();
            string[] names = new string[br.ReadInt32()];
            for (int i = 0; i < names.Length; i++) names[i] = br.ReadString();
            if (names.Length >= 6) setDefinition(names.Skip(3).ToArray(), new[] { br.ReadString(), br.ReadString(), br.ReadString() });
            return ok && (names.Length == 0 || names.Length >= 6);
        }
    }
}
