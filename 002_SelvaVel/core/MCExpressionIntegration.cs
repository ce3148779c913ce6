/*
 * Builds antiderivatives of expression trees with respect to x. integrate sorts each node by its
 * shape: it checks for a part free of x first, splits negations, sums, differences and factors or
 * divisors free of x, and passes the rest to linear, then polynomial, then rational. rational gets
 * number coefficients from MCPolynom, lets MCPolynom.decompose split the quotient, and integrates
 * the polynomial part with polynomial and each partial fraction with the static integrate
 * overload. Anything no rule solves comes back as the rest, with zero as its antiderivative.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// Symbolic integration on the expression tree: sums and constant factors term by term,
    /// polynomials, the elementary functions of a linear inner argument, and quotients of
    /// polynomials by their partial fractions. Other core classes integrate a tree the symbolic
    /// engine gave with integrate(MCExprNode, string).
    /// </summary>
    public partial class MCExpressionIntegration : MCExpressionSimplify
    {
        /// <summary>
        /// Static nodes that are shared by every instance and built into many result trees.
        /// </summary>
        private static readonly MCExprNode zero = new MCExprNum(0), one = new MCExprNum(1), two = new MCExprNum(2);
        private readonly MCExpressionDerivative der;

        public MCExpressionIntegration() : base(null, null, null)
        {
            // The derivative helper is built over this instance, so derivatives see the same lists
            // that dependsOn does.
            der = new MCExpressionDerivative(this);
        }
        public MCExpressionIntegration(MCExpressionEval e) : base(e)
        {
            der = new MCExpressionDerivative(this);
        }

        /// <summary>
        /// Dependence is decided through this instance, so a named scalar or function can make n
        /// depend on x without x appearing in it.
        /// </summary>
        private bool dependsOn(MCExprNode n, string x) { return MCExpressionDerivative.dependsOn(this, n, x); }

        /// <summary>
        /// The integral of n by x as F + Int(rest, x): F the antiderivative of what could be
        /// solved, rest null when all could.
        /// </summary>
        internal (MCExprNode F, MCExprNode rest) integrate(MCExprNode n, string x)
        {
            // This check runs at every recursion step, so a cancel stops even deeply nested sums.
            MCTask.cancellationToken.ThrowIfCancellationRequested();
            // Tested before the switch, so later cases only see nodes that depend on x; e.g. 5
            // gives (5*x, null).
            if (!dependsOn(n, x)) return (MCExprNode.mul(n, new MCExprSym(x)), null);
            switch (n)
            {
                case MCExprNeg g:
                    // Negation is a factor of -1 on both F and the rest.
                    return scale(MCExprNode.neg(one), integrate(g.operand, x));
                case MCExprBin b when b.op == '+' || b.op == '-':
                    (MCExprNode F, MCExprNode rest) l = integrate(b.left, x), r = b.op == '+' ? integrate(b.right, x) : scale(MCExprNode.neg(one), integrate(b.right, x));
                    // The rests are joined only if both exist, so a solved side never adds a null
                    // term.
                    return (MCExprNode.add(l.F, r.F), l.rest == null ? r.rest : r.rest == null ? l.rest : MCExprNode.add(l.rest, r.rest));
                // The cases are tried in order; a product with x on both sides falls out of the
                // switch to linear and the rest.
                case MCExprBin b when b.op == '*' && !dependsOn(b.left, x):
                    return scale(b.left, integrate(b.right, x));
                case MCExprBin b when b.op == '*' && !dependsOn(b.right, x):
                    return scale(b.right, integrate(b.left, x));
                case MCExprBin b when b.op == '/' && !dependsOn(b.right, x):
                    return scale(MCExprNode.div(one, b.right), integrate(b.left, x));
                case MCExprBin b when b.op == '/' && !dependsOn(b.left, x):
                    // reciprocal turns 1/d into a call that linear can read; e.g. 1/sqrt(2x+1)
                    // becomes pow(2x+1,-0.5), whose integral is pow(2x+1,0.5)/0.5/2.
                    MCExprNode G = linear(reciprocal(b.right), x) ?? rational(MCExprNode.div(one, b.right), x);
                    // On failure the whole quotient is the rest, with zero as F.
                    return G == null ? (zero, n) : (MCExprNode.mul(b.left, G), null);
            }
            MCExprNode F = linear(n, x) ?? polynomial(n, x) ?? rational(n, x);
            return F == null ? (zero, n) : (F, null);
        }
        private static (MCExprNode, MCExprNode) scale(MCExprNode c, (MCExprNode F, MCExprNode rest) i)
        {
            // A null rest stays null, so a fully solved integral stays marked as solved after
            // scaling.
            return (MCExprNode.mul(c, i.F), i.rest == null ? null : MCExprNode.mul(c, i.rest));
        }
        private static MCExprNode reciprocal(MCExprNode d)
        {
            // Each form gives the inverse as one call: pow(a,b) gives pow(a,-b), sqr(a) gives
            // pow(a,-2), sqrt(a) gives pow(a,-0.5) and exp(a) gives exp(-a).
            if (d is MCExprCall c && c.name == "pow") return MCExprNode.call("pow", c.args[0], MCExprNode.neg(c.args[1]));
            if (d is MCExprCall s && s.name == "sqr") return MCExprNode.call("pow", s.args[0], new MCExprNum(-2));
            if (d is MCExprCall r && r.name == "sqrt") return MCExprNode.call("pow", r.args[0], new MCExprNum(-0.5));
            if (d is MCExprCall e && e.name == "exp") return MCExprNode.call("exp", MCExprNode.neg(e.args[0]));
            return MCExprNode.call("pow", d, new MCExprNum(-1));
        }

        /// <summary>
        /// x itself, or f(u) of an elementary function f and u linear in x (du/dx = a free of x):
        /// F(u)/a.
        /// </summary>
        private MCExprNode linear(MCExprNode n, string x)
        {
            // A symbol other than x may still depend on x through its definition, and it is left
            // to the other rules.
            if (n is MCExprSym sym) return sym.name == x ? MCExprNode.div(MCExprNode.call("pow", n, two), two) : null;
            if (!(n is MCExprCall c) || !scalarFunctionNames.Contains(c.name)) return null;
            MCExprNode u = c.args[0];
            if (c.name == "pow" && !dependsOn(u, x))
            {
                // pow(c, e) with e linear: pow(c,e)/(ln(c)*e')
                MCExprNode de = der.derive(c.args[1], x);
                // For example, pow(2,3x) gives pow(2,3x)/(ln(2)*3). This is null if the exponent's
                // derivative still holds x.
                return dependsOn(de, x) ? null : MCExprNode.div(n, MCExprNode.mul(MCExprNode.call("ln", u), de));
            }
            MCExprNode a = der.derive(u, x);
            // The inner argument must have a derivative that is free of x and not zero, so that
            // F(u)/a is exact. For example, sin(2x+1) gives -cos(2x+1)/2.
            if (dependsOn(a, x) || MCExprNode.isNum(a, 0)) return null;
            MCExprNode F;
            switch (c.name)
            {
                case "pow":
                    MCExprNode e = c.args[1];
                    if (dependsOn(e, x)) return null;
                    MCExprNode e1 = MCExprNode.add(e, one);
                    // If e+1 is the number 0, as it is for pow(u,-1), the result is ln(abs(u)),
                    // which avoids a division by zero.
                    F = MCExprNode.isNum(e1, 0) ? MCExprNode.call("ln", MCExprNode.call("abs", u)) : MCExprNode.div(MCExprNode.call("pow", u, e1), e1);
                    break;
                case "sqr": F = MCExprNode.div(MCExprNode.call("pow", u, new MCExprNum(3)), new MCExprNum(3)); break;
                case "sqrt": F = MCExprNode.div(MCExprNode.mul(two, MCExprNode.call("pow", u, new MCExprNum(1.5))), new MCExprNum(3)); break;
                case "sin": F = MCExprNode.neg(MCExprNode.call("cos", u)); break;
                case "cos": F = MCExprNode.call("sin", u); break;
                case "tan": F = MCExprNode.neg(MCExprNode.call("ln", MCExprNode.call("abs", MCExprNode.call("cos", u)))); break;
                case "sinh": F = MCExprNode.call("cosh", u); break;
                case "cosh": F = MCExprNode.call("sinh", u); break;
                case "tanh": F = MCExprNode.call("ln", MCExprNode.call("cosh", u)); break;
                case "exp": F = n; break;
                case "ln": F = MCExprNode.sub(MCExprNode.mul(u, n), u); break;
                case "abs": F = MCExprNode.div(MCExprNode.mul(u, n), two); break;
                case "arctan": F = MCExprNode.sub(MCExprNode.mul(u, n), MCExprNode.div(MCExprNode.call("ln", MCExprNode.add(one, MCExprNode.call("sqr", u))), two)); break;
                case "arcsin": F = MCExprNode.add(MCExprNode.mul(u, n), MCExprNode.call("sqrt", MCExprNode.sub(one, MCExprNode.call("sqr", u)))); break;
                default: F = MCExprNode.sub(MCExprNode.mul(u, n), MCExprNode.call("sqrt", MCExprNode.sub(one, MCExprNode.call("sqr", u)))); break; // arccos
            }
            return MCExprNode.div(F, a);
        }

        /// <summary>
        /// A polynomial in x, term by term; null if n is none.
        /// </summary>
        private MCExprNode polynomial(MCExprNode n, string x)
        {
            Dictionary<int, MCExprNode> c;
            try
            {
                // getCoefficients throws for anything that is not a polynomial, and that throw
                // means null here. The filter lets a cancellation pass through.
                c = MCPolynom.getCoefficients(this, n, x);
            }
            catch (Exception e) when (!MCTask.isOperationCanceledException(e))
            {
                return null;
            }
            // Each key is a power k, and its term c_k*pow(x,k+1)/(k+1) is added from the highest
            // power down. For example, {2:3, 0:1} gives 0 + 3*pow(x,3)/3 + 1*pow(x,1)/1.
            return c.OrderByDescending(k => k.Key).Aggregate(zero, (acc, k) => MCExprNode.add(acc,
                MCExprNode.div(MCExprNode.mul(k.Value, MCExprNode.call("pow", new MCExprSym(x), new MCExprNum(k.Key + 1))), new MCExprNum(k.Key + 1))));
        }

        /// <summary>
        /// A quotient of polynomials with numbers as coefficients (or 1/pow(Q,k)) by its
        /// polynomial part and partial fractions; null if n is none or the zeros of the
        /// denominator can't be found.
        /// </summary>
        private MCExprNode rational(MCExprNode n, string x)
        {
            MCExprNode num = one, den = n;
            // A quotient splits into numerator and denominator. A pow with a negative number
            // exponent becomes 1 over the same pow with the exponent's sign flipped.
            if (n is MCExprBin b && b.op == '/') (num, den) = (b.left, b.right);
            else if (n is MCExprCall c && c.name == "pow" && c.args[1] is MCExprNum e && e.value.Real < 0) den = MCExprNode.call("pow", c.args[0], new MCExprNum(-e.value));
            else return null;
            double[] N, D;
            try
            {
                N = numbers(MCPolynom.getCoefficients(this, num, x));
                D = numbers(MCPolynom.getCoefficients(this, den, x));
            }
            catch (Exception ex) when (!MCTask.isOperationCanceledException(ex))
            {
                return null;
            }
            // Any coefficient that is not a real number gives null. So does a denominator of
            // degree 0, which has no partial fractions.
            if (N == null || D == null || D.Length < 2) return null;
            if (!MCPolynom.decompose(N, D, new MCPolynom.MCZeroDetectionParameters(), out double[] S, out _, out List<MCPolynom.MCPartialFraction> fractions)) return null;
            MCExprSym t = new MCExprSym(x);
            // S is the polynomial part of the division. The integrals of the partial fractions are
            // added onto its integral.
            return fractions.Aggregate(polynomial(MCPolynom.toNode(S, t), x), (acc, f) => MCExprNode.add(acc, integrate(f, t)));
        }
        private static double[] numbers(Dictionary<int, MCExprNode> c)
        {
            if (c.Values.Any(v => !(v is MCExprNum z) || z.value.Imaginary != 0)) return null;
            // Index k of the array holds the coefficient of x^k, and powers that are missing stay
            // 0.
            double[] r = new double[c.Keys.Max() + 1];
            foreach (KeyValuePair<int, MCExprNode> k in c) r[k.Key] = ((MCExprNum)k.Value).value.Real;
            return r;
        }

        /// <summary>
        /// A/pow(t-r,k): A*ln(abs(t-r)) or A*pow(t-r,1-k)/(1-k). (B*t+C)/pow(X,k) with
        /// X = t²+p*t+q, d = q-p²/4 > 0: B/2 times the integral of X'/pow(X,k) plus (C-B*p/2)
        /// times I(k), I(1) = arctan((t+p/2)/sqrt(d))/sqrt(d),
        /// I(k) = (t+p/2)/(2d(k-1)pow(X,k-1)) + (2k-3)/(2d(k-1))*I(k-1).
        /// </summary>
        private static MCExprNode integrate(MCPolynom.MCPartialFraction f, MCExprSym t)
        {
            MCExprNode X = MCPolynom.toNode(f.factor, t);
            Func<int, MCExprNode> lnOrPow = k => k == 1 ? MCExprNode.call("ln", MCExprNode.call("abs", X)) :
                MCExprNode.div(MCExprNode.call("pow", X, new MCExprNum(1 - k)), new MCExprNum(1 - k));
            // A linear factor has only a constant numerator, num[0].
            if (f.factor.Length == 2) return MCExprNode.mul(new MCExprNum(f.num[0]), lnOrPow(f.k));

            // The factor is read as t²+p*t+q, so factor[1] is p and factor[0] is q. B is 0 when
            // the numerator has no t term.
            double p = f.factor[1], q = f.factor[0], d = q - p * p / 4, B = f.num.Length > 1 ? f.num[1] : 0, C = f.num[0], sd = Math.Sqrt(d);
            // When the root of d agrees with itself rounded to 12 places, it stays a number; e.g.
            // d=4 gives 2, and d=2 keeps sqrt(2). For example, X = t²+2t+5 gives p=2, q=5 and d=4.
            MCExprNode s = sd == Math.Round(sd, 12) ? new MCExprNum(sd) : MCExprNode.call("sqrt", new MCExprNum(d)), tp = MCExprNode.add(t, new MCExprNum(p / 2));
            MCExprNode I = MCExprNode.div(MCExprNode.call("arctan", MCExprNode.div(tp, s)), s);
            for (int k = 2; k <= f.k; k++)
            {
                // For the example above at k=2: (t+1)/(8*pow(X,1)) + 1/8*I(1).
                I = MCExprNode.add(MCExprNode.div(tp, MCExprNode.mul(new MCExprNum(2 * d * (k - 1)), MCExprNode.call("pow", X, new MCExprNum(k - 1)))),
                    MCExprNode.mul(new MCExprNum((2 * k - 3) / (2 * d * (k - 1))), I));
            }
            // This uses Bt+C = B/2*(2t+p) + (C-Bp/2), where 2t+p is X'. So the first part is
            // lnOrPow(k).
            return MCExprNode.add(MCExprNode.mul(new MCExprNum(B / 2), lnOrPow(f.k)), MCExprNode.mul(new MCExprNum(C - B * p / 2), I));
        }
    }
}
