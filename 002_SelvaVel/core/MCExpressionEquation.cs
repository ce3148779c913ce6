/*
 * Solves one scalar equation for its unknown symbolically and records every step, condition and
 * solution in the MCEquation it is given. solve builds both sides with the symbolic engine, gives
 * the first sub-equation the domain conditions of every node, then works through a FIFO queue of
 * (sub-equation, left, right) triples. isolate moves the unknown to the left and peels off the
 * outermost operation until a bare symbol remains, handing over to polynomial when no inverse
 * applies; branch splits cases into copies that go into the list and the queue. The fields are set
 * by solve and read by all helpers, so solve must run before any other method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// Solves an equation fL = fR for its unknown symbolically: both sides are simplified with
    /// the lists, the unknown is brought to the left side and isolated by inverting the outermost
    /// operation step by step (sums, products, quotients, powers and roots, the elementary
    /// functions); where it occurs more than once, a linear or quadratic polynomial is solved by
    /// its formula. A ± or a periodic inverse splits the equation into sub-equations. Each step
    /// adds the conditions under which it holds (the domains of the start equation first); each
    /// solution is checked against them and put back into fL and fR.
    /// </summary>
    public partial class MCExpressionEquation : MCExpressionSimplify
    {
        /// <summary>
        /// OPERATION_STEP marks a transformation recorded through step; INFORMATION_STEP marks an
        /// end or a note recorded through info.
        /// </summary>
        public enum MCEquStepType { INFORMATION_STEP, OPERATION_STEP }

        /// <summary>
        /// One step of the solution path as the course overview lists it.
        /// </summary>
        public class MCEquStep
        {
            private readonly MCEquStepType stepType;
            private readonly string name, data;

            public MCEquStep(MCEquStepType stepType, string name, string data)
            {
                this.stepType = stepType;
                this.name = name;
                this.data = data;
            }

            public MCEquStepType getEquationStepType() { return stepType; }
            public string getEquationStepName() { return name; }
            public string getSpecificDataInfoString() { return data; }
        }

        /// <summary>
        /// An information step that also says how the sub-equation ended: END_WITH_NO_SOLUTION for
        /// a contradiction or a negative discriminant, INTERMEDIATE_INFO for "any solution" and "no
        /// closed form".
        /// </summary>
        public class MCEquStep_ForInformation : MCEquStep
        {
            public enum MCInfoCode { INTERMEDIATE_INFO, END_WITH_NO_SOLUTION }

            public MCInfoCode mcInfoCode;

            public MCEquStep_ForInformation(MCInfoCode mcInfoCode, string name, string data) : base(MCEquStepType.INFORMATION_STEP, name, data)
            {
                this.mcInfoCode = mcInfoCode;
            }
        }

        /// <summary>
        /// pi stays a symbol so that periods and ranges appear in the steps as pi and not as a
        /// decimal.
        /// </summary>
        private static readonly MCExprNode zero = new MCExprNum(0), one = new MCExprNum(1), pi = new MCExprSym("pi");

        /// <summary>
        /// The top-level equation; branch inserts the copies it makes into its mcEquationList.
        /// </summary>
        private MCEquation equ;
        /// <summary>
        /// Name of the unknown; has and every condition check look for a symbol with exactly this
        /// name.
        /// </summary>
        private string x;
        /// <summary>
        /// Passed on to every walk of the symbolic and numeric engines.
        /// </summary>
        private int depth;
        /// <summary>
        /// Raised by periodic for each new side value so each gets its own name, the prefix
        /// followed by 1, 2, 3 and so on; it is not reset by solve.
        /// </summary>
        private int sideValueCount;
        /// <summary>
        /// Both sides as solve built them; domain conditions are read from them, and solution
        /// evaluates them at each computed value to fill fxn_data.
        /// </summary>
        private MCExprNode startL, startR;

        public MCExpressionEquation(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl) : base(sl, ml, fl) { }

        /// <summary>
        /// NONE when at least one sub-equation came to an end (solutions, any solution or none),
        /// else the code of the first sub-equation (NO_CLOSED_FORM). A cancellation throws.
        /// </summary>
        public MCEquation.MCEquError solve(MCEquation e, int depth)
        {
            // Without an unknown nothing can be isolated, so solving stops here.
            if (e.xn == null) throw new Exception("Es wurde keine Variable angegeben!");
            equ = e;
            x = e.xn.name;
            this.depth = depth;
            MCExprSymbolicEngine engine = new MCExprSymbolicEngine(this);
            // Binding the unknown to its own symbol makes both sides come out of the walk with x
            // still a plain name.
            Dictionary<string, MCExprValue<MCExprNode>> bound = new Dictionary<string, MCExprValue<MCExprNode>> { [x] = new MCExprValue<MCExprNode>(new MCExprSym(x)) };
            startL = side(engine, e.fL.fctStr, bound);
            startR = side(engine, e.fR.fctStr, bound);

            // A fresh sub-equation carries the steps; its domain conditions are added before any
            // split, so every copy made by branch inherits them.
            MCEquation first = new MCEquation { xn = e.xn, fL = new MCEquLRInfo(e.fL.fctStr), fR = new MCEquLRInfo(e.fR.fctStr) };
            foreach (MCExprNode n in startL.allNodes().Concat(startR.allNodes())) domainCondition(first, n);
            e.mcEquationList.Add(first);

            // Cases that branch queues are handled after the current one, which itself goes on
            // within the same isolate call.
            Queue<(MCEquation, MCExprNode, MCExprNode)> open = new Queue<(MCEquation, MCExprNode, MCExprNode)>();
            open.Enqueue((first, startL, startR));
            while (open.Count > 0)
            {
                (MCEquation s, MCExprNode l, MCExprNode r) = open.Dequeue();
                isolate(s, l, r, open);
            }
            // One sub-equation ending with solutions, any solution or no solution makes the whole
            // result NONE; for cases [NO_CLOSED_FORM, NO_SOLUTION] that is NONE. Index 0 is always
            // the first sub-equation, since branch only inserts after its source.
            e.rc = e.mcEquationList.Any(s => s.rc != MCEquation.MCEquError.NO_CLOSED_FORM) ? MCEquation.MCEquError.NONE : e.mcEquationList[0].rc;
            return e.rc;
        }

        private MCExprNode side(MCExprSymbolicEngine engine, string text, Dictionary<string, MCExprValue<MCExprNode>> bound)
        {
            // A matrix on either side stops the solver with an exception.
            MCExprValue<MCExprNode> v = engine.walk(engine.parse(prepareForProcessing(text)), bound, depth);
            return v.isMatrix ? throw new Exception("Beide Seiten der Gleichung müssen Skalare sein!") : v.s;
        }

        private bool has(MCExprNode n) { return contains(n, x); }
        /// <summary>
        /// Only a symbol node with this exact name counts; an abstract function that depends on x
        /// does not.
        /// </summary>
        private static bool contains(MCExprNode n, string x) { return n.allNodes().Any(k => k is MCExprSym s && s.name == x); }
        /// <summary>
        /// True if n holds no name but the constants and elementary functions of the language.
        /// </summary>
        private static bool isNameFree(MCExprNode n)
        {
            // Numbers, negations and operators pass; a symbol must be a language constant and a
            // call an elementary function, so 2*pi passes but 2*a or f(2) fails. Callers use it to
            // decide whether a numeric value makes sense.
            return n.allNodes().All(k => k is MCExprSym s ? constantNames.Contains(s.name) : !(k is MCExprCall c) || scalarFunctionNames.Contains(c.name));
        }

        #region isolating
        /// <summary>
        /// Solves one sub-equation from L = R until it ends or splits; a split queues its other
        /// cases.
        /// </summary>
        private void isolate(MCEquation s, MCExprNode L, MCExprNode R, Queue<(MCEquation, MCExprNode, MCExprNode)> open)
        {
            // Each pass first brings the unknown to the left side only, then removes one layer of
            // L.
            while (true)
            {
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                // With x on both sides the equation becomes L - R = 0, e.g. 2*x = x + 3 turns into
                // 2*x - (x + 3) = 0.
                if (has(L) && has(R))
                {
                    step(s, "Umstellen", "- (" + R + ")", L = MCExprNode.sub(L, R), R = zero);
                }
                else if (has(R))
                {
                    (L, R) = (R, L);
                    step(s, "Seitentausch", string.Empty, L, R);
                }
                // After the steps above x is on no side at all, e.g. when simplifying cancelled it
                // out, so the equation either holds always or never.
                if (!has(L))
                {
                    noUnknown(s, L, R);
                    return;
                }
                // Since L contains x, a bare symbol here is x itself and R is the solution.
                if (L is MCExprSym) break;
                // When no operation can be inverted, for example with x in both operands of a sum,
                // the polynomial formulas are tried instead.
                if (!invert(s, ref L, ref R, open))
                {
                    polynomial(s, L, R);
                    return;
                }
            }
            finish(s, R);
        }

        /// <summary>
        /// Inverts the outermost operation of L if the unknown is in one operand only; a quotient
        /// with the unknown in both parts is multiplied by its denominator.
        /// </summary>
        private bool invert(MCEquation s, ref MCExprNode L, ref MCExprNode R, Queue<(MCEquation, MCExprNode, MCExprNode)> open)
        {
            // x/(x+1) = 2 becomes x = 2*(x+1), valid only for x+1 ≠ 0; the next pass finds x on
            // both sides and subtracts.
            if (L is MCExprBin q && q.op == '/' && has(q.left) && has(q.right))
            {
                condition(s, q.right, "≠", zero);
                step(s, "Multiplikation", "* (" + q.right + ")", L = q.left, R = MCExprNode.mul(R, q.right));
                return true;
            }
            if (L is MCExprNeg g)
            {
                step(s, "Vorzeichenwechsel", "* (-1)", L = g.operand, R = MCExprNode.neg(R));
                return true;
            }
            // The unknown is in exactly one operand, so the other operand o can move to R.
            if (L is MCExprBin b && has(b.left) != has(b.right))
            {
                bool inLeft = has(b.left);
                MCExprNode o = inLeft ? b.right : b.left;
                L = inLeft ? b.left : b.right;
                switch (b.op)
                {
                    case '+':
                        step(s, "Subtraktion", "- " + o, L, R = MCExprNode.sub(R, o));
                        break;
                    // L - o = R gives L = R + o; o - L = R gives L = o - R, e.g. 5 - x = 2 gives x
                    // = 3.
                    case '-':
                        if (inLeft) step(s, "Addition", "+ " + o, L, R = MCExprNode.add(R, o));
                        else step(s, "Subtraktion, Vorzeichenwechsel", "- " + o + ", * (-1)", L, R = MCExprNode.sub(o, R));
                        break;
                    // Dividing by o is only valid for o ≠ 0, which is recorded as a condition
                    // first.
                    case '*':
                        condition(s, o, "≠", zero);
                        step(s, "Division", "/ " + o, L, R = MCExprNode.div(R, o));
                        break;
                    // The remaining operator is handled as a quotient: L / o = R gives L = R*o; o
                    // / L = R gives L = o / R, so 6/x = 3 gives x = 6/3 with the condition 3 ≠ 0,
                    // which condition drops as always true.
                    default:
                        if (inLeft)
                        {
                            condition(s, o, "≠", zero);
                            step(s, "Multiplikation", "* " + o, L, R = MCExprNode.mul(R, o));
                        }
                        else
                        {
                            condition(s, R, "≠", zero);
                            step(s, "Kehrwert", "* " + L + " / (" + R + ")", L, R = MCExprNode.div(o, R));
                        }
                        break;
                }
                return true;
            }
            // Only a call with x in exactly one argument is inverted; x in several arguments is
            // left to polynomial.
            if (L is MCExprCall c && c.args.Count(has) == 1)
            {
                return inverseFunction(s, c, ref L, ref R, open);
            }
            return false;
        }

        /// <summary>
        /// The inverse of an elementary function, a root or a logarithm, with its conditions.
        /// </summary>
        private bool inverseFunction(MCEquation s, MCExprCall c, ref MCExprNode L, ref MCExprNode R, Queue<(MCEquation, MCExprNode, MCExprNode)> open)
        {
            // r keeps the right side as it was before this inversion, because R is reassigned
            // while steps are recorded.
            MCExprNode u = c.args[0], r = R, twoPi = MCExprNode.mul(new MCExprNum(2), pi);
            Func<string, MCExprNode, MCExprNode> f = (name, a) => MCExprNode.call(name, a);
            string inv = "Umkehrfunktion";
            switch (c.name)
            {
                // With x in the exponent, pow(u, e) = r gives e = ln(r)/ln(u), needing r > 0, u >
                // 0 and u ≠ 1; pow(2, x) = 8 gives x = ln(8)/ln(2).
                case "pow" when has(c.args[1]):
                    condition(s, r, ">", zero);
                    condition(s, u, ">", zero);
                    condition(s, u, "≠", one);
                    L = c.args[1];
                    step(s, "Logarithmieren", "ln(...) / ln(" + u + ")", L, R = MCExprNode.div(f("ln", r), f("ln", u)));
                    return true;
                case "pow":
                    return root(s, u, c.args[1], ref L, ref R, open);
                // Squaring is only reversible for a non-negative right side, hence r ≥ 0 before
                // sqrt(u) = r turns into u = sqr(r).
                case "sqrt":
                    condition(s, r, "≥", zero);
                    step(s, "Quadrieren", "sqr(...)", L = u, R = f("sqr", r));
                    return true;
                case "sqr":
                    return root(s, u, new MCExprNum(2), ref L, ref R, open);
                // The condition r ≥ 0 is added before branch, so both cases u = r and u = -r carry
                // it.
                case "abs":
                    condition(s, r, "≥", zero);
                    branch(s, u, "Betrag auflösen", "±", ref L, ref R, open, (r, null, null), (MCExprNode.neg(r), null, null));
                    return true;
                case "exp":
                    condition(s, r, ">", zero);
                    step(s, inv, "ln", L = u, R = f("ln", r));
                    return true;
                // The positivity of u comes from the domain conditions of the start equation, so
                // no condition is added here.
                case "ln":
                    step(s, inv, "exp", L = u, R = f("exp", r));
                    return true;
                // sin(u) = r has the families arcsin(r) and pi - arcsin(r), cos(u) = r has
                // arccos(r) and -arccos(r); periodic adds 2*pi*k to each when side values are
                // wanted. sin(u) = 1/2 thus gives two cases.
                case "sin":
                case "cos":
                    condition(s, r, "≥", new MCExprNum(-1));
                    condition(s, r, "≤", one);
                    periodicComment(s, twoPi);
                    MCExprNode a = f(c.name == "sin" ? "arcsin" : "arccos", r);
                    branch(s, u, inv, "arc" + c.name, ref L, ref R, open, periodic(a, twoPi),
                        periodic(c.name == "sin" ? MCExprNode.sub(pi, a) : MCExprNode.neg(a), twoPi));
                    return true;
                // tan has period pi and one principal family, so only one case is passed and no
                // copy is made.
                case "tan":
                    periodicComment(s, pi);
                    branch(s, u, inv, "arctan", ref L, ref R, open, periodic(f("arctan", r), pi));
                    return true;
                // The right side must lie in the range of arcsin, [-pi/2, pi/2], or of arctan, the
                // open interval; Substring(3) strips "arc" to get sin or tan.
                case "arcsin":
                case "arctan":
                    MCExprNode halfPi = MCExprNode.div(pi, new MCExprNum(2));
                    condition(s, r, c.name == "arcsin" ? "≥" : ">", MCExprNode.neg(halfPi));
                    condition(s, r, c.name == "arcsin" ? "≤" : "<", halfPi);
                    step(s, inv, c.name.Substring(3), L = u, R = f(c.name.Substring(3), r));
                    return true;
                case "arccos":
                    condition(s, r, "≥", zero);
                    condition(s, r, "≤", pi);
                    step(s, inv, "cos", L = u, R = f("cos", r));
                    return true;
                // arsinh written as ln(r + sqrt(sqr(r) + 1)), defined for every real r, so no
                // condition.
                case "sinh":
                    step(s, inv, "arsinh", L = u, R = f("ln", MCExprNode.add(r, f("sqrt", MCExprNode.add(f("sqr", r), one)))));
                    return true;
                // arcosh as ln(r + sqrt(sqr(r) - 1)) needs r ≥ 1; cosh is even, so both signs
                // become cases.
                case "cosh":
                    condition(s, r, "≥", one);
                    MCExprNode ac = f("ln", MCExprNode.add(r, f("sqrt", MCExprNode.sub(f("sqr", r), one))));
                    branch(s, u, inv, "±arcosh", ref L, ref R, open, (ac, null, null), (MCExprNode.neg(ac), null, null));
                    return true;
                // artanh as ln((1+r)/(1-r))/2 needs -1 < r < 1.
                case "tanh":
                    condition(s, r, ">", new MCExprNum(-1));
                    condition(s, r, "<", one);
                    step(s, inv, "artanh", L = u, R = MCExprNode.div(f("ln", MCExprNode.div(MCExprNode.add(one, r), MCExprNode.sub(one, r))), new MCExprNum(2)));
                    return true;
            }
            // Any other function, such as a user function, has no known inverse; the caller then
            // tries polynomial.
            return false;
        }

        /// <summary>
        /// pow(u, p) = R: an even integer p gives ±, an odd one the real root of either sign, any
        /// other exponent the root for R ≥ 0.
        /// </summary>
        private bool root(MCEquation s, MCExprNode u, MCExprNode p, ref MCExprNode L, ref MCExprNode R, Queue<(MCEquation, MCExprNode, MCExprNode)> open)
        {
            // Square roots are written as sqrt, any other root as pow(a, 1/p).
            Func<MCExprNode, MCExprNode> rt = a => isNum(p, 2) ? MCExprNode.call("sqrt", a) : MCExprNode.call("pow", a, MCExprNode.div(one, p));
            string data = isNum(p, 2) ? "sqrt" : "pow(..., 1/" + p + ")";
            // Math.Abs covers negative odd exponents, since -3 % 2 is -1. An even integer gives
            // ±pow(R, 1/p), pow(x,4) = 16 giving x = ±pow(16, 1/4); a non-integer exponent gives
            // only the principal root.
            if (!(p is MCExprNum e && isInteger(e.value) && Math.Abs(e.value.Real % 2) == 1))
            {
                condition(s, R, "≥", zero);
                if (p is MCExprNum ev && isInteger(ev.value)) branch(s, u, "Wurzelziehen", "±" + data, ref L, ref R, open, (rt(R), null, null), (MCExprNode.neg(rt(R)), null, null));
                else step(s, "Wurzelziehen", data, L = u, R = rt(R));
                return true;
            }
            (MCExprNode, MCInEquality, MCScalar) positive = (rt(R), new MCInEquality(R, "≥", zero), null);
            (MCExprNode, MCInEquality, MCScalar) negative = (MCExprNode.neg(rt(MCExprNode.neg(R))), new MCInEquality(R, "<", zero), null);
            // A computable R picks the one fitting case, pow(x,3) = -8 giving x = -pow(8, 1/3)
            // without a split; a symbolic R keeps both cases, each with its sign condition.
            Complex? z = isNameFree(R) ? value(R, null) : null;
            if (z == null) branch(s, u, "Wurzelziehen", data, ref L, ref R, open, positive, negative);
            else branch(s, u, "Wurzelziehen", data, ref L, ref R, open, z.Value.Real >= 0 ? positive : negative);
            return true;
        }

        /// <summary>
        /// Continues with u = the first result in s and queues each other result as a copy of s;
        /// each case may bring its own condition and side value.
        /// </summary>
        private void branch(MCEquation s, MCExprNode u, string name, string data, ref MCExprNode L, ref MCExprNode R,
            Queue<(MCEquation, MCExprNode, MCExprNode)> open, params (MCExprNode r, MCInEquality cond, MCScalar sideValue)[] cases)
        {
            // Going backwards, each insert right after s puts the copies in order s, case 2, case
            // 3; each copy is made from s before case 1's condition and step are added to s.
            for (int i = cases.Length - 1; i >= 0; i--)
            {
                MCEquation c = i == 0 ? s : copy(s);
                if (i > 0) equ.mcEquationList.Insert(equ.mcEquationList.IndexOf(s) + 1, c);
                if (cases[i].cond != null) condition(c, cases[i].cond.lhs, cases[i].cond.op, cases[i].cond.rhs);
                if (cases[i].sideValue != null) c.createdSideValueScalarList.Add(cases[i].sideValue);
                // With more than one case the step names its case, such as (Fall 2 von 3).
                step(c, name, data + (cases.Length > 1 ? " (Fall " + (i + 1) + " von " + cases.Length + ")" : string.Empty), u, cases[i].r);
                if (i > 0) open.Enqueue((c, u, cases[i].r));
            }
            L = u;
            R = cases[0].r;
        }

        /// <summary>
        /// With side values r + period * k, k a new whole-number side value (sideValueVarName and a
        /// number), else r itself.
        /// </summary>
        private (MCExprNode, MCInEquality, MCScalar) periodic(MCExprNode r, MCExprNode period)
        {
            // Without side values only the principal value is kept.
            if (!equ.solveWithSideValues) return (r, null, null);
            // The new side value starts at 0 and becomes a VARIABLE scalar named by the prefix and
            // the counter.
            MCScalar k = new MCScalar(equ.sideValueVarName + (++sideValueCount), 0.0, MCScalar.MCScalarType.VARIABLE);
            // The result is r + period * k with k the new side value.
            return (MCExprNode.add(r, MCExprNode.mul(period, new MCExprSym(k.name))), null, k);
        }
        private void periodicComment(MCEquation s, MCExprNode period)
        {
            // The note states either that side values are checked with 0 or that further solutions
            // differ by whole multiples of the period.
            s.commentsList.Add(new MCEquation.MCEquComment(equ.solveWithSideValues ?
                "Die Nebenwerte sind beliebige ganze Zahlen; die Kontrolle rechnet mit dem Wert 0." :
                "Es werden nur die Hauptwerte berechnet; weitere Lösungen unterscheiden sich um ganzzahlige Vielfache von " + period + ".",
                MCEquation.MCEquComment.MCConsequence.NONE));
        }
        #endregion isolating

        #region closed forms
        /// <summary>
        /// L - R as polynomial in the unknown: degree 1 and 2 by their formulas, degree 0 has no
        /// unknown left, anything else has no closed form here.
        /// </summary>
        private void polynomial(MCEquation s, MCExprNode L, MCExprNode R)
        {
            List<MCExprNode> c;
            try
            {
                // Coefficients come keyed by degree; the list puts each at its degree and fills
                // gaps with zero, so x² - 4 gives [-4, 0, 1].
                Dictionary<int, MCExprNode> k = MCPolynom.getCoefficients(this, MCExprNode.sub(L, R), x);
                c = Enumerable.Range(0, k.Keys.Max() + 1).Select(i => k.TryGetValue(i, out MCExprNode v) ? v : zero).ToList();
            }
            catch (MCPolynom.MCPolynomException)
            {
                c = null;
            }
            while (c?.Count > 0 && isNum(c[c.Count - 1], 0)) c.RemoveAt(c.Count - 1);
            // Degree 3 and higher, or no polynomial at all, end this sub-equation with
            // NO_CLOSED_FORM.
            if (c == null || c.Count > 3)
            {
                s.rc = MCEquation.MCEquError.NO_CLOSED_FORM;
                s.additionalRcString = c == null ? "Keine Umkehrung für [" + L + "] bekannt" : "Polynom vom Grad " + (c.Count - 1);
                info(s, MCEquStep_ForInformation.MCInfoCode.INTERMEDIATE_INFO, "Keine geschlossene Lösung", s.additionalRcString, L, R);
                return;
            }
            // An empty list stands for 0 = 0, a single coefficient c0 for c0 = 0; noUnknown
            // decides which.
            if (c.Count < 2)
            {
                noUnknown(s, c.Count == 0 ? zero : c[0], zero);
                return;
            }
            MCExprNode xs = new MCExprSym(x);
            // c1*x + c0 = 0 gives x = -c0/c1, e.g. 2*x + 6 = 0 gives x = -3, valid for c1 ≠ 0.
            if (c.Count == 2)
            {
                condition(s, c[1], "≠", zero);
                MCExprNode r = MCExprNode.neg(MCExprNode.div(c[0], c[1]));
                step(s, "Lösungsformel (linear)", "a = " + c[1] + ", b = " + c[0], xs, r);
                finish(s, r);
                return;
            }
            // a2 = 2a, mb = -b and d = b² - 4ac with a = c[2], b = c[1], c = c[0].
            MCExprNode a2 = MCExprNode.mul(new MCExprNum(2), c[2]), mb = MCExprNode.neg(c[1]);
            MCExprNode d = MCExprNode.sub(MCExprNode.mul(c[1], c[1]), MCExprNode.mul(new MCExprNum(4), MCExprNode.mul(c[2], c[0])));
            string data = "a = " + c[2] + ", b = " + c[1] + ", c = " + c[0] + ", D = " + d;
            Complex? z = isNameFree(d) ? value(d, null) : null;
            double tol = MCOptions.getMainOptionElement().toleranceForSymbolic;
            // A numeric discriminant clearly below zero ends the sub-equation with NO_SOLUTION
            // before any further condition is added.
            if (z != null && z.Value.Real < -tol)
            {
                s.rc = MCEquation.MCEquError.NO_SOLUTION;
                info(s, MCEquStep_ForInformation.MCInfoCode.END_WITH_NO_SOLUTION, "Lösungsformel (quadratisch)", data + " < 0: keine reelle Lösung", L, R);
                return;
            }
            condition(s, c[2], "≠", zero);
            // A discriminant within the tolerance of zero gives one double root: x² - 2x + 1 has d
            // = 0 and x = 2/2 = 1.
            if (z != null && Math.Abs(z.Value.Real) <= tol)
            {
                MCExprNode r = MCExprNode.div(mb, a2);
                step(s, "Lösungsformel (quadratisch)", data, xs, r);
                finish(s, r);
                return;
            }
            // For a symbolic d the condition d ≥ 0 stays open; a positive number is dropped by
            // condition. x² - 5x + 6 has d = 1 and the roots (5-1)/2 = 2 and (5+1)/2 = 3.
            condition(s, d, "≥", zero);
            MCExprNode r1 = MCExprNode.div(MCExprNode.sub(mb, MCExprNode.call("sqrt", d)), a2), r2 = MCExprNode.div(MCExprNode.add(mb, MCExprNode.call("sqrt", d)), a2);
            step(s, "Lösungsformel (quadratisch)", data + ", 1. Lösung", xs, r1);
            step(s, "Lösungsformel (quadratisch)", data + ", 2. Lösung", xs, r2);
            finish(s, r1, r2);
        }

        #endregion closed forms

        #region ends, conditions and checks
        /// <summary>
        /// L = R without the unknown: a number other than 0 is a contradiction, anything else
        /// holds for any xn (under the condition L = R if it has names).
        /// </summary>
        private void noUnknown(MCEquation s, MCExprNode L, MCExprNode R)
        {
            // The equation is reduced to d = 0 so that a single value decides.
            MCExprNode d = MCExprNode.sub(L, R);
            // A nameless d that is not computable or not zero within the tolerance, as in 0 = 3,
            // is a contradiction.
            if (isNameFree(d))
            {
                Complex? z = value(d, null);
                if (z == null || Complex.Abs(z.Value) > MCOptions.getMainOptionElement().toleranceForSymbolic)
                {
                    s.rc = MCEquation.MCEquError.NO_SOLUTION;
                    info(s, MCEquStep_ForInformation.MCInfoCode.END_WITH_NO_SOLUTION, "Widerspruch", "Die Gleichung enthält [" + x + "] nicht mehr und ist falsch", L, R);
                    return;
                }
            }
            else condition(s, L, "=", R);
            s.rc = MCEquation.MCEquError.ANY_SOLUTION;
            info(s, MCEquStep_ForInformation.MCInfoCode.INTERMEDIATE_INFO, "Beliebige Lösung", "Die Gleichung enthält [" + x + "] nicht mehr", L, R);
            s.mcSolutions.Add(solution(s, new MCExprSym(x)));
        }

        private void finish(MCEquation s, params MCExprNode[] results)
        {
            // Nameless results are replaced by their computed value, so ln(8)/ln(2) is stored as
            // the number 3 up to rounding.
            s.rc = MCEquation.MCEquError.ALL_DATA_CALCULATED;
            foreach (MCExprNode r in results) s.mcSolutions.Add(solution(s, isNameFree(r) && value(r, null) is Complex z ? new MCExprNum(z) : r));
            // Any condition that could not be computed for a solution marks the result as only
            // partly checked.
            if (s.mcSolutions.Any(q => q.mcEquConditions.Any(c => c.ok == null)))
            {
                s.commentsList.Add(new MCEquation.MCEquComment("Nicht alle Bedingungen konnten mit Zahlenwerten geprüft werden.", MCEquation.MCEquComment.MCConsequence.PARTIALLY_CORRECT));
            }
        }

        /// <summary>
        /// The solution r with its value where computable (side values 0), its conditions and
        /// fL, fR at that value; without a value all of these stay open.
        /// </summary>
        private MCEquSolution solution(MCEquation s, MCExprNode r)
        {
            // Every side value is set to 0, so the check uses the principal value.
            Dictionary<string, MCExprValue<Complex>> bound = s.createdSideValueScalarList.ToDictionary(k => k.name, k => new MCExprValue<Complex>(Complex.Zero));
            // xn keeps the symbolic result, named after the unknown.
            MCEquSolution sol = new MCEquSolution { xn = toScalar(r) };
            sol.xn.name = x;
            Complex? z = value(r, bound);
            // With a value, x is bound to it and the start sides are evaluated there; a side that
            // cannot be computed stays null in fxn_data.
            if (z != null)
            {
                sol.xn.getNumericValueFrom(toScalar(z.Value));
                sol.xn.scalarType = MCScalar.MCScalarType.INTERMEDIATE;
                bound[x] = new MCExprValue<Complex>(z.Value);
                sol.fxn_data = new[] { startL, startR }.Select(n => value(n, bound) is Complex v ? toScalar(v) : null).ToArray();
            }
            // Each main condition is copied with its check; without a value every check stays
            // null.
            sol.mcEquConditions = s.mcEquMainConditions.ConvertAll(c => new MCEquCondition(c.mcInEquality, z == null ? null : holds(c.mcInEquality, bound)));
            return sol;
        }

        /// <summary>
        /// The domains of the start equation: denominators, sqrt, ln, arcsin, arccos and powers
        /// with the unknown.
        /// </summary>
        private void domainCondition(MCEquation s, MCExprNode n)
        {
            // A denominator that holds x must not be zero.
            if (n is MCExprBin b && b.op == '/' && has(b.right)) condition(s, b.right, "≠", zero);
            // Only calls whose first argument holds x add a domain condition.
            if (!(n is MCExprCall c) || c.args.Length == 0 || !has(c.args[0])) return;
            MCExprNode u = c.args[0];
            switch (c.name)
            {
                case "sqrt":
                    condition(s, u, "≥", zero);
                    break;
                case "ln":
                    condition(s, u, ">", zero);
                    break;
                case "arcsin":
                case "arccos":
                    condition(s, u, "≥", new MCExprNum(-1));
                    condition(s, u, "≤", one);
                    break;
                // A symbolic or non-integer exponent needs a base ≥ 0, as in pow(x, 0.5); a
                // negative integer one a base ≠ 0, as in pow(x, -2); a non-negative integer
                // exponent needs nothing.
                case "pow" when c.args.Length == 2:
                    if (!(c.args[1] is MCExprNum e && isInteger(e.value))) condition(s, u, "≥", zero);
                    else if (e.value.Real < 0) condition(s, u, "≠", zero);
                    break;
            }
        }

        /// <summary>
        /// Adds lhs op rhs to the conditions of s unless it is there or holds for plain numbers.
        /// </summary>
        private void condition(MCEquation s, MCExprNode lhs, string op, MCExprNode rhs)
        {
            MCInEquality q = new MCInEquality(lhs, op, rhs);
            string t = q.getInEqualityString(int.MaxValue);
            // Duplicates are found by their full-precision text; a relation between numbers that
            // holds, such as 2*pi > 0, is not stored.
            if ((isNameFree(lhs) && isNameFree(rhs) && holds(q, null) == true) || s.mcEquMainConditions.Any(c => c.mcInEquality.getInEqualityString(int.MaxValue) == t)) return;
            s.mcEquMainConditions.Add(new MCEquCondition(q));
        }

        /// <summary>
        /// The relation computed with the values in bound and the lists, null if not computable;
        /// the symbolic tolerance relative to the sides decides.
        /// </summary>
        private bool? holds(MCInEquality q, Dictionary<string, MCExprValue<Complex>> bound)
        {
            // Either side not computable leaves the relation open as null.
            if (!(value(q.lhs, bound) is Complex l) || !(value(q.rhs, bound) is Complex r)) return null;
            Complex d = l - r;
            // The tolerance grows with the larger side but never falls below the option: with an
            // option of 1e-10, sides 5000 and 5000.0000001 give a tolerance of about 5e-7, so =
            // holds.
            double tol = MCOptions.getMainOptionElement().toleranceForSymbolic * Math.Max(1.0, Math.Max(Complex.Abs(l), Complex.Abs(r)));
            switch (q.op)
            {
                case "≠": return Complex.Abs(d) > tol;
                case "=": return Complex.Abs(d) <= tol;
            }
            // Order relations need real values; an imaginary part beyond the tolerance makes them
            // false.
            if (Math.Abs(d.Imaginary) > tol) return false;
            switch (q.op)
            {
                case "≥": return d.Real >= -tol;
                case "≤": return d.Real <= tol;
                case ">": return d.Real > tol;
                // The remaining operator is <.
                default: return d.Real < -tol;
            }
        }

        /// <summary>
        /// The numeric value of n with the names in bound set, null if it can't be computed.
        /// </summary>
        private Complex? value(MCExprNode n, Dictionary<string, MCExprValue<Complex>> bound)
        {
            try
            {
                // A matrix or a NaN part counts as not computable; any exception except a
                // cancellation gives null, while a cancellation passes through.
                MCExprValue<Complex> v = new MCExprNumericEngine(this).walk(n, bound, depth);
                return v.isMatrix || double.IsNaN(v.s.Real) || double.IsNaN(v.s.Imaginary) ? null : v.s;
            }
            catch (Exception e) when (!MCTask.isOperationCanceledException(e))
            {
                return null;
            }
        }
        #endregion ends, conditions and checks

        private static bool isNum(MCExprNode n, Complex z) { return MCExprNode.isNum(n, z); }
        private static bool isInteger(Complex z) { return MCExprNode.isInteger(z); }

        private static void step(MCEquation s, string name, string data, MCExprNode L, MCExprNode R)
        {
            step(s, new MCEquStep(MCEquStepType.OPERATION_STEP, name, data), L, R);
        }
        private static void info(MCEquation s, MCEquStep_ForInformation.MCInfoCode code, string name, string data, MCExprNode L, MCExprNode R)
        {
            step(s, new MCEquStep_ForInformation(code, name, data), L, R);
        }
        private static void step(MCEquation s, MCEquStep st, MCExprNode L, MCExprNode R)
        {
            // Each step stores the text of both sides at that point.
            s.mcEquStepDescrList.Add(new MCEquStepDescription { mcEquStep = st, fL = new MCEquLRInfo(L.ToString()), fR = new MCEquLRInfo(R.ToString()) });
        }

        private static MCEquation copy(MCEquation s)
        {
            // The step, condition, comment and side value lists are new so that cases diverge; xn,
            // fL and fR are shared, and other fields keep the values a new MCEquation starts with.
            return new MCEquation
            {
                xn = s.xn, fL = s.fL, fR = s.fR,
                mcEquStepDescrList = new List<MCEquStepDescription>(s.mcEquStepDescrList),
                mcEquMainConditions = new List<MCEquCondition>(s.mcEquMainConditions),
                commentsList = new List<MCEquation.MCEquComment>(s.commentsList),
                createdSideValueScalarList = new List<MCScalar>(s.createdSideValueScalarList)
            };
        }
    }
}
