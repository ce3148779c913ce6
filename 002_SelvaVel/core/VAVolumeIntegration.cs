using System;
using System.Collections.Generic;
using System.Linq;
using IntRc = SelvaVel.MCIntegration.MCIntegrationReturnCode;

namespace SelvaVel
{
    /// <summary>
    /// The volume of a volume integral: the point r(u, v, w) and the names of u, v, w; vaCh is the
    /// volume element of a coordinate system, null for a parametrised volume.
    /// </summary>
    public class VAVolume : VAElement
    {
        public VAPosVector r;
        public string[] uvw;
        public VACoordSys.VADVCharacteristics vaCh;

        public VAVolume(string name, VAPosVector r, string u, string v, string w) : base(name)
        {
            this.r = r;
            this.uvw = new[] { u, v, w };
            this.vaCh = null;
        }

        public override VAElement_Type getVAElementType() { return VAElement_Type.VOLUME; }
    }

    /// <summary>
    /// Volume integrals of a scalar field, of dV, of a vector field and of a position vector. The
    /// field is put at the point r of the volume: a Cartesian field by r's Cartesian components, a
    /// field in r's own coordinate system by its coordinates r_uvw. dV is the coordinate system's
    /// volume element or, for a parametrised volume, the Jacobian determinant of r(u, v, w).
    /// Vector integrands are integrated in their Cartesian components. The parameters para give
    /// the integration variables, innermost first, with bounds and method: all symbolic
    /// (MCIntegration.doSymbolicIntegration, one variable after the other) or all numeric
    /// (nested quadrature). The curve and surface integrals report in the same codes.
    /// </summary>
    public static class VAVolumeIntegration
    {
        public enum VAIntegral_Type { UNDEF, OM_DV, DV, F_DV, A_DV }
        public enum VAVolumeIntError
        {
            UNDEF, NO_ERROR, CANCELLED_BY_USER, EXCEPTION, ERROR_UNDEFINED_METHOD, COORDSYS_SELECTION_ERROR, COORDSYS_PARAMETER_NOSCALAR_ERROR,
            VOLUME_INTEGRATION_COORDSYSDEF_ERROR, ERROR_IN_CALCULATION_OF_DV, ERROR_IN_NR_OF_NUMERIC_INTEGRATION
        }

        /// <summary>
        /// A failure that the calculation reports by its code.
        /// </summary>
        internal sealed class VAIntException : Exception
        {
            public readonly VAVolumeIntError rc;
            public VAIntException(VAVolumeIntError rc) { this.rc = rc; }
        }

        public static VAVolumeIntError calc_Int_OmdV(VAScalarField Om, VAVolume V, MCIntegrationParameters[] para, out MCScalar result, MCExpressionSimplify simp, out IntRc[] rc)
        {
            VAVolumeIntError e = integrate(simp, para, () => times(inPoint(simp, new[] { Om.mcScalar }, Om.vaCoordSys, V.r, para), dV(V, simp)), out MCScalar[] r, out rc);
            result = r?[0];
            return e;
        }
        public static VAVolumeIntError calc_Int_dV(VAVolume V, MCIntegrationParameters[] para, out MCScalar result, MCExpressionSimplify simp, out IntRc[] rc)
        {
            VAVolumeIntError e = integrate(simp, para, () => new[] { dV(V, simp) }, out MCScalar[] r, out rc);
            result = r?[0];
            return e;
        }
        public static VAVolumeIntError calc_Int_FdV(VAVectorField F, VAVolume V, MCIntegrationParameters[] para, out MCMat result, MCExpressionSimplify simp, out IntRc[] rc)
        {
            VAVolumeIntError e = integrate(simp, para, () => times(inPoint(simp, F.v_kart.m.Cast<MCScalar>(), F.vaCoordSys, V.r, para), dV(V, simp)), out MCScalar[] r, out rc);
            result = toVector(r);
            return e;
        }
        public static VAVolumeIntError calc_Int_adV(VAPosVector a, VAVolume V, MCIntegrationParameters[] para, out MCMat result, MCExpressionSimplify simp, out IntRc[] rc)
        {
            VAVolumeIntError e = integrate(simp, para, () => times(VASymbolic.nodes(a.r_kart, simp), dV(V, simp)), out MCScalar[] r, out rc);
            result = toVector(r);
            return e;
        }

        private static MCExprNode[] times(MCExprNode[] v, MCExprNode f)
        {
            return v.Select(x => MCExprNode.mul(x, f)).ToArray();
        }
        internal static MCMat toVector(MCScalar[] r)
        {
            if (r == null) return null;
            MCMat m = new MCMat(string.Empty, 3, 1, true);
            for (int i = 0; i < 3; i++) m.m[i, 0] = r[i];
            return m;
        }

        /// <summary>
        /// The volume element: the coordinate system's, or |det(dr/du, dr/dv, dr/dw)| of the
        /// parametrised volume (its sign by the value at the current scalar values).
        /// </summary>
        private static MCExprNode dV(VAVolume V, MCExpressionSimplify simp)
        {
            if (V.vaCh != null) return VASymbolic.node(V.vaCh.dV.getStringValue(MCOptions.MCPrecision.HIGH), simp);
            MCExprNode det;
            try
            {
                MCExpressionDerivative der = new MCExpressionDerivative(simp);
                MCExprNode[] r = VASymbolic.nodes(V.r.r_kart, simp);
                MCExprNode[][] J = V.uvw.Select(q => r.Select(x => der.derive(x, q)).ToArray()).ToArray();
                det = VASymbolic.dot(J[0], VASymbolic.cross(J[1], J[2]));
            }
            catch (Exception e) when (!MCTask.isOperationCanceledException(e))
            {
                throw new VAIntException(VAVolumeIntError.ERROR_IN_CALCULATION_OF_DV);
            }
            if (MCExprNode.isNum(det, 0)) throw new VAIntException(VAVolumeIntError.ERROR_IN_CALCULATION_OF_DV);
            try
            {
                if (new MCExprNumericEngine(simp).walk(det, null, 0).s.Real < 0) det = MCExprNode.neg(det);
            }
            catch (Exception e) when (!MCTask.isOperationCanceledException(e)) { }
            return det;
        }

        /// <summary>
        /// The expressions of a field in cs at the point r: the coordinates of cs replaced by r's
        /// Cartesian components (cs Cartesian) or by r's coordinates (cs is r's system). A point
        /// that depends on a coordinate of cs which is no integration variable can't be put in.
        /// </summary>
        internal static MCExprNode[] inPoint(MCExpressionSimplify simp, IEnumerable<MCScalar> field, VACoordSys cs, VAPosVector r, MCIntegrationParameters[] para)
        {
            MCExprNode[] p;
            if (cs.getVACoordSysType() == VACoordSys.VACoordSys_Type.KARTESIAN) p = VASymbolic.nodes(r.r_kart, simp);
            else if (cs.Equals(r.vaCoordSys)) p = VASymbolic.nodes(r.r_uvw, simp);
            else throw new VAIntException(VAVolumeIntError.COORDSYS_SELECTION_ERROR);
            string[] vars = para.Select(x => x.variable.name).ToArray();
            if (p.Any(x => x.allNodes().Any(n => n is MCExprSym s && cs.u.Contains(s.name) && !vars.Contains(s.name))))
            {
                throw new VAIntException(VAVolumeIntError.VOLUME_INTEGRATION_COORDSYSDEF_ERROR);
            }
            Dictionary<string, MCExprNode> at = VASymbolic.bind(cs.u, p);
            return field.Select(x => VASymbolic.substitute(VASymbolic.node(x.getStringValue(MCOptions.MCPrecision.HIGH), simp), at)).ToArray();
        }

        /// <summary>
        /// Integrates each expression of integrand over the variables of para (innermost first).
        /// The variables must be scalars of the lists; the methods all symbolic or all numeric.
        /// </summary>
        internal static VAVolumeIntError integrate(MCExpressionSimplify simp, MCIntegrationParameters[] para, Func<MCExprNode[]> integrand, out MCScalar[] result, out IntRc[] rc)
        {
            result = null;
            rc = null;
            if (para.Any(p => simp.findScalar(p.variable?.name) == null)) return VAVolumeIntError.COORDSYS_PARAMETER_NOSCALAR_ERROR;
            int nNumeric = para.Count(p => p.hasNumericMethod());
            if (nNumeric > 0 && nNumeric < para.Length) return VAVolumeIntError.ERROR_IN_NR_OF_NUMERIC_INTEGRATION;
            MCExprNode[] f;
            try
            {
                f = VASymbolic.simplify(integrand());
            }
            catch (VAIntException e)
            {
                return e.rc;
            }
            IntRc[] codes = new IntRc[f.Length];
            result = f.Select((x, i) => nNumeric > 0 ? numeric(simp, x, para, out codes[i]) : symbolic(simp, x, para, out codes[i])).ToArray();
            rc = codes;
            return VAVolumeIntError.NO_ERROR;
        }

        /// <summary>
        /// One variable after the other; the result keeps unsolved parts as Int(...) and has the
        /// value of the last, definite, integral.
        /// </summary>
        private static MCScalar symbolic(MCExpressionSimplify simp, MCExprNode f, MCIntegrationParameters[] para, out IntRc rc)
        {
            MCExpressionIntegration ei = new MCExpressionIntegration(simp);
            string text = f.ToString();
            bool partial = false;
            MCIntegrationResult r = null;
            rc = IntRc.NO_ERROR;
            foreach (MCIntegrationParameters p in para)
            {
                MCIntegrationParameters q = p.getCopy();
                q.mcFct = new MCFct(string.Empty, text);
                rc = MCIntegration.doSymbolicIntegration(ei, q, out r);
                partial |= rc == IntRc.PARTIALLY_OR_COMPLETELY_NO_SOLUTION;
                text = VASymbolic.simplify(MCExprNode.parse(q.isBestimmt ? r.bestimmtesIntegralResultStr : r.integralResultStr)).ToString();
            }
            MCScalar result = new MCScalar(string.Empty, text);
            if (rc == IntRc.NO_ERROR && para.Last().isBestimmt) result.getNumericValueFrom(r.resultValue);
            if (partial) rc = IntRc.PARTIALLY_OR_COMPLETELY_NO_SOLUTION;
            return result;
        }

        /// <summary>
        /// Nested quadrature: the variables are varied in the lists and get their values back.
        /// </summary>
        private static MCScalar numeric(MCExpressionSimplify simp, MCExprNode f, MCIntegrationParameters[] para, out IntRc rc)
        {
            MCExprNumericEngine engine = new MCExprNumericEngine(simp);
            MCScalar[] x = para.Select(p => simp.findScalar(p.variable.name)).ToArray(), org = x.Select(s => s.getCopy()).ToArray();
            try
            {
                Func<int, double> I = null;
                I = k =>
                {
                    if (k < 0)
                    {
                        System.Numerics.Complex z = engine.walk(f, null, 0).s;
                        return z.Imaginary == 0 ? z.Real : double.NaN;
                    }
                    return MCIntegration.integrate(t =>
                    {
                        x[k].getNumericValueFrom(new MCScalar(t));
                        return new[] { I(k - 1) };
                    }, para[k], out _)[0];
                };
                double v = I(para.Length - 1);
                rc = double.IsFinite(v) ? IntRc.NO_ERROR : IntRc.VALUE_NOT_VALID;
                return new MCScalar(v);
            }
            finally
            {
                for (int i = 0; i < x.Length; i++) x[i].getNumericValueFrom(org[i]);
            }
        }
    }
}
