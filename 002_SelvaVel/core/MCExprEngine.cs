/*
 * Evaluates a parsed expression tree, either to numbers or to a simplified tree, by one walk that
 * both engines share. walk dispatches on the node kind; names go through name, which looks first
 * in the bound arguments, then in the expression's scalar, matrix and function lists, and last in
 * the constants. User functions are expanded by walking their definition with their variables
 * bound to the argument values. Sum and Product bind their running variable to each index in turn.
 * The engine's abstract members supply the arithmetic and the lookups, so the same walk yields a
 * Complex in MCExprNumericEngine and an MCExprNode in MCExprSymbolicEngine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// A value while a tree is walked: a scalar s, or a matrix m (m[row, column]).
    /// </summary>
    internal sealed class MCExprValue<T>
    {
        /// <summary>
        /// Set only when the value is a scalar; a matrix value leaves it at the default of T.
        /// </summary>
        public readonly T s;
        public readonly T[,] m;
        public MCExprValue(T s) { this.s = s; }
        public MCExprValue(T[,] m) { this.m = m; }
        public bool isMatrix => m != null;
    }

    /// <summary>
    /// Walks an expression tree to a value of T, resolving names against the lists of an
    /// MCExpression: numerically (T = Complex, MCExprNumericEngine) or symbolically
    /// (T = MCExprNode, MCExprSymbolicEngine). The language, the matrix arithmetic, E(n), Tp, Len,
    /// Sum and Product are written once here; numbers, names, elementary functions, det and Inv
    /// are the engine's own.
    /// </summary>
    internal abstract class MCExprEngine<T>
    {
        /// <summary>
        /// Nesting limit for user-function calls; callUser compares the running depth against it.
        /// </summary>
        private const int Const_maxDepth = 64;

        protected readonly MCExpression expr;
        /// <summary>
        /// Cache from source text to tree, so a definition or draft used many times is parsed once
        /// for the engine's lifetime and all callers share the same tree object.
        /// </summary>
        private readonly Dictionary<string, MCExprNode> parsed = new Dictionary<string, MCExprNode>();

        protected MCExprEngine(MCExpression expr) { this.expr = expr; }

        protected abstract bool isNumeric { get; }
        protected abstract T num(Complex z);
        protected abstract T add(T a, T b);
        protected abstract T sub(T a, T b);
        protected abstract T mul(T a, T b);
        protected abstract T div(T a, T b);
        protected abstract T function(string name, T[] args);
        protected abstract T absSquare(T a);
        protected abstract bool tryGetReal(T a, out double d);
        protected abstract T det(T[,] a);
        protected abstract T[,] inverse(T[,] a);
        protected abstract MCExprValue<T> scalar(MCScalar s, int depth);
        protected abstract MCExprValue<T> matrix(MCMat m, int depth);
        /// <summary>
        /// A constant of the language, null if name is none.
        /// </summary>
        protected abstract MCExprValue<T> constant(string name);
        /// <summary>
        /// A name in no list, or an abstract function; args null for a name without parentheses.
        /// </summary>
        protected abstract MCExprValue<T> unknown(string name, MCExprValue<T>[] args);
        /// <summary>
        /// Sum or Product left as it is, the running variable k bound to itself.
        /// </summary>
        protected abstract MCExprValue<T> keepSeries(MCExprCall c, Dictionary<string, MCExprValue<T>> bound, int depth);

        internal MCExprNode parse(string text)
        {
            if (!parsed.TryGetValue(text, out MCExprNode n)) parsed[text] = n = MCExprNode.parse(text);
            return n;
        }
        internal MCExprValue<T> walk(string text, int depth) { return walk(parse(text), null, depth); }

        internal MCExprValue<T> walk(MCExprNode n, Dictionary<string, MCExprValue<T>> bound, int depth)
        {
            // Checked at every node, so a long Sum, a large Laplace expansion or deep recursion
            // can be stopped through the task's token.
            MCTask.cancellationToken.ThrowIfCancellationRequested();
            switch (n)
            {
                case MCExprNum x:
                    return new MCExprValue<T>(num(x.value));
                case MCExprNeg g:
                    // Negation is computed as 0 minus the operand, element by element for a
                    // matrix.
                    return map(walk(g.operand, bound, depth), x => sub(num(0), x));
                case MCExprBin b:
                    return binary(b.op, walk(b.left, bound, depth), walk(b.right, bound, depth));
                case MCExprSym s:
                    return name(s.name, null, bound, depth);
                default:
                    return call((MCExprCall)n, bound, depth);
            }
        }

        private MCExprValue<T> name(string nm, MCExprValue<T>[] args, Dictionary<string, MCExprValue<T>> bound, int depth)
        {
            // Scalars, matrices and bound arguments are only looked up for a bare name; a name
            // followed by arguments goes straight to the function list.
            if (args == null)
            {
                // Arguments bound by callUser or series hide list entries of the same name. For
                // example, inside f(x) the name x is the argument, not a scalar x from the list.
                if (bound != null && bound.TryGetValue(nm, out MCExprValue<T> v)) return v;
                MCScalar s = expr.findScalar(nm);
                if (s != null) return scalar(s, depth);
                MCMat m = expr.findMat(nm);
                if (m != null) return matrix(m, depth);
            }
            // Reached with args null only if the name is not bound and is neither a scalar nor a
            // matrix.
            MCFct f = expr.findFct(nm);
            // A defined, non-abstract function is expanded here, with or without arguments.
            if (f != null && f.mcFctAbstract != MCFct.MCFctAbstract.IS_ABSTRACT) return callUser(f, args, depth);
            // A bare name that is in no list is a constant if the engine knows one, else it is
            // handed to unknown.
            if (f == null && args == null) return constant(nm) ?? unknown(nm, null);
            // A scalar or matrix written with arguments, e.g. a(2) where a is a scalar, is an
            // error rather than an unknown function.
            if (f == null && (expr.findScalar(nm) != null || expr.findMat(nm) != null)) throw new Exception("[" + nm + "] ist keine Funktion!");
            // Reached for an abstract function (with or without arguments) and for an undefined
            // name written with arguments.
            return unknown(nm, args);
        }

        /// <summary>
        /// A function's variables (dependencyStr) are bound to the arguments; without arguments
        /// they keep their meaning in the lists.
        /// </summary>
        private MCExprValue<T> callUser(MCFct f, MCExprValue<T>[] args, int depth)
        {
            // Each nested call adds one to depth, so a definition that calls itself fails here
            // after 64 levels instead of overflowing the stack.
            if (depth >= Const_maxDepth) throw new Exception("Die Definition von [" + f.name + "] ist rekursiv oder zu tief verschachtelt!");
            if (string.IsNullOrWhiteSpace(f.fctStr)) throw new Exception("Die Funktion [" + f.name + "] hat keine Definition!");
            Dictionary<string, MCExprValue<T>> inner = null;
            if (args != null)
            {
                // The variables are the user symbols found in dependencyStr, in order; the
                // argument at position i is bound to the i-th symbol.
                string[] vars = MCExpression.rxUserSymbol.Matches(f.dependencyStr ?? string.Empty).Select(x => x.Value).ToArray();
                if (vars.Length != args.Length) throw new Exception("Die Funktion [" + f.name + "] erwartet " + vars.Length + " Argument(e)!");
                // A symbol appearing twice in dependencyStr makes ToDictionary throw, as keys must
                // be unique.
                inner = Enumerable.Range(0, vars.Length).ToDictionary(i => vars[i], i => args[i]);
            }
            // The new dictionary replaces the caller's bound names instead of extending them, so
            // the body sees only its own variables and the lists.
            return walk(parse(f.fctStr), inner, depth + 1);
        }

        private MCExprValue<T> call(MCExprCall c, Dictionary<string, MCExprValue<T>> bound, int depth)
        {
            // Sum and Product go to series before their arguments are walked, because the term
            // must be walked again with the running variable bound to each index.
            if (c.name == "Sum" || c.name == "Product") return series(c, bound, depth);
            // All other arguments are walked first, in order, and the built-ins below work on
            // their values.
            MCExprValue<T>[] a = c.args.Select(x => walk(x, bound, depth)).ToArray();
            switch (c.name)
            {
                case "E":
                    // checkArgs either returns true or throws, so this condition only checks the
                    // value: one real whole number of at least 1, e.g. E(2) gives [[1,0],[0,1]].
                    int n = checkArgs(c, 1) && tryGetReal(a[0].s, out double d) && d >= 1 && d == Math.Round(d) ? (int)d :
                        throw new Exception("E(n) erwartet eine natürliche Zahl n!");
                    T[,] e = new T[n, n];
                    for (int i = 0; i < n; i++) for (int k = 0; k < n; k++) e[i, k] = num(i == k ? 1 : 0);
                    return new MCExprValue<T>(e);
                case "det":
                    return new MCExprValue<T>(det(quadratic(c, a)));
                case "Inv":
                    return new MCExprValue<T>(inverse(quadratic(c, a)));
                case "Tp":
                    checkArgs(c, 1);
                    // A scalar is its own transpose. For a matrix, element [i,k] of the result is
                    // [k,i] of the argument, so a 2×3 matrix becomes 3×2.
                    if (!a[0].isMatrix) return a[0];
                    T[,] t = new T[a[0].m.GetLength(1), a[0].m.GetLength(0)];
                    for (int i = 0; i < t.GetLength(0); i++) for (int k = 0; k < t.GetLength(1); k++) t[i, k] = a[0].m[k, i];
                    return new MCExprValue<T>(t);
                case "Len":
                    // Either dimension may be 1, so row and column vectors are both accepted; an
                    // empty matrix has a minimum of 0 and is rejected.
                    if (!checkArgs(c, 1) || !a[0].isMatrix || Math.Min(a[0].m.GetLength(0), a[0].m.GetLength(1)) != 1) throw new Exception("Len erwartet einen Vektor!");
                    // Square root of the sum of absolute squares; for the vector (3, 4) that is
                    // sqrt(9 + 16) = 5.
                    return new MCExprValue<T>(function("sqrt", new[] { a[0].m.Cast<T>().Select(absSquare).Aggregate(add) }));
            }
            // The built-in names above are tested first, so a user function named E, det, Inv, Tp
            // or Len is never reached from a call.
            if (MCExpression.scalarFunctionNames.Contains(c.name))
            {
                // pow takes base and exponent; every other scalar function takes one argument.
                checkArgs(c, c.name == "pow" ? 2 : 1);
                if (a.Any(x => x.isMatrix)) throw new Exception("Die Funktion [" + c.name + "] ist nur für Skalare definiert!");
                return new MCExprValue<T>(function(c.name, a.Select(x => x.s).ToArray()));
            }
            // Not built in: a user or abstract function, or an unknown one.
            return name(c.name, a, bound, depth);
        }
        private static bool checkArgs(MCExprCall c, int count)
        {
            if (c.args.Length != count) throw new Exception("Die Funktion [" + c.name + "] erwartet " + count + " Argument(e)!");
            return true;
        }
        private static T[,] quadratic(MCExprCall c, MCExprValue<T>[] a)
        {
            checkArgs(c, 1);
            if (!a[0].isMatrix || a[0].m.GetLength(0) != a[0].m.GetLength(1)) throw new Exception("Die Funktion [" + c.name + "] erwartet eine quadratische Matrix!");
            return a[0].m;
        }

        /// <summary>
        /// Sum(term, k)[a, b] and Product(term, k)[a, b], b may be inf. Numerically at most the
        /// steps the options allow; symbolically written out when the options say so, else kept.
        /// </summary>
        private MCExprValue<T> series(MCExprCall c, Dictionary<string, MCExprValue<T>> bound, int depth)
        {
            bool isSum = c.name == "Sum";
            // The text form Sum(term, k)[a, b] arrives as one call with four arguments: term,
            // running variable, start, end.
            if (c.args.Length != 4 || !(c.args[1] is MCExprSym k)) throw new Exception("Schreibweise: " + c.name + "(Term, Laufvariable)[Start, Ende]!");
            // The limits are walked with the outer bindings only; k is not bound while they are
            // computed.
            MCExprValue<T> from = walk(c.args[2], bound, depth), to = walk(c.args[3], bound, depth);
            MCOptions o = MCOptions.getMainOptionElement();
            // Both limits must be real scalars, the start a whole number and the end a whole
            // number or +∞; a symbolic limit such as n fails tryGetReal.
            if (!(!from.isMatrix && !to.isMatrix && tryGetReal(from.s, out double a) && a == Math.Round(a) &&
                tryGetReal(to.s, out double b) && (b == Math.Round(b) || double.IsPositiveInfinity(b))))
            {
                if (isNumeric) throw new Exception("Die Grenzen von [" + c.name + "] müssen ganze Zahlen sein!");
                return keepSeries(c, bound, depth);
            }
            bool infinite = double.IsPositiveInfinity(b);
            // Number of terms. For [1, 3] it is 3; an end below the start gives 0, so the loop is
            // skipped and the empty result below is returned. For an infinite end it is +∞.
            double steps = Math.Max(b - a + 1, 0);
            int n;
            if (isNumeric)
            {
                int maxSteps = isSum ? o.sumNumericMaxStepsIfLimited : o.productNumericMaxStepsIfLimited;
                // A finite range beyond the option limit is refused rather than cut short; only an
                // infinite range is truncated.
                if (!infinite && steps > maxSteps) throw new Exception("[" + c.name + "] hat mehr als " + maxSteps + " Schritte (siehe Einstellungen)!");
                // With an infinite end, only the first sumNumericMaxStepsIfInfinity (or
                // productNumericMaxStepsIfInfinity) terms are taken, so the result is a partial
                // sum or product.
                n = infinite ? (isSum ? o.sumNumericMaxStepsIfInfinity : o.productNumericMaxStepsIfInfinity) : (int)steps;
            }
            else if (infinite ? (isSum ? o.sumExpandIfInfinity : o.productExpandIfInfinity) :
                (isSum ? o.sumExpandIfLimited : o.productExpandIfLimited) && steps <= (isSum ? o.sumExpandNrOfStepsThreshold : o.productExpandNrOfStepsThreshold))
            {
                // Expanded symbolically: an infinite range is written out to the option's number
                // of terms, a finite range in full. For a finite range, ?: binds looser than &&,
                // so the step threshold applies only there.
                n = infinite ? (isSum ? o.sumExpandNrOfStepsIfInfinity : o.productExpandNrOfStepsIfInfinity) : (int)steps;
            }
            else return keepSeries(c, bound, depth);

            // A copy, so binding k does not change the caller's dictionary and k is unbound again
            // after the series.
            Dictionary<string, MCExprValue<T>> inner = bound == null ? new Dictionary<string, MCExprValue<T>>() : new Dictionary<string, MCExprValue<T>>(bound);
            MCExprValue<T> acc = null;
            for (int i = 0; i < n; i++)
            {
                // Term i gets k = a + i. Sum(k*k, k)[1, 3] walks the term with k = 1, 2, 3 and
                // returns 1 + 4 + 9 = 14.
                inner[k.name] = new MCExprValue<T>(num(a + i));
                MCExprValue<T> t = walk(c.args[0], inner, depth);
                // Terms are combined with binary, so matrix terms are added or multiplied by the
                // usual matrix rules.
                acc = acc == null ? t : binary(isSum ? '+' : '*', acc, t);
            }
            // An empty range gives the neutral element: 0 for Sum, 1 for Product.
            return acc ?? new MCExprValue<T>(num(isSum ? 0 : 1));
        }

        private static MCExprValue<T> map(MCExprValue<T> v, Func<T, T> f)
        {
            // Applies f to a scalar directly, or to each element of a matrix, giving a new array
            // of the same shape.
            if (!v.isMatrix) return new MCExprValue<T>(f(v.s));
            T[,] r = new T[v.m.GetLength(0), v.m.GetLength(1)];
            for (int i = 0; i < r.GetLength(0); i++) for (int k = 0; k < r.GetLength(1); k++) r[i, k] = f(v.m[i, k]);
            return new MCExprValue<T>(r);
        }

        internal MCExprValue<T> binary(char op, MCExprValue<T> a, MCExprValue<T> b)
        {
            // Any operator other than +, - and * takes the division function.
            Func<T, T, T> f = op == '+' ? add : op == '-' ? sub : op == '*' ? mul : div;
            if (!a.isMatrix && !b.isMatrix) return new MCExprValue<T>(f(a.s, b.s));
            // A scalar times a matrix (b must be the matrix here) scales each element, keeping the
            // scalar as the left factor.
            if (op == '*' && !a.isMatrix) return map(b, x => mul(a.s, x));
            // A matrix times or divided by a scalar applies the operation to each element, with
            // the element on the left.
            if ((op == '*' || op == '/') && !b.isMatrix) return map(a, x => f(x, b.s));
            // Only scalar / matrix and matrix / matrix reach this point.
            if (op == '/') throw new Exception("Durch eine Matrix kann nicht dividiert werden!");
            // Both operands must be matrices from here on; + or - with one scalar is an error.
            if (!a.isMatrix || !b.isMatrix) throw new Exception("Skalare und Matrizen können nicht addiert oder subtrahiert werden!");
            // The sizes of both operands are read here, even though + and - only use them for the
            // dimension check below.
            int rows = a.m.GetLength(0), cols = b.m.GetLength(1), inner = a.m.GetLength(1);
            if (op == '*')
            {
                // Matrix product: a 2×3 times a 3×4 gives a 2×4, each element a sum of 3 products.
                if (inner != b.m.GetLength(0)) throw new Exception("Die Spaltenzahl des ersten Faktors (" + inner + ") ist nicht gleich der Zeilenzahl des zweiten (" + b.m.GetLength(0) + ")!");
                T[,] p = new T[rows, cols];
                for (int i = 0; i < rows; i++)
                    for (int k = 0; k < cols; k++)
                        p[i, k] = Enumerable.Range(0, inner).Select(j => mul(a.m[i, j], b.m[j, k])).Aggregate(add);
                return new MCExprValue<T>(p);
            }
            // For + and -, the row counts must match, and the column count of a must equal that of
            // b.
            if (rows != b.m.GetLength(0) || inner != cols) throw new Exception("Matrizen verschiedener Dimension können nicht addiert oder subtrahiert werden!");
            T[,] r = new T[rows, cols];
            for (int i = 0; i < rows; i++) for (int k = 0; k < cols; k++) r[i, k] = f(a.m[i, k], b.m[i, k]);
            return new MCExprValue<T>(r);
        }

        internal static T[,] minor(T[,] a, int row, int col)
        {
            int n = a.GetLength(0);
            T[,] r = new T[n - 1, n - 1];
            // Copies a without the given row and column: indices before them are kept, later ones
            // are shifted by one. For 3×3 with row 0 and column 1, rows 1, 2 and columns 0, 2 are
            // copied.
            for (int i = 0; i < n - 1; i++) for (int k = 0; k < n - 1; k++) r[i, k] = a[i < row ? i : i + 1, k < col ? k : k + 1];
            return r;
        }
    }

    /// <summary>
    /// Numeric values: real where the operands are real and the result stays real, complex
    /// otherwise. Drafts, abstract functions and unknown names can't be computed.
    /// </summary>
    internal sealed class MCExprNumericEngine : MCExprEngine<Complex>
    {
        public MCExprNumericEngine(MCExpression expr) : base(expr) { }

        protected override bool isNumeric => true;
        protected override Complex num(Complex z) { return z; }
        protected override Complex add(Complex a, Complex b) { return a + b; }
        protected override Complex sub(Complex a, Complex b) { return a - b; }
        /// <summary>
        /// Two real operands are multiplied as doubles. Complex multiplication would also multiply
        /// the zero imaginary parts, and ∞·0 gives NaN, so an infinite factor would get a NaN
        /// imaginary part.
        /// </summary>
        protected override Complex mul(Complex a, Complex b) { return a.Imaginary == 0 && b.Imaginary == 0 ? a.Real * b.Real : a * b; }
        protected override Complex div(Complex a, Complex b) { return a.Imaginary == 0 && b.Imaginary == 0 ? a.Real / b.Real : a / b; }
        /// <summary>
        /// |a|² as a real number, summed by Len before the square root.
        /// </summary>
        protected override Complex absSquare(Complex a) { return a.Real * a.Real + a.Imaginary * a.Imaginary; }
        protected override bool tryGetReal(Complex a, out double d)
        {
            d = a.Real;
            return a.Imaginary == 0;
        }
        protected override Complex function(string name, Complex[] args)
        {
            Complex z = args[0];
            // A zero imaginary part selects the real Math functions; other inputs use the Complex
            // functions.
            bool real = z.Imaginary == 0;
            double x = z.Real;
            switch (name)
            {
                case "sin": return real ? Math.Sin(x) : Complex.Sin(z);
                case "cos": return real ? Math.Cos(x) : Complex.Cos(z);
                case "tan": return real ? Math.Tan(x) : Complex.Tan(z);
                // Outside [-1, 1] the real arcsin and arccos have no value, so the complex
                // function is taken; arcsin(2) gives a complex result instead of NaN.
                case "arcsin": return real && Math.Abs(x) <= 1 ? Math.Asin(x) : Complex.Asin(z);
                case "arccos": return real && Math.Abs(x) <= 1 ? Math.Acos(x) : Complex.Acos(z);
                case "arctan": return real ? Math.Atan(x) : Complex.Atan(z);
                case "sinh": return real ? Math.Sinh(x) : Complex.Sinh(z);
                case "cosh": return real ? Math.Cosh(x) : Complex.Cosh(z);
                case "tanh": return real ? Math.Tanh(x) : Complex.Tanh(z);
                case "exp": return real ? Math.Exp(x) : Complex.Exp(z);
                // ln of zero or a negative real goes to Complex.Log, so ln(-1) gives iπ instead of
                // NaN.
                case "ln": return real && x > 0 ? Math.Log(x) : Complex.Log(z);
                case "abs": return Complex.Abs(z);
                // sqrt(-4) takes Complex.Sqrt and gives 2i.
                case "sqrt": return real && x >= 0 ? Math.Sqrt(x) : Complex.Sqrt(z);
                case "sqr": return mul(z, z);
                default:
                    // Any name not listed above is computed as pow, with the exponent in args[1].
                    Complex p = args[1];
                    // Real power when the base is not negative or the exponent is whole: (-2)^3
                    // gives -8 through Math.Pow, while (-8)^(1/3) goes to Complex.Pow.
                    return real && p.Imaginary == 0 && (x >= 0 || p.Real == Math.Round(p.Real)) ? Math.Pow(x, p.Real) : Complex.Pow(z, p);
            }
        }
        protected override MCExprValue<Complex> scalar(MCScalar s, int depth)
        {
            if (s.scalarType == MCScalar.MCScalarType.DRAFT) throw new Exception("Der Skalar [" + s.name + "] ist ein Entwurf und hat keinen Wert!");
            // A scalar becomes its complex value; a draft has none, so it is refused.
            return new MCExprValue<Complex>(s.getComplexValue());
        }
        protected override MCExprValue<Complex> matrix(MCMat m, int depth)
        {
            if (m.getMatrixType() == MCMat.MCMatValueType.DRAFT) throw new Exception("Die Matrix [" + m.name + "] ist ein Entwurf und hat keine Werte!");
            Complex[,] r = new Complex[m.rows, m.columns];
            // Each element is converted separately into an array of the same size.
            for (int i = 0; i < m.rows; i++) for (int k = 0; k < m.columns; k++) r[i, k] = m.m[i, k].getComplexValue();
            return new MCExprValue<Complex>(r);
        }
        protected override MCExprValue<Complex> constant(string name)
        {
            switch (name)
            {
                case "pi": case "π": return new MCExprValue<Complex>(Math.PI);
                case "e": return new MCExprValue<Complex>(Math.E);
                case "i": case "j": return new MCExprValue<Complex>(Complex.ImaginaryOne);
                case "inf": case MCExpression.mcInf_SysStr: return new MCExprValue<Complex>(double.PositiveInfinity);
                case "Ceu": return new MCExprValue<Complex>(0.5772156649015329);
                default: return null;
            }
        }
        protected override MCExprValue<Complex> unknown(string name, MCExprValue<Complex>[] args)
        {
            MCFct f = expr.findFct(name);
            // An abstract function can be named but has no definition to compute.
            if (f != null) throw new Exception("Die Funktion [" + name + "] ist abstrakt definiert und kann nicht numerisch berechnet werden!");
            throw new Exception(args == null ? "Der Bezeichner [" + name + "] ist nicht definiert!" : "Die Funktion [" + name + "] ist nicht definiert!");
        }
        protected override MCExprValue<Complex> keepSeries(MCExprCall c, Dictionary<string, MCExprValue<Complex>> bound, int depth)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// LR decomposition with column pivot; 0 when a pivot is within toleranceForDeterminant.
        /// </summary>
        protected override Complex det(Complex[,] a)
        {
            // The tolerance comes from the main options each time det is called.
            return MCMat.detLR(a, MCOptions.getMainOptionElement().toleranceForDeterminant);
        }
        /// <summary>
        /// Gauss-Jordan with column pivot; singular when a pivot is within toleranceForInverseCalculation.
        /// </summary>
        protected override Complex[,] inverse(Complex[,] a)
        {
            int n = a.GetLength(0);
            Complex[,] e = new Complex[n, n];
            // Starts from the identity matrix of the same size; gauss reduces a while applying the
            // same steps to e.
            for (int i = 0; i < n; i++) e[i, i] = 1;
            // gauss returns null for a singular matrix, which is turned into this exception.
            return MCMat.gauss(a, e, true, true, MCOptions.getMainOptionElement().toleranceForInverseCalculation)
                ?? throw new Exception("Die Matrix ist singulär und nicht invertierbar!");
        }
    }

    /// <summary>
    /// Symbolic values: the simplified tree. A scalar with substituteFlag becomes its number, a
    /// draft its expression, any other scalar stays a name; a matrix becomes its elements
    /// (numbers, or the expressions of draft elements); a function is replaced by its definition
    /// unless abstract. pi, e, inf, Ceu and unknown names stay names; i and j are numbers.
    /// </summary>
    internal sealed class MCExprSymbolicEngine : MCExprEngine<MCExprNode>
    {
        public MCExprSymbolicEngine(MCExpression expr) : base(expr) { }

        protected override bool isNumeric => false;
        protected override MCExprNode num(Complex z) { return new MCExprNum(z); }
        protected override MCExprNode add(MCExprNode a, MCExprNode b) { return MCExprNode.add(a, b); }
        protected override MCExprNode sub(MCExprNode a, MCExprNode b) { return MCExprNode.sub(a, b); }
        protected override MCExprNode mul(MCExprNode a, MCExprNode b) { return MCExprNode.mul(a, b); }
        protected override MCExprNode div(MCExprNode a, MCExprNode b) { return MCExprNode.div(a, b); }
        protected override MCExprNode function(string name, MCExprNode[] args) { return MCExprNode.call(name, args); }
        protected override MCExprNode absSquare(MCExprNode a) { return MCExprNode.call("sqr", a); }
        protected override bool tryGetReal(MCExprNode a, out double d)
        {
            // Only a numeric leaf with a zero imaginary part counts as real, so a symbol or any
            // other tree makes series keep the Sum or Product unexpanded.
            d = (a as MCExprNum)?.value.Real ?? 0;
            return a is MCExprNum x && x.value.Imaginary == 0;
        }
        protected override MCExprValue<MCExprNode> scalar(MCScalar s, int depth)
        {
            // A draft scalar is replaced by its parsed expression, walked with no bound names and
            // depth + 1.
            if (s.scalarType == MCScalar.MCScalarType.DRAFT) return walk(parse(s.str_value), null, depth + 1);
            // With substituteFlag the value is put in as a number; otherwise the scalar stays a
            // name in the tree.
            return new MCExprValue<MCExprNode>(s.substituteFlag ? new MCExprNum(s.getComplexValue()) : new MCExprSym(s.name));
        }
        protected override MCExprValue<MCExprNode> matrix(MCMat m, int depth)
        {
            MCExprNode[,] r = new MCExprNode[m.rows, m.columns];
            for (int i = 0; i < m.rows; i++)
            {
                for (int k = 0; k < m.columns; k++)
                {
                    MCScalar x = m.m[i, k];
                    // Draft elements become their expressions, all others their numbers; .s
                    // assumes each draft expression gives a scalar.
                    r[i, k] = x.scalarType == MCScalar.MCScalarType.DRAFT ? walk(parse(x.str_value), null, depth + 1).s : new MCExprNum(x.getComplexValue());
                }
            }
            return new MCExprValue<MCExprNode>(r);
        }
        protected override MCExprValue<MCExprNode> constant(string name)
        {
            // i and j become the imaginary unit, so they combine with other numbers during
            // simplification.
            if (name == "i" || name == "j") return new MCExprValue<MCExprNode>(new MCExprNum(Complex.ImaginaryOne));
            // Null for a name that is not a constant; name then passes it to unknown.
            return MCExpression.constantNames.Contains(name) ? new MCExprValue<MCExprNode>(new MCExprSym(name)) : null;
        }
        protected override MCExprValue<MCExprNode> unknown(string name, MCExprValue<MCExprNode>[] args)
        {
            // An unknown bare name stays a symbol in the result.
            if (args == null) return new MCExprValue<MCExprNode>(new MCExprSym(name));
            // Abstract or unknown functions are kept as call nodes, which can only hold scalar
            // arguments.
            if (args.Any(x => x.isMatrix)) throw new Exception("Die Funktion [" + name + "] ist nur für Skalare definiert!");
            return new MCExprValue<MCExprNode>(MCExprNode.call(name, args.Select(x => x.s).ToArray()));
        }
        protected override MCExprValue<MCExprNode> keepSeries(MCExprCall c, Dictionary<string, MCExprValue<MCExprNode>> bound, int depth)
        {
            // series has already checked that args[1] is a symbol.
            string k = ((MCExprSym)c.args[1]).name;
            Dictionary<string, MCExprValue<MCExprNode>> inner = bound == null ? new Dictionary<string, MCExprValue<MCExprNode>>() : new Dictionary<string, MCExprValue<MCExprNode>>(bound);
            // k is bound to its own symbol, so a list scalar or outer binding with the same name
            // does not replace the running variable in the term.
            inner[k] = new MCExprValue<MCExprNode>(new MCExprSym(k));
            // The term is walked with k bound; the limits are walked with the outer bindings, as
            // in series.
            MCExprValue<MCExprNode>[] a = { walk(c.args[0], inner, depth), inner[k], walk(c.args[2], bound, depth), walk(c.args[3], bound, depth) };
            if (a.Any(x => x.isMatrix)) throw new Exception("[" + c.name + "] mit Matrizen kann nur ausgerechnet, nicht symbolisch dargestellt werden!");
            return new MCExprValue<MCExprNode>(MCExprNode.call(c.name, a.Select(x => x.s).ToArray()));
        }

        /// <summary>
        /// Laplace expansion along the first row.
        /// </summary>
        protected override MCExprNode det(MCExprNode[,] a)
        {
            // Starts at 0, except for a 0×0 matrix, whose determinant is 1; that value also ends
            // the recursion on minors.
            MCExprNode d = new MCExprNum(a.GetLength(0) == 0 ? 1 : 0);
            for (int j = 0; j < a.GetLength(0); j++)
            {
                // Each level recurses on n minors, so the work grows like n!; the check allows a
                // large expansion to be cancelled.
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                // Zero entries are skipped, adding no term to the sum.
                if (MCExprNode.isNum(a[0, j], 0)) continue;
                MCExprNode t = MCExprNode.mul(a[0, j], det(minor(a, 0, j)));
                // Signs alternate along the row. For [[a, b], [c, d]] this gives a·d - b·c.
                d = j % 2 == 0 ? MCExprNode.add(d, t) : MCExprNode.sub(d, t);
            }
            return d;
        }
        /// <summary>
        /// Adjugate divided by the determinant.
        /// </summary>
        protected override MCExprNode[,] inverse(MCExprNode[,] a)
        {
            int n = a.GetLength(0);
            MCExprNode d = det(a);
            // Only a determinant that simplifies to the number 0 counts as singular; one that is
            // zero only for some values of its symbols is not caught.
            if (MCExprNode.isNum(d, 0)) throw new Exception("Die Matrix ist singulär und nicht invertierbar!");
            MCExprNode[,] r = new MCExprNode[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int k = 0; k < n; k++)
                {
                    // Minor without row k and column i: the cofactor of [k, i] is placed at [i,
                    // k], which gives the transposed cofactors (the adjugate).
                    MCExprNode c = det(minor(a, k, i));
                    // For [[a, b], [c, d]], element [0, 1] is -b divided by the determinant.
                    r[i, k] = MCExprNode.div((i + k) % 2 == 0 ? c : MCExprNode.neg(c), d);
                }
            }
            return r;
        }
    }
}
