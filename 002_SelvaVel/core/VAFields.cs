using System;
using System.IO;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// A scalar field Ω(u, v, w) in its coordinate system: the formula is mcScalar's expression,
    /// its value the one at the current values of the coordinate scalars.
    /// </summary>
    public class VAScalarField : VAElement
    {
        public enum VAScalarFieldError { UNDEF, NO_ERROR, NO_REAL_SCALAR, FIELD_IS_MATRIX_OR_VEKTOR, FIELD_NO_SCALAR_NOR_MATRIX_NOR_VECTOR, CANCELLED_BY_USER, EXCAUGHT }

        public MCScalar mcScalar;

        public VAScalarField(string name) : this(name, new MCScalar("ScalarField"), MCVarious.vaCoordSys_Kartesian) { }
        public VAScalarField(string name, MCScalar def, VACoordSys cs) : base(name)
        {
            mcScalar = def;
            vaCoordSys = cs;
        }

        public override VAElement_Type getVAElementType() { return VAElement_Type.SCALARFIELD; }

        public override VAElement getCopy()
        {
            VAScalarField copy = new VAScalarField(name);
            copyTo(copy);
            return copy;
        }
        public void copyTo(VAScalarField dest)
        {
            dest.name = name;
            dest.isDraft = isDraft;
            dest.vaCoordSys = vaCoordSys;
            dest.mcScalar = mcScalar?.getCopy();
        }

        public override int exchangeSymbolFromTo(string from, string to)
        {
            return mcScalar?.exchangeSymbolFromTo(from, to) ?? 0;
        }

        public override void writeToFile(BinaryWriter bw)
        {
            base.writeToFile(bw);
            mcScalar.writeToFile(bw);
        }
        public override bool readFromFile(BinaryReader br)
        {
            return base.readFromFile(br) & mcScalar.readFromFile(br);
        }
    }

    /// <summary>
    /// A vector field F(u, v, w): v_uvw are its components along e_u, e_v, e_w of its coordinate
    /// system, v_kart its Cartesian components, both functions of u, v, w.
    /// </summary>
    public class VAVectorField : VAElement
    {
        public enum VAVectorFieldError { UNDEF, NO_ERROR, USER_CANCEL, EXCEPTION_OCCURRED }

        internal static readonly string[] kartNames = { "vx", "vy", "vz" };

        public MCMat v_uvw;
        public MCMat v_kart;

        public VAVectorField(string name) : this(name, MCVarious.vaCoordSys_Kartesian) { }
        public VAVectorField(string name, VACoordSys cs) : base(name)
        {
            vaCoordSys = cs;
            v_uvw = new MCMat("v_uvw", 3, 1, true);
            v_kart = new MCMat("v_kart", 3, 1, true);
        }

        public override VAElement_Type getVAElementType() { return VAElement_Type.VECTORFIELD; }

        public void transfer_vUVW_To_vKart(MCExpressionSimplify simp)
        {
            v_kart = toKartesian(v_uvw, vaCoordSys, null, simp);
        }
        /// <summary>
        /// The Cartesian components of v: sum of v_i*e_i of cs, simplified; with a point r the
        /// unit vectors are taken there; with eval their values where they can be computed.
        /// </summary>
        internal static MCMat toKartesian(MCMat v, VACoordSys cs, MCExprNode[] r, MCExpressionSimplify simp, MCExpressionEval eval = null)
        {
            if (cs.e_uvw == null) throw new Exception("Das Koordinatensystem [" + cs.name + "] ist nicht berechnet (Entwurf)!");
            MCExprNode[] a = VASymbolic.nodes(v, simp);
            MCExprNode[][] e = cs.e_uvw.Select(x => VASymbolic.nodes(x.v_kart, null)).ToArray();
            if (r != null) e = e.Select(x => x.Select(c => VASymbolic.substitute(c, VASymbolic.bind(cs.u, r))).ToArray()).ToArray();
            MCExprNode[] k = Enumerable.Range(0, 3).Select(c => VASymbolic.simplify(Enumerable.Range(0, 3).Select(i => MCExprNode.mul(a[i], e[i][c])).Aggregate(MCExprNode.add))).ToArray();
            return VASymbolic.toMat("v_kart", kartNames, k, eval);
        }

        public override VAElement getCopy()
        {
            VAVectorField copy = new VAVectorField(name, vaCoordSys);
            copyTo(copy);
            return copy;
        }
        public void copyTo(VAVectorField dest)
        {
            dest.name = name;
            dest.isDraft = isDraft;
            dest.vaCoordSys = vaCoordSys;
            dest.v_uvw = v_uvw?.getCopy();
            dest.v_kart = v_kart?.getCopy();
        }

        public override int exchangeSymbolFromTo(string from, string to)
        {
            return (v_uvw?.exchangeSymbolFromTo(from, to) ?? 0) + (v_kart?.exchangeSymbolFromTo(from, to) ?? 0);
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
