using System;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// Symbolic differentiation on the expression tree: sums, products, quotients, powers and the
    /// elementary functions by the chain rule, the result built with the simplifying constructors
    /// of MCExprNode. The variable may be a scalar or an abstract function. An abstract function f
    /// that depends on the variable x has the derivative Diff(f,x) (then Diff(f,x,y) and so on),
    /// or the value of its active value guideline of that grade and those variables.
    /// Other core classes derive a tree the symbolic engine gave with derive(MCExprNode, string).
    /// </summary>
    public partial class MCExpressionDerivative : MCExpressionSimplify
    {
        /// <summary>
        /// The derivative as expression text (str) or, for a matrix, element by element (mcMat).
        /// </summary>
        public class MCDerResult
        {
            public string str;
            public MCMat mcMat;

            public bool isString() { return mcMat == null && str != null; }
            public bool isMatrix() { return mcMat != null; }
        }

        private static readonly MCExprNode zero = new MCExprNum(0), one = new MCExprNum(1), two = new MCExprNum(2);

        public MCExpressionDerivative(MCExpressionSimplify s) : base(s) { }

        /// <summary>
        /// d expr / d varName. substitute: functions and fixed scalars are replaced by their
        /// definitions first (else the text is differentiated as written); simplify: the result is
        /// simplified once more as a whole.
        /// </summary>
        public MCDerResult derive(string expr, string varName, bool substitute, bool simplify)
        {
            return derive(expr, new[] { varName }, substitute, simplify);
        }
        public MCDerResult derive(MCMat mat, string varName, bool substitute, bool simplify)
        {
            return derive(mat, new[] { varName }, substitute, simplify);
        }
        /// <summary>
        /// d/d var2 (d expr / d var1); with the same name twice the second derivative.
        /// </summary>
        public MCDerResult deriveTwice(string expr, string var1, string var2, bool substitute, bool simplify)
        {
            return derive(expr, new[] { var1, var2 }, substitute, simplify);
        }
        public MCDerResult deriveTwice(MCMat mat, string var1, string var2, bool substitute, bool simplify)
        {
            return derive(mat, new[] { var1, var2 }, substitute, simplify);
        }

        private MCDerResult derive(string expr, string[] vars, bool substitute, bool simplify)
        {
            MCExprValue<MCExprNode> v = tree(expr, substitute);
            if (!v.isMatrix) return new MCDerResult { str = derive(v.s, vars, simplify).ToString() };
            MCMat r = new MCMat(string.Empty, v.m.GetLength(0), v.m.GetLength(1));
            for (int i = 0; i < r.rows; i++) for (int k = 0; k < r.columns; k++) r.m[i, k] = toScalar(derive(v.m[i, k], vars, simplify));
            return new MCDerResult { mcMat = r };
        }
        private MCDerResult derive(MCMat mat, string[] vars, bool substitute, bool simplify)
        {
            MCMat r = new MCMat(string.Empty, mat.rows, mat.columns, mat.is3dVector);
            for (int i = 0; i < r.rows; i++)
            {
                for (int k = 0; k < r.columns; k++)
                {
                    MCExprValue<MCExprNode> e = tree(mat.m[i, k].getStringValue(MCOptions.MCPrecision.HIGH), substitute);
                    if (e.isMatrix) throw new Exception("Das Element [" + (i + 1) + "," + (k + 1) + "] ist kein Skalar!");
                    r.m[i, k] = toScalar(derive(e.s, vars, simplify));
                }
            }
            return new MCDerResult { mcMat = r };
        }
        /// <summary>
        /// The tree of expr, with substitute through the symbolic engine.
        /// </summary>
        private MCExprValue<MCExprNode> tree(string expr, bool substitute)
        {
            return substitute ? new MCExprSymbolicEngine(this).walk(prepareForProcessing(expr), 0) : new MCExprValue<MCExprNode>(MCExprNode.parse(prepareForProcessing(expr)));
        }
        private MCExprNode derive(MCExprNode n, string[] vars, bool simplify)
        {
            foreach (string x in vars) n = derive(n, x);
            return simplify ? MCExprNode.simplify(n) : n;
        }

        /// <summary>
        /// d n / d x of a tree without user functions (as the symbolic engine gives it).
        /// </summary>
        internal MCExprNode derive(MCExprNode n, string x)
        {
            MCTask.cancellationToken.ThrowIfCancellationRequested();
            switch (n)
            {
                case MCExprNum _:
                    return zero;
                case MCExprSym s:
                    return s.name == x ? one : abstractDerivative(s, new string[0], x);
                case MCExprNeg g:
                    return MCExprNode.neg(derive(g.operand, x));
                case MCExprBin b:
                    MCExprNode u = b.left, v = b.right, du = derive(u, x), dv = derive(v, x);
                    if (b.op == '+') return MCExprNode.add(du, dv);
                    if (b.op == '-') return MCExprNode.sub(du, dv);
                    if (b.op == '*') return MCExprNode.add(MCExprNode.mul(du, v), MCExprNode.mul(u, dv));
                    if (MCExprNode.isNum(dv, 0)) return MCExprNode.div(du, v);
                    return MCExprNode.div(MCExprNode.sub(MCExprNode.mul(du, v), MCExprNode.mul(u, dv)), MCExprNode.call("pow", v, two));
                default:
                    return deriveCall((MCExprCall)n, x);
            }
        }

        private MCExprNode deriveCall(MCExprCall c, string x)
        {
            if (c.name == "Diff" && c.args.All(a => a is MCExprSym))
            {
                return abstractDerivative((MCExprSym)c.args[0], c.args.Skip(1).Select(a => ((MCExprSym)a).name).ToArray(), x);
            }
            // an abstract function called with its own variables, f(x,y), is f
            string[] vars = dependencies(this, c.name);
            if (vars.Length > 0 && c.args.Select(a => (a as MCExprSym)?.name).SequenceEqual(vars)) return abstractDerivative(new MCExprSym(c.name), new string[0], x);
            if (!scalarFunctionNames.Contains(c.name)) throw new Exception("Die Funktion [" + c.name + "] kann nicht symbolisch differenziert werden!");

            MCExprNode g = c.args[0], dg = derive(g, x);
            if (c.name == "pow")
            {
                // d pow(g,e) = e*pow(g,e-1)*g' + pow(g,e)*ln(g)*e'
                MCExprNode e = c.args[1], de = derive(e, x);
                MCExprNode r = MCExprNode.mul(MCExprNode.mul(e, MCExprNode.call("pow", g, MCExprNode.sub(e, one))), dg);
                return MCExprNode.isNum(de, 0) ? r : MCExprNode.add(r, MCExprNode.mul(MCExprNode.mul(c, MCExprNode.call("ln", g)), de));
            }
            return MCExprNode.isNum(dg, 0) ? zero : MCExprNode.mul(outerDerivative(c.name, g), dg);
        }

        /// <summary>
        /// f'(g) of the elementary function f.
        /// </summary>
        private static MCExprNode outerDerivative(string f, MCExprNode g)
        {
            switch (f)
            {
                case "sin": return MCExprNode.call("cos", g);
                case "cos": return MCExprNode.neg(MCExprNode.call("sin", g));
                case "tan": return MCExprNode.div(one, MCExprNode.call("sqr", MCExprNode.call("cos", g)));
                case "arcsin": return MCExprNode.div(one, MCExprNode.call("sqrt", MCExprNode.sub(one, MCExprNode.call("sqr", g))));
                case "arccos": return MCExprNode.neg(MCExprNode.div(one, MCExprNode.call("sqrt", MCExprNode.sub(one, MCExprNode.call("sqr", g)))));
                case "arctan": return MCExprNode.div(one, MCExprNode.add(one, MCExprNode.call("sqr", g)));
                case "sinh": return MCExprNode.call("cosh", g);
                case "cosh": return MCExprNode.call("sinh", g);
                case "tanh": return MCExprNode.div(one, MCExprNode.call("sqr", MCExprNode.call("cosh", g)));
                case "exp": return MCExprNode.call("exp", g);
                case "ln": return MCExprNode.div(one, g);
                case "abs": return MCExprNode.div(g, MCExprNode.call("abs", g));
                case "sqrt": return MCExprNode.div(one, MCExprNode.mul(two, MCExprNode.call("sqrt", g)));
                default: return MCExprNode.mul(two, g); // sqr
            }
        }

        /// <summary>
        /// d/dx of f, already derived by the variables done: 0 if f does not depend on x, else the
        /// active value guideline of f for these variables (in any order) or Diff(f,done...,x).
        /// </summary>
        private MCExprNode abstractDerivative(MCExprSym f, string[] done, string x)
        {
            if (!dependencies(this, f.name).Contains(x)) return zero;
            string[] by = done.Concat(new[] { x }).ToArray();
            MCFctDerGuide guide = findFct(f.name).mcFctDerGuideList?.Find(d => d.active && d.gradeOfDerivative == by.Length &&
                rxUserSymbol.Matches(d.dependencyStr ?? string.Empty).Select(m => m.Value).OrderBy(v => v, StringComparer.Ordinal).SequenceEqual(by.OrderBy(v => v, StringComparer.Ordinal)));
            if (guide != null) return new MCExprSymbolicEngine(this).walk(prepareForProcessing(guide.guideStr), 0).s;
            return MCExprNode.call("Diff", new MCExprNode[] { f }.Concat(by.Select(v => new MCExprSym(v))).ToArray());
        }

        /// <summary>
        /// The variables of an abstract function name, none for any other name.
        /// </summary>
        private static string[] dependencies(MCExpression e, string name)
        {
            MCFct f = e.findFct(name);
            return f?.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT ? rxUserSymbol.Matches(f.dependencyStr ?? string.Empty).Select(m => m.Value).ToArray() : new string[0];
        }
        /// <summary>
        /// True if n contains x or an abstract function of x.
        /// </summary>
        internal static bool dependsOn(MCExpression e, MCExprNode n, string x)
        {
            return n.allNodes().Any(k => k is MCExprSym s && (s.name == x || dependencies(e, s.name).Contains(x)));
        }
    }
}
