using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// A coordinate system the user defines by x, y, z as functions of his coordinates u, v, w
    /// (further names after the third are parameters of the definition).
    /// </summary>
    public class VACoordSys_UserDefined : VACoordSys
    {
        public VACoordSys_UserDefined(string name) : base(name, VACoordSys_Type.USER_DEFINED) { }
        public VACoordSys_UserDefined(string name, string[] uvw, MCFct[] xyzRep) : base(name, VACoordSys_Type.USER_DEFINED)
        {
            setDefinition(uvw, xyzRep.Select(x => x.fctStr).ToArray());
        }

        /// <summary>
        /// The tangents dr/du_i of r = (x, y, z)(u, v, w), symbolically.
        /// </summary>
        private MCExprNode[][] tangents()
        {
            MCExpressionDerivative der = new MCExpressionDerivative(new MCExpressionSimplify(null, null, null));
            MCExprNode[] xyz = xyz_von_uvw.Select(x => MCExprNode.parse(x.fctStr)).ToArray();
            return u.Select(q => VASymbolic.simplify(xyz.Select(x => der.derive(x, q)).ToArray())).ToArray();
        }

        /// <summary>
        /// Derives symbolically the scale factors h_i = |dr/du_i|, the unit vectors
        /// e_i = (dr/du_i)/h_i and the volume element dV = h_u*h_v*h_w.
        /// </summary>
        public void calcAndAssignValues()
        {
            MCExprNode[][] t = tangents();
            MCExprNode[] h = t.Select(VASymbolic.norm).ToArray();
            h_uvw = Enumerable.Range(0, 3).Select(i => new MCFct("h_" + u[i], h[i].ToString())).ToArray();
            e_uvw = Enumerable.Range(0, 3).Select(i => unitVector(i, VASymbolic.scale(t[i], h[i], true))).ToArray();
            dVCh = new VADVCharacteristics { dV = new MCScalar("dV", VASymbolic.simplify(MCExprNode.mul(MCExprNode.mul(h[0], h[1]), h[2])).ToString()) };
        }

        /// <summary>
        /// Orthogonal if the tangents are perpendicular at two sample points, right-handed if
        /// their triple product is positive there. UNDEF if the definition can't be computed at
        /// these points (it uses names without value).
        /// </summary>
        public VACoordSys_Orthogonal isOrthogonal()
        {
            MCExprNode[][] t = tangents();
            MCExprNumericEngine engine = new MCExprNumericEngine(new MCExpressionEval(null, null, null));
            VACoordSys_Orthogonal rc = VACoordSys_Orthogonal.UNDEF;
            foreach (double[] p in new[] { new[] { 0.7, 0.4, 0.3 }, new[] { 1.3, 1.1, 0.9 } })
            {
                Dictionary<string, MCExprValue<Complex>> bound = Enumerable.Range(0, 3).ToDictionary(i => u[i], i => new MCExprValue<Complex>(p[i]));
                double[][] a;
                try
                {
                    a = t.Select(v => v.Select(x => engine.walk(x, bound, 0).s.Real).ToArray()).ToArray();
                }
                catch (Exception e) when (!MCTask.isOperationCanceledException(e))
                {
                    return VACoordSys_Orthogonal.UNDEF;
                }
                Func<double[], double[], double> dot = (x, y) => x[0] * y[0] + x[1] * y[1] + x[2] * y[2];
                for (int i = 0; i < 3; i++)
                {
                    int k = (i + 1) % 3;
                    if (Math.Abs(dot(a[i], a[k])) > 1e-9 * Math.Sqrt(dot(a[i], a[i]) * dot(a[k], a[k]))) return VACoordSys_Orthogonal.NON_ORTHOGONAL;
                }
                double triple = a[0][0] * (a[1][1] * a[2][2] - a[1][2] * a[2][1]) - a[0][1] * (a[1][0] * a[2][2] - a[1][2] * a[2][0]) + a[0][2] * (a[1][0] * a[2][1] - a[1][1] * a[2][0]);
                if (rc == VACoordSys_Orthogonal.UNDEF) rc = triple > 0 ? VACoordSys_Orthogonal.RIGHT_HANDED : VACoordSys_Orthogonal.LEFT_HANDED;
            }
            return rc;
        }

        public override bool readFromFile(BinaryReader br)
        {
            bool ok = base.readFromFile(br);
            if (ok && !isDraft && basicCoordScalars != null) calcAndAssignValues();
            return ok;
        }
    }
}
