using System;
using System.IO;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// A space curve: the position vector a (named rt) in the parameter t, and its
    /// characteristics vaCh at the current value of t.
    /// </summary>
    public class VASpaceCurve : VAElement
    {
        public enum VASpaceCurveError { UNDEF, OK, CANCELLED_BY_USER, EXCEPTION }

        /// <summary>
        /// Tangent T = r', ds/dt = |r'|, the unit tangent T0, normal N0 and binormal B0, the
        /// curvature kappa and the torsion tau; expressions in t with their values at t. The
        /// vectors are attached at the point r(t).
        /// </summary>
        public class VACharacteristics
        {
            public VAFieldVector T, T0, N0, B0;
            public MCScalar dsdt, kappa, tau;

            public VACharacteristics getCopy()
            {
                return new VACharacteristics
                {
                    T = (VAFieldVector)T?.getCopy(), T0 = (VAFieldVector)T0?.getCopy(), N0 = (VAFieldVector)N0?.getCopy(), B0 = (VAFieldVector)B0?.getCopy(),
                    dsdt = dsdt?.getCopy(), kappa = kappa?.getCopy(), tau = tau?.getCopy()
                };
            }
        }

        public VAPosVector a;
        public string rt;
        public string t;
        public VACharacteristics vaCh;

        public VASpaceCurve() : this(string.Empty) { }
        public VASpaceCurve(string name) : base(name)
        {
            a = null;
            rt = string.Empty;
            t = string.Empty;
            vaCh = null;
        }

        public override VAElement_Type getVAElementType() { return VAElement_Type.SPACECURVE; }

        /// <summary>
        /// Differentiates a.r_kart symbolically by tName (up to the third derivative): T = r',
        /// ds/dt = |r'|, T0 = r'/|r'|, B0 = (r' x r'')/|r' x r''|, N0 = B0 x T0,
        /// kappa = |r' x r''|/pow(|r'|,3), tau = (r' x r'')·r'''/pow(|r' x r''|,2); the values at
        /// the value of tName in eval's lists.
        /// </summary>
        public VASpaceCurveError calc_Characteristics(MCExpressionEval eval, string tName, out VACharacteristics ch)
        {
            MCExpressionSimplify simp = new MCExpressionSimplify(eval);
            MCExpressionDerivative der = new MCExpressionDerivative(simp);
            Func<MCExprNode[], MCExprNode[]> d = v => VASymbolic.simplify(v.Select(x => der.derive(x, tName)).ToArray());
            MCExprNode[] r = VASymbolic.simplify(VASymbolic.nodes(a.r_kart, simp)), r1 = d(r), r2 = d(r1), r3 = d(r2);
            MCExprNode[] c = VASymbolic.cross(r1, r2);
            MCExprNode ds = VASymbolic.norm(r1), nc = VASymbolic.norm(c);
            MCExprNode[] T0 = VASymbolic.scale(r1, ds, true), B0 = VASymbolic.scale(c, nc, true);
            ch = new VACharacteristics
            {
                T = vector(r, r1, eval),
                T0 = vector(r, T0, eval),
                B0 = vector(r, B0, eval),
                N0 = vector(r, VASymbolic.cross(B0, T0), eval),
                dsdt = VASymbolic.toScalar("dsdt", ds, eval),
                kappa = VASymbolic.toScalar("κ", VASymbolic.simplify(MCExprNode.div(nc, MCExprNode.call("pow", ds, new MCExprNum(3)))), eval),
                tau = VASymbolic.toScalar("τ", VASymbolic.simplify(MCExprNode.div(VASymbolic.dot(c, r3), MCExprNode.call("pow", nc, new MCExprNum(2)))), eval)
            };
            return VASpaceCurveError.OK;
        }
        private static VAFieldVector vector(MCExprNode[] r, MCExprNode[] v, MCExpressionEval eval)
        {
            VAFieldVector f = new VAFieldVector(string.Empty, MCVarious.vaCoordSys_Kartesian);
            f.r_uvw = VASymbolic.toMat("r_uvw", new[] { "ru", "rv", "rw" }, r, eval);
            f.r_kart = VASymbolic.toMat("r_kart", new[] { "rx", "ry", "rz" }, r, eval);
            f.v_uvw = VASymbolic.toMat("v_uvw", new[] { "vu", "vv", "vw" }, v, eval);
            f.v_kart = VASymbolic.toMat("v_kart", VAVectorField.kartNames, v, eval);
            return f;
        }

        public override VAElement getCopy()
        {
            VASpaceCurve copy = new VASpaceCurve(name);
            copyTo(copy);
            return copy;
        }
        /// <summary>
        /// Copies everything, the name included; a curve may be copied onto itself.
        /// </summary>
        public void copyTo(VASpaceCurve dest)
        {
            if (dest == this) return;
            dest.name = name;
            dest.isDraft = isDraft;
            dest.vaCoordSys = vaCoordSys;
            dest.a = (VAPosVector)a?.getCopy();
            dest.rt = rt;
            dest.t = t;
            dest.vaCh = vaCh?.getCopy();
        }

        public override bool referencesCoordSys(VACoordSys cs)
        {
            return base.referencesCoordSys(cs) || (a?.referencesCoordSys(cs) ?? false);
        }
        public override bool attachToNewCoordSys()
        {
            return base.attachToNewCoordSys() & (a?.attachToNewCoordSys() ?? true);
        }

        /// <summary>
        /// Renames the parameter, the position vector's name and the identifier in its expressions.
        /// </summary>
        public override int exchangeSymbolFromTo(string from, string to)
        {
            int count = a?.exchangeSymbolFromTo(from, to) ?? 0;
            if (t == from) { t = to; count++; }
            if (rt == from)
            {
                rt = to;
                if (a != null) a.name = to;
                count++;
            }
            return count;
        }

        /// <summary>
        /// The characteristics are not written; Berechnen derives them again.
        /// </summary>
        public override void writeToFile(BinaryWriter bw)
        {
            base.writeToFile(bw);
            bw.Write(rt ?? string.Empty);
            bw.Write(t ?? string.Empty);
            bw.Write(a != null);
            if (a != null) a.writeToFile(bw);
        }
        public override bool readFromFile(BinaryReader br)
        {
            bool ok = base.readFromFile(br);
            rt = br.ReadString();
            t = br.ReadString();
            if (br.ReadBoolean()) ok &= (a = new VAPosVector(string.Empty)).readFromFile(br);
            return ok;
        }
    }
}
