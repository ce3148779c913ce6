using System.IO;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// A point given by its coordinates r_uvw (expressions, e.g. in a parameter t) in its
    /// coordinate system; r_kart is the same point in Cartesian components.
    /// </summary>
    public class VAPosVector : VAElement
    {
        /// <summary>
        /// The position-vector window reads OPERATION_CANCELED and EXCEPTION, the field-vector
        /// window PROCESSING_ABORTED and UNDEF_EXC for the same results.
        /// </summary>
        public enum VAVectorError { NO_ERROR = 0, UNDEF = -1, EXCEPTION = -2, UNDEF_EXC = EXCEPTION, OPERATION_CANCELED = -3, PROCESSING_ABORTED = OPERATION_CANCELED }

        public MCMat r_uvw;
        public MCMat r_kart;

        /// <summary>
        /// The origin of the Cartesian system until data is copied in.
        /// </summary>
        public VAPosVector(string name) : this(name, MCVarious.vaCoordSys_Kartesian) { }
        public VAPosVector(string name, VACoordSys cs) : base(name)
        {
            vaCoordSys = cs;
            r_uvw = newVector("r_uvw", "ru", "rv", "rw");
            r_kart = newVector("r_kart", "rx", "ry", "rz");
        }
        protected static MCMat newVector(string name, params string[] elementNames)
        {
            MCMat m = new MCMat(name, 3, 1, true);
            for (int i = 0; i < 3; i++) m.m[i, 0].name = elementNames[i];
            return m;
        }

        public override VAElement_Type getVAElementType() { return VAElement_Type.POSITIONVECTOR; }

        /// <summary>
        /// r_kart from r_uvw: x, y, z of the coordinate system with u, v, w replaced by the
        /// coordinates of the point; in the Cartesian system r_uvw itself.
        /// </summary>
        public void substituteUVWToKartesian()
        {
            MCExprNode[] r = VASymbolic.nodes(r_uvw, null);
            if (vaCoordSys.getVACoordSysType() != VACoordSys.VACoordSys_Type.KARTESIAN)
            {
                r = VASymbolic.simplify(vaCoordSys.xyz_von_uvw.Select(x => VASymbolic.substitute(MCExprNode.parse(x.fctStr), VASymbolic.bind(vaCoordSys.u, r))).ToArray());
            }
            r_kart = VASymbolic.toMat("r_kart", new[] { "rx", "ry", "rz" }, r, null);
        }

        public override VAElement getCopy()
        {
            VAPosVector copy = new VAPosVector(name, vaCoordSys);
            copyTo(copy);
            return copy;
        }
        /// <summary>
        /// Copies the name and the point; a field vector keeps its vector.
        /// </summary>
        public void copyTo(VAPosVector dest)
        {
            dest.name = name;
            dest.isDraft = isDraft;
            dest.vaCoordSys = vaCoordSys;
            dest.r_uvw = r_uvw?.getCopy();
            dest.r_kart = r_kart?.getCopy();
        }

        public override int exchangeSymbolFromTo(string from, string to)
        {
            return (r_uvw?.exchangeSymbolFromTo(from, to) ?? 0) + (r_kart?.exchangeSymbolFromTo(from, to) ?? 0);
        }

        public override void writeToFile(BinaryWriter bw)
        {
            base.writeToFile(bw);
            r_uvw.writeToFile(bw);
            r_kart.writeToFile(bw);
        }
        public override bool readFromFile(BinaryReader br)
        {
            return base.readFromFile(br) & r_uvw.readFromFile(br) & r_kart.readFromFile(br);
        }
    }

    /// <summary>
    /// A vector v attached at the point r: v_uvw are its components along e_u, e_v, e_w of its
    /// coordinate system at r, v_kart its Cartesian components.
    /// </summary>
    public class VAFieldVector : VAPosVector
    {
        public MCMat v_uvw;
        public MCMat v_kart;

        public VAFieldVector(string name) : this(name, MCVarious.vaCoordSys_Kartesian) { }
        public VAFieldVector(string name, VACoordSys cs) : base(name, cs)
        {
            v_uvw = newVector("v_uvw", "vu", "vv", "vw");
            v_kart = newVector("v_kart", VAVectorField.kartNames);
        }

        public override VAElement_Type getVAElementType() { return VAElement_Type.FIELDVECTOR; }

        /// <summary>
        /// v_kart = sum of v_i*e_i, the unit vectors taken at the point r_uvw.
        /// </summary>
        public void transfer_vUVW_To_vKart(MCExpressionSimplify simp)
        {
            v_kart = VAVectorField.toKartesian(v_uvw, vaCoordSys, VASymbolic.nodes(r_uvw, simp), simp);
        }

        public override VAElement getCopy()
        {
            VAFieldVector copy = new VAFieldVector(name, vaCoordSys);
            copyTo(copy);
            return copy;
        }
        public void copyTo(VAFieldVector dest)
        {
            base.copyTo(dest);
            dest.v_uvw = v_uvw?.getCopy();
            dest.v_kart = v_kart?.getCopy();
        }

        public override int exchangeSymbolFromTo(string from, string to)
        {
            return base.exchangeSymbolFromTo(from, to) + (v_uvw?.exchangeSymbolFromTo(from, to) ?? 0) + (v_kart?.exchangeSymbolFromTo(from, to) ?? 0);
        }

        public override void writeToFile(BinaryWriter bw)
        {
            base.writeToFile(bw);
            v_uvw.writeToFile(bw);
            v_kart.writeToFile(bw);
        }
        public override bool readFromFile(BinaryReader br)
        {
            return base.readFromFile(br) & v_uvw.readFromFile(br) & v_kart.readFromFile(br);
        }
    }
}
