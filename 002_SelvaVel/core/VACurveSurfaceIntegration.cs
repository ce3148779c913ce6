using System.Linq;
using IntError = SelvaVel.VAVolumeIntegration.VAVolumeIntError;
using IntRc = SelvaVel.MCIntegration.MCIntegrationReturnCode;

namespace SelvaVel
{
    /// <summary>
    /// Curve integrals along r(t) and surface integrals over r(u, v), r a position vector in the
    /// parameters of para: ∫ Ω ds = ∫ Ω(r) |dr/dt| dt, ∫ F·dr = ∫ F(r)·dr/dt dt,
    /// ∫ Ω dA = ∫∫ Ω(r) |dr/du x dr/dv| du dv, ∫ F·dA = ∫∫ F(r)·(dr/du x dr/dv) du dv.
    /// The field is put at the point r and integrated as VAVolumeIntegration does, with its codes.
    /// </summary>
    public static class VACurveSurfaceIntegration
    {
        public enum VAIntegral_Type { UNDEF, OM_DS, F_DR, OM_DA, F_DA }

        public static IntError calc_Int_Omds(VAScalarField Om, VAPosVector r, MCIntegrationParameters[] para, out MCScalar result, MCExpressionSimplify simp, out IntRc[] rc)
        {
            return calc(simp, para, () => MCExprNode.mul(field(simp, Om, r, para)[0], VASymbolic.norm(tangents(simp, r, para)[0])), out result, out rc);
        }
        public static IntError calc_Int_Fdr(VAVectorField F, VAPosVector r, MCIntegrationParameters[] para, out MCScalar result, MCExpressionSimplify simp, out IntRc[] rc)
        {
            return calc(simp, para, () => VASymbolic.dot(field(simp, F, r, para), tangents(simp, r, para)[0]), out result, out rc);
        }
        public static IntError calc_Int_OmdA(VAScalarField Om, VAPosVector r, MCIntegrationParameters[] para, out MCScalar result, MCExpressionSimplify simp, out IntRc[] rc)
        {
            return calc(simp, para, () => MCExprNode.mul(field(simp, Om, r, para)[0], VASymbolic.norm(normal(simp, r, para))), out result, out rc);
        }
        public static IntError calc_Int_FdA(VAVectorField F, VAPosVector r, MCIntegrationParameters[] para, out MCScalar result, MCExpressionSimplify simp, out IntRc[] rc)
        {
            return calc(simp, para, () => VASymbolic.dot(field(simp, F, r, para), normal(simp, r, para)), out result, out rc);
        }

        private static IntError calc(MCExpressionSimplify simp, MCIntegrationParameters[] para, System.Func<MCExprNode> integrand, out MCScalar result, out IntRc[] rc)
        {
            IntError e = VAVolumeIntegration.integrate(simp, para, () => new[] { integrand() }, out MCScalar[] r, out rc);
            result = r?[0];
            return e;
        }
        private static MCExprNode[] field(MCExpressionSimplify simp, VAElement f, VAPosVector r, MCIntegrationParameters[] para)
        {
            MCScalar[] v = f is VAScalarField om ? new[] { om.mcScalar } : ((VAVectorField)f).v_kart.m.Cast<MCScalar>().ToArray();
            return VAVolumeIntegration.inPoint(simp, v, f.vaCoordSys, r, para);
        }
        /// <summary>
        /// dr/dp of the Cartesian components for each parameter p.
        /// </summary>
        private static MCExprNode[][] tangents(MCExpressionSimplify simp, VAPosVector r, MCIntegrationParameters[] para)
        {
            MCExpressionDerivative der = new MCExpressionDerivative(simp);
            MCExprNode[] x = VASymbolic.nodes(r.r_kart, simp);
            return para.Select(p => VASymbolic.simplify(x.Select(c => der.derive(c, p.variable.name)).ToArray())).ToArray();
        }
        private static MCExprNode[] normal(MCExpressionSimplify simp, VAPosVector r, MCIntegrationParameters[] para)
        {
            MCExprNode[][] t = tangents(simp, r, para);
            return VASymbolic.cross(t[0], t[1]);
        }
    }
}
