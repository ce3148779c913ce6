using System;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// grad, div, rot and Laplace of a field in its own (orthogonal) coordinate system q = u, v, w
    /// with the scale factors h and H = h_u*h_v*h_w:
    /// grad Ω = sum of (1/h_i) dΩ/dq_i e_i, div F = (1/H) sum of d(H F_i/h_i)/dq_i,
    /// (rot F)_u = (d(h_w F_w)/dv - d(h_v F_v)/dw)/(h_v h_w) and cyclic,
    /// Δ Ω = (1/H) sum of d(H/h_i² dΩ/dq_i)/dq_i, Δ F = grad div F - rot rot F.
    /// With simp the result holds the expressions (and their values where they can be
    /// computed); without it only the values at the current values of the coordinate scalars.
    /// The result is a field without name in the same coordinate system.
    /// </summary>
    public static class VANabla
    {
        public enum VANabla_Type { UNDEF, GRAD_OM, DIV_F, ROT_F, LAP_OM, LAP_F }
        public enum VANablaError { UNDEF, NO_ERROR, ERROR_UNDEFINED_METHOD, CANCELLED_BY_USER, EXCEPTION }

        public static VAVectorField grad(VAScalarField Om, MCExpressionSimplify simp, MCExpressionEval eval)
        {
            Ops o = new Ops(Om.vaCoordSys, simp, eval);
            return o.vectorField(o.grad(o.scalar(Om.mcScalar)));
        }
        public static VAScalarField div(VAVectorField F, MCExpressionSimplify simp, MCExpressionEval eval)
        {
            Ops o = new Ops(F.vaCoordSys, simp, eval);
            return o.scalarField(o.div(VASymbolic.nodes(F.v_uvw, o.simp)));
        }
        public static VAVectorField rot(VAVectorField F, MCExpressionSimplify simp, MCExpressionEval eval)
        {
            Ops o = new Ops(F.vaCoordSys, simp, eval);
            return o.vectorField(o.rot(VASymbolic.nodes(F.v_uvw, o.simp)));
        }
        public static VAScalarField laplace(VAScalarField Om, MCExpressionSimplify simp, MCExpressionEval eval)
        {
            Ops o = new Ops(Om.vaCoordSys, simp, eval);
            MCExprNode om = o.scalar(Om.mcScalar);
            return o.scalarField(o.quotient(Enumerable.Range(0, 3).Select(i => o.d(MCExprNode.mul(MCExprNode.div(o.H, MCExprNode.call("pow", o.h[i], new MCExprNum(2))), o.d(om, i)), i)).Aggregate(MCExprNode.add), o.H));
        }
        public static VAVectorField laplace(VAVectorField F, MCExpressionSimplify simp, MCExpressionEval eval)
        {
            Ops o = new Ops(F.vaCoordSys, simp, eval);
            MCExprNode[] f = VASymbolic.nodes(F.v_uvw, o.simp), g = o.grad(o.div(f)), r = o.rot(o.rot(f));
            return o.vectorField(VASymbolic.simplify(Enumerable.Range(0, 3).Select(i => MCExprNode.sub(g[i], r[i])).ToArray()));
        }

        private sealed class Ops
        {
            public readonly MCExpressionSimplify simp;
            private readonly MCExpressionEval eval;
            private readonly bool numeric;
            private readonly MCExpressionDerivative der;
            private readonly VACoordSys cs;
            public readonly MCExprNode[] h;
            public readonly MCExprNode H;

            public Ops(VACoordSys cs, MCExpressionSimplify simp, MCExpressionEval eval)
            {
                if (cs.h_uvw == null) throw new Exception("Das Koordinatensystem [" + cs.name + "] ist nicht berechnet (Entwurf)!");
                this.cs = cs;
                this.numeric = simp == null;
                this.simp = simp ?? new MCExpressionSimplify(eval);
                this.eval = eval;
                this.der = new MCExpressionDerivative(this.simp);
                this.h = cs.h_uvw.Select(x => MCExprNode.parse(x.fctStr)).ToArray();
                this.H = MCExprNode.mul(MCExprNode.mul(h[0], h[1]), h[2]);
            }

            /// <summary>
            /// The evaluator for the values beside the expressions; a numeric result is evaluated
            /// once, from its expressions, at the end.
            /// </summary>
            private MCExpressionEval valueEval => numeric ? null : eval;

            public MCExprNode scalar(MCScalar s) { return VASymbolic.node(s.getStringValue(MCOptions.MCPrecision.HIGH), simp); }
            public MCExprNode d(MCExprNode n, int i) { return der.derive(n, cs.u[i]); }
            public MCExprNode quotient(MCExprNode a, MCExprNode b) { return VASymbolic.simplify(MCExprNode.div(a, b)); }

            public MCExprNode[] grad(MCExprNode om)
            {
                return Enumerable.Range(0, 3).Select(i => quotient(d(om, i), h[i])).ToArray();
            }
            public MCExprNode div(MCExprNode[] f)
            {
                return quotient(Enumerable.Range(0, 3).Select(i => d(MCExprNode.mul(MCExprNode.div(H, h[i]), f[i]), i)).Aggregate(MCExprNode.add), H);
            }
            public MCExprNode[] rot(MCExprNode[] f)
            {
                return Enumerable.Range(0, 3).Select(i =>
                {
                    int j = (i + 1) % 3, k = (i + 2) % 3;
                    return quotient(MCExprNode.sub(d(MCExprNode.mul(h[k], f[k]), j), d(MCExprNode.mul(h[j], f[j]), k)), MCExprNode.mul(h[j], h[k]));
                }).ToArray();
            }

            public VAScalarField scalarField(MCExprNode n)
            {
                MCScalar s = VASymbolic.toScalar("ScalarField", n, valueEval);
                if (numeric) s = new MCScalar("ScalarField", eval.eval(s.str_value, 0).mcScalar);
                return new VAScalarField(string.Empty, s, cs);
            }
            public VAVectorField vectorField(MCExprNode[] v)
            {
                VAVectorField f = new VAVectorField(string.Empty, cs);
                f.v_uvw = VASymbolic.toMat("v_uvw", new[] { "vu", "vv", "vw" }, v, valueEval);
                f.v_kart = VAVectorField.toKartesian(f.v_uvw, cs, null, simp, valueEval);
                if (numeric)
                {
                    f.v_uvw = valuesOnly(f.v_uvw);
                    f.v_kart = valuesOnly(f.v_kart);
                }
                return f;
            }
            private MCMat valuesOnly(MCMat m)
            {
                MCMat r = eval.eval(m, 0).mcMat;
                r.name = m.name;
                for (int i = 0; i < 3; i++) r.m[i, 0].name = m.m[i, 0].name;
                return r;
            }
        }
    }
}
