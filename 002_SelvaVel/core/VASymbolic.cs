/*
 * Rewrites expression trees into a list of monomials and back. simplify hands the tree to poly,
 * which recurses over it and combines the lists of the children with scale, add, mul and power;
 * toNode then rebuilds a tree from the final list. fix normalises each monomial that atom, mulMono
 * or power produces, and calls poly, mul and power again for sums that reach a whole power, so
 * these helpers recurse into each other. Every poly step checks the shared
 * MCTask.cancellationToken, so a long simplification ends by throwing the cancellation exception.
 * The helpers run their vector products and norms through simplify and convert between 3x1
 * matrices and trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// The symbolic work of the vector analysis on the expression tree. simplify multiplies an
    /// expression out into a sum of monomials, each a number times powers of atoms (names, calls,
    /// numbers under a root, sums that stay sums), collects like monomials and replaces
    /// R*pow(sin(a),2) + R*pow(cos(a),2) by R. A root or power of a monomial is taken factor by
    /// factor, for positive factors as the coordinates are (sqrt(sqr(r)) is r). The result is built
    /// with the simplifying constructors of MCExprNode. Further: simultaneous substitution, dot and
    /// cross product of component arrays, and the texts of matrix elements as trees.
    /// </summary>
    internal static class VASymbolic
    {
        /// <summary>
        /// A power of a sum is multiplied out up to this many terms, else it stays a power.
        /// </summary>
        private const int Const_maxTerms = 400;

        /// <summary>
        /// One monomial: the factor c times the product of its atoms, each raised to its power e. A
        /// negative e puts the atom in the denominator, a fractional e puts it under a root.
        /// </summary>
        private sealed class Mono
        {
            public Complex c = 1;
            /// <summary>
            /// Keyed by the atom's text in ordinal order, so equal atoms from different trees share
            /// one entry and the factors print in a stable order.
            /// </summary>
            public SortedDictionary<string, (MCExprNode atom, double e)> f = new SortedDictionary<string, (MCExprNode, double)>(StringComparer.Ordinal);

            /// <summary>
            /// Identifies like monomials for collect by atoms and powers, without c; x^2 times y
            /// gives "x^2*y^1", so 3*x^2*y and -x^2*y share a key.
            /// </summary>
            public string key => string.Join("*", f.Select(x => x.Key + "^" + x.Value.e.ToString("R")));
            public Mono copy()
            {
                // A fresh dictionary, so changing the copy's c or powers leaves this monomial
                // alone; the atom trees themselves are shared.
                Mono m = new Mono { c = c };
                foreach (var x in f) m.f[x.Key] = x.Value;
                return m;
            }
        }

        internal static MCExprNode simplify(MCExprNode n)
        {
            return toNode(poly(n));
        }
        internal static MCExprNode[] simplify(MCExprNode[] v)
        {
            return v.Select(simplify).ToArray();
        }

        #region normal form
        private static List<Mono> poly(MCExprNode n)
        {
            MCTask.cancellationToken.ThrowIfCancellationRequested();
            switch (n)
            {
                case MCExprNum x:
                    // The empty list stands for 0, so a zero adds nothing and multiplies
                    // everything away.
                    return x.value == 0 ? new List<Mono>() : new List<Mono> { new Mono { c = x.value } };
                case MCExprNeg g:
                    return scale(poly(g.operand), -1);
                case MCExprBin b when b.op == '+' || b.op == '-':
                    // Subtraction is addition of the right side scaled by -1.
                    return add(poly(b.left), b.op == '+' ? poly(b.right) : scale(poly(b.right), -1));
                case MCExprBin b:
                    // The remaining binary operators: '*' multiplies, anything else is treated as
                    // division, i.e. the right side to the power -1. For x/(a+b) that gives x
                    // times the sum atom a+b with power -1.
                    return mul(poly(b.left), b.op == '*' ? poly(b.right) : power(poly(b.right), -1));
                // Only a numeric real exponent is handled here; pow with a symbolic exponent falls
                // through to the generic call below.
                case MCExprCall c when (c.name == "pow" && c.args.Length == 2 && isReal(c.args[1])) || (c.name == "sqr" || c.name == "sqrt") && c.args.Length == 1:
                    return power(poly(c.args[0]), c.name == "sqr" ? 2 : c.name == "sqrt" ? 0.5 : ((MCExprNum)c.args[1]).value.Real);
                case MCExprCall c:
                    // Other calls keep their name, and each argument is simplified separately; the
                    // call becomes an atom unless whole() finds a whole-number value.
                    MCExprNode call = MCExprNode.call(c.name, c.args.Select(simplify).ToArray());
                    return whole(call, out double v) ? poly(new MCExprNum(v)) : atom(call, 1);
                default:
                    // Symbols and any other node are atoms with power 1.
                    return atom(n, 1);
            }
        }
        /// <summary>
        /// True if n is an elementary function of numbers, pi and e with a whole value (cos(pi) is -1).
        /// </summary>
        private static bool whole(MCExprNode n, out double v)
        {
            v = 0;
            // Only calls to scalar functions whose tree holds no symbol other than pi and e
            // qualify; anything else stays symbolic.
            if (!(n is MCExprCall c && MCExpression.scalarFunctionNames.Contains(c.name)) || n.allNodes().Any(x => x is MCExprSym s && s.name != "pi" && s.name != "e")) return false;
            System.Numerics.Complex z = new MCExprNumericEngine(new MCExpressionEval(null, null, null)).walk(n, null, 0).s;
            v = Math.Round(z.Real);
            // The value must be real and within 1e-12 of a whole number; cos(pi) evaluates to -1
            // and gives v = -1.
            return z.Imaginary == 0 && Math.Abs(z.Real - v) < 1e-12;
        }
        private static bool isReal(MCExprNode n) { return n is MCExprNum x && x.value.Imaginary == 0; }
        private static List<Mono> atom(MCExprNode a, double e)
        {
            Mono m = new Mono();
            m.f[a.ToString()] = (a, e);
            // Goes through fix, so a number atom with a whole power folds straight into c.
            return fix(m);
        }
        private static List<Mono> scale(List<Mono> p, Complex s)
        {
            // Copies each monomial, so the input list stays unchanged.
            return p.Select(m => { Mono r = m.copy(); r.c *= s; return r; }).ToList();
        }

        /// <summary>
        /// Like monomials collected in the order they first occur, zeros dropped, then each pair
        /// R*pow(sin(a),2) + R*pow(cos(a),2) replaced by R until none is left.
        /// </summary>
        private static List<Mono> add(List<Mono> p, List<Mono> q)
        {
            List<Mono> r = collect(p.Concat(q));
            for (bool changed = true; changed;)
            {
                changed = false;
                // After a replacement r has changed, so the scan restarts from the first monomial.
                for (int i = 0; i < r.Count && !changed; i++)
                {
                    // Example: sin(a)^3 + sin(a)*cos(a)^2. Lowering sin by two leaves sin(a) as
                    // rest, and lowering cos in the other term also leaves sin(a). Both terms go,
                    // and sin(a) is added back.
                    foreach (var s in r[i].f.Where(x => x.Value.e >= 2 && x.Value.atom is MCExprCall sc && sc.name == "sin").ToList())
                    {
                        MCExprNode cos = MCExprNode.call("cos", ((MCExprCall)s.Value.atom).args);
                        Mono rest = lower(r[i], s.Key);
                        // Requires equal c, so 2*sin(a)^2 + 3*cos(a)^2 stays as it is; the cos
                        // factor is found by its text.
                        int j = r.FindIndex(m => m != r[i] && m.c == r[i].c && m.f.TryGetValue(cos.ToString(), out var k) && k.e >= 2 && lower(m, cos.ToString()).key == rest.key);
                        if (j < 0) continue;
                        Mono other = r[j];
                        r.Remove(r[i]);
                        r.Remove(other);
                        // The rest is collected again because it may be like a monomial already in
                        // r.
                        r = collect(r.Concat(fix(rest)));
                        changed = true;
                        // The enumeration over r[i].f is stale after the removals, so the outer
                        // loop starts over.
                        break;
                    }
                }
            }
            return r;
        }
        private static Mono lower(Mono m, string key)
        {
            Mono r = m.copy();
            (MCExprNode atom, double e) = r.f[key];
            // Callers guarantee e >= 2; at exactly 2 the atom disappears.
            if (e == 2) r.f.Remove(key); else r.f[key] = (atom, e - 2);
            return r;
        }
        private static List<Mono> collect(IEnumerable<Mono> terms)
        {
            List<Mono> r = new List<Mono>();
            Dictionary<string, Mono> byKey = new Dictionary<string, Mono>();
            foreach (Mono m in terms)
            {
                // The first copy of each key accumulates the factors of its like terms, which
                // keeps the order of first occurrence.
                if (byKey.TryGetValue(m.key, out Mono found)) found.c += m.c;
                else r.Add(byKey[m.key] = m.copy());
            }
            // Zeros are dropped only after all summing, so x - x vanishes.
            return r.Where(m => m.c != 0).ToList();
        }

        private static List<Mono> mul(List<Mono> p, List<Mono> q)
        {
            // Adding the empty list collects like products and applies the sin/cos rule.
            return add(p.SelectMany(a => q.SelectMany(b => mulMono(a, b))).ToList(), new List<Mono>());
        }
        private static List<Mono> mulMono(Mono a, Mono b)
        {
            Mono r = a.copy();
            r.c *= b.c;
            // Powers of a shared atom add, e.g. x^2 times x^-1 gives x^1; x times x^-1 gives x^0,
            // which fix drops.
            foreach (var x in b.f) r.f[x.Key] = (x.Value.atom, (r.f.TryGetValue(x.Key, out var y) ? y.e : 0) + x.Value.e);
            return fix(r);
        }

        /// <summary>
        /// Drops powers 0, moves whole powers of numbers into the factor, and multiplies out a sum
        /// that reached a whole positive power (sqrt(S)*sqrt(S) is S).
        /// </summary>
        private static List<Mono> fix(Mono m)
        {
            List<(MCExprNode atom, double e)> sums = new List<(MCExprNode, double)>();
            foreach (var x in m.f.ToList())
            {
                double e = x.Value.e;
                if (e == 0) m.f.Remove(x.Key);
                else if (x.Value.atom is MCExprNum num && Math.Abs(e) >= 1)
                {
                    // Only the whole part of the power moves into c. For the atom 2 with e = 2.5,
                    // c is multiplied by 4 and sqrt(2) remains; e = -1.5 multiplies c by 1/2 and
                    // leaves power -0.5.
                    m.c *= Math.Pow(num.value.Real, Math.Truncate(e));
                    if (e == Math.Truncate(e)) m.f.Remove(x.Key); else m.f[x.Key] = (num, e - Math.Truncate(e));
                }
                else if (!(x.Value.atom is MCExprSym || x.Value.atom is MCExprCall || x.Value.atom is MCExprNum) && e > 0 && e == Math.Round(e))
                {
                    m.f.Remove(x.Key);
                    sums.Add(x.Value);
                }
            }
            // numbers under the same root in one, square factors out of a square root
            foreach (var g in m.f.Where(x => x.Value.atom is MCExprNum).GroupBy(x => x.Value.e).ToList())
            {
                double b = 1, e = g.Key;
                foreach (var x in g)
                {
                    b *= ((MCExprNum)x.Value.atom).value.Real;
                    m.f.Remove(x.Key);
                }
                // Moves the largest square out of a square root. For sqrt(12), s = 3 fails, s = 2
                // divides, so c doubles and sqrt(3) remains; for power -0.5, c is halved instead.
                for (double s = Math.Floor(Math.Sqrt(b)); Math.Abs(e) == 0.5 && b == Math.Round(b) && b < 1e9 && s > 1; s--)
                {
                    if (b % (s * s) != 0) continue;
                    m.c *= Math.Pow(s, 2 * e);
                    b /= s * s;
                    break;
                }
                double v = Math.Pow(b, Math.Abs(e));
                // A whole root goes into c; the cube root of 8 multiplies c by 2. Otherwise the
                // combined number stays an atom.
                if (Math.Abs(v - Math.Round(v)) < 1e-12 * Math.Max(1, v)) m.c *= Math.Pow(Math.Round(v), Math.Sign(e));
                else
                {
                    MCExprNum num = new MCExprNum(b);
                    m.f[num.ToString()] = (num, e);
                }
            }
            // Each removed sum is expanded by power and multiplied in, so fix may return several
            // monomials.
            return sums.Aggregate(new List<Mono> { m }, (r, x) => mul(r, power(poly(x.atom), x.e)));
        }

        private static List<Mono> power(List<Mono> p, double e)
        {
            if (e == 1) return p;
            // Zero to a positive power is zero; any other power of zero is kept as the atom pow(0,
            // e).
            if (p.Count == 0) return e > 0 ? p : atom(MCExprNode.call("pow", new MCExprNum(0), new MCExprNum(e)), 1);
            if (p.Count == 1)
            {
                Mono m = p[0];
                bool whole = e == Math.Round(e);
                // A fractional power of a negative or complex factor is not split and keeps the
                // whole monomial as one atom.
                if (!whole && (m.c.Imaginary != 0 || m.c.Real < 0)) return atom(toNode(p), e);
                Mono r = new Mono { c = 1 };
                // Powers are taken factor by factor, so (x^2*y)^0.5 becomes x*y^0.5.
                foreach (var x in m.f) r.f[x.Key] = (x.Value.atom, x.Value.e * e);
                double v = whole ? 0 : Math.Pow(m.c.Real, e);
                // Whole powers of c are exact; a fractional power that lands on a whole number
                // replaces c. Otherwise c stays as a number atom, so 2^0.5 remains sqrt(2).
                if (whole) r.c = m.c.Imaginary == 0 ? Math.Pow(m.c.Real, e) : Complex.Pow(m.c, e);
                else if (Math.Abs(v - Math.Round(v)) < 1e-12 * Math.Max(1, v)) r.c = Math.Round(v);
                else if (m.c != 1)
                {
                    MCExprNum num = new MCExprNum(m.c);
                    r.f[num.ToString()] = (num, e);
                }
                return fix(r);
            }
            // Sums are multiplied out only up to 400 terms counted before collecting: (a+b+c)^5
            // with 243 terms expands, (a+b)^9 with 512 does not.
            if (e > 0 && e == Math.Round(e) && Math.Pow(p.Count, e) <= Const_maxTerms)
            {
                List<Mono> r = p;
                for (int k = 1; k < e; k++) r = mul(r, p);
                return r;
            }
            MCExprNode b = toNode(p);
            // A whole power is wrapped in a pow call because fix multiplies out only sum atoms,
            // not calls; other powers keep the sum as an atom, giving sqrt(a+b) or 1/(a+b).
            return e > 0 && e == Math.Round(e) ? atom(MCExprNode.call("pow", b, new MCExprNum(e)), 1) : atom(b, e);
        }

        private static MCExprNode toNode(List<Mono> p)
        {
            MCExprNode sum = new MCExprNum(0);
            foreach (Mono m in p)
            {
                (double cp, double cq) = m.c.Imaginary == 0 ? fraction(m.c.Real) : (double.NaN, 1);
                MCExprNode num = new MCExprNum(double.IsNaN(cp) ? m.c : cp), den = new MCExprNum(cq);
                foreach (var x in m.f.Values)
                {
                    double e = Math.Abs(x.e);
                    MCExprNode factor = e == 1 ? x.atom : e == 0.5 ? MCExprNode.call("sqrt", x.atom) : MCExprNode.call("pow", x.atom, new MCExprNum(e));
                    // Negative powers go to the denominator with their absolute value:
                    // 0.5*x^2*y^-0.5 becomes pow(x,2)/(2*sqrt(y)).
                    if (x.e > 0) num = MCExprNode.mul(num, factor); else den = MCExprNode.mul(den, factor);
                }
                sum = MCExprNode.add(sum, MCExprNode.div(num, den));
            }
            return sum;
        }
        /// <summary>
        /// x as p/q with a small denominator q where it is one, so 1/3 prints as 1/3.
        /// </summary>
        private static (double, double) fraction(double x)
        {
            // The smallest denominator up to 1000 that matches within relative 1e-13 wins;
            // 0.3333333333333333 gives (1, 3). Values from 1e12 up come back as they are.
            for (int q = 1; q <= 1000 && Math.Abs(x) < 1e12; q++)
            {
                double p = Math.Round(x * q);
                if (Math.Abs(p / q - x) <= 1e-13 * Math.Max(1, Math.Abs(x))) return (p, q);
            }
            return (x, 1);
        }
        #endregion normal form

        #region helpers
        /// <summary>
        /// n with every name of the dictionary replaced by its value at the same time.
        /// </summary>
        internal static MCExprNode substitute(MCExprNode n, Dictionary<string, MCExprNode> values)
        {
            switch (n)
            {
                case MCExprSym s:
                    // Replacements are not walked again, so binding x to y and y to x swaps them.
                    return values.TryGetValue(s.name, out MCExprNode v) ? v : n;
                case MCExprNeg g:
                    return MCExprNode.neg(substitute(g.operand, values));
                case MCExprBin b:
                    MCExprNode l = substitute(b.left, values), r = substitute(b.right, values);
                    return b.op == '+' ? MCExprNode.add(l, r) : b.op == '-' ? MCExprNode.sub(l, r) : b.op == '*' ? MCExprNode.mul(l, r) : MCExprNode.div(l, r);
                case MCExprCall c:
                    return MCExprNode.call(c.name, c.args.Select(a => substitute(a, values)).ToArray());
                default:
                    return n;
            }
        }
        internal static Dictionary<string, MCExprNode> bind(string[] names, MCExprNode[] values)
        {
            Dictionary<string, MCExprNode> d = new Dictionary<string, MCExprNode>();
            // Names and values are paired by index; a repeated name keeps the last value.
            for (int i = 0; i < names.Length; i++) d[names[i]] = values[i];
            return d;
        }

        internal static MCExprNode dot(MCExprNode[] a, MCExprNode[] b)
        {
            // Uses the first three components only.
            return simplify(Enumerable.Range(0, 3).Select(i => MCExprNode.mul(a[i], b[i])).Aggregate(MCExprNode.add));
        }
        internal static MCExprNode[] cross(MCExprNode[] a, MCExprNode[] b)
        {
            // Component i is a[i+1]*b[i+2] - a[i+2]*b[i+1] with indices mod 3; for i = 0 that is
            // a1*b2 - a2*b1.
            return simplify(Enumerable.Range(0, 3).Select(i => MCExprNode.sub(MCExprNode.mul(a[(i + 1) % 3], b[(i + 2) % 3]), MCExprNode.mul(a[(i + 2) % 3], b[(i + 1) % 3]))).ToArray());
        }
        internal static MCExprNode norm(MCExprNode[] a)
        {
            // Under the positive-factor rule sqrt(pow(r,2)) simplifies to r.
            return simplify(MCExprNode.call("sqrt", dot(a, a)));
        }
        internal static MCExprNode[] scale(MCExprNode[] a, MCExprNode s, bool divide)
        {
            return simplify(a.Select(x => divide ? MCExprNode.div(x, s) : MCExprNode.mul(x, s)).ToArray());
        }

        /// <summary>
        /// The elements of a 3x1 matrix as trees; an element without expression is its number.
        /// With an engine the names are resolved as the symbolic evaluation does.
        /// </summary>
        internal static MCExprNode[] nodes(MCMat m, MCExpressionSimplify simp)
        {
            // Reads each element's high-precision text, so a plain number arrives as its value.
            return Enumerable.Range(0, 3).Select(i => node(m.m[i, 0].getStringValue(MCOptions.MCPrecision.HIGH), simp)).ToArray();
        }
        internal static MCExprNode node(string text, MCExpressionSimplify simp)
        {
            text = MCExpression.prepareForProcessing(text);
            // Without an engine the text is only parsed; with one, names are resolved, and a
            // matrix result throws.
            if (simp == null) return MCExprNode.parse(text);
            MCExprValue<MCExprNode> v = new MCExprSymbolicEngine(simp).walk(text, 0);
            return v.isMatrix ? throw new Exception("Der Ausdruck [" + text + "] ist kein Skalar!") : v.s;
        }
        /// <summary>
        /// A 3x1 matrix of the expressions, with their values where eval can compute them.
        /// </summary>
        internal static MCMat toMat(string name, string[] elementNames, MCExprNode[] v, MCExpressionEval eval)
        {
            MCMat r = new MCMat(name, 3, 1, true);
            for (int i = 0; i < 3; i++) r.m[i, 0] = toScalar(elementNames[i], v[i], eval);
            return r;
        }
        internal static MCScalar toScalar(string name, MCExprNode n, MCExpressionEval eval)
        {
            MCScalar s = new MCScalar(name, n.ToString());
            try
            {
                // The expression text is always kept; a value is set only when eval is given and
                // the numeric walk succeeds.
                if (eval != null) s.getNumericValueFrom(MCExpressionEval.toSymTab(new MCExprNumericEngine(eval).walk(n, null, 0)).mcScalar);
            }
            catch (Exception e) when (!MCTask.isOperationCanceledException(e))
            {
                // Any failure except cancellation marks the scalar as DRAFT; cancellation
                // propagates.
                s.scalarType = MCScalar.MCScalarType.DRAFT;
            }
            return s;
        }
        #endregion helpers
    }
}
