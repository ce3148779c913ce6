using System;
using System.Collections.Generic;
using System.Numerics;

namespace MVc2
{
    /// <summary>
    /// Evaluates the expression of one function or mapping. resetTo parses the expression with the
    /// constants' current values; Calc then evaluates it for a value of the variable: w (or ω) in a
    /// function, z in a mapping.
    /// Syntax: numbers with a decimal point (2, 0.5, .5); + - * / ^ (power, right to left) with the
    /// usual precedence; parentheses; unary minus; the imaginary unit j or i; pi and e; the
    /// constants by name; and the functions sqrt, exp, ln, sin, cos, tan, abs of one argument in
    /// parentheses. Names ignore case; a constant hides pi, e, i and j of the same name.
    /// </summary>
    public static class MVCalculator
    {
        private static Func<Complex, Complex> expression;

        private static string src;
        private static int pos;
        private static string[] variableNames;
        private static List<MVConstDefinition> constants;

        public static bool resetTo(MVFctDefinition fct, List<MVConstDefinition> consts)
        {
            return resetTo(fct.expression, consts, "w", "ω");
        }

        public static bool resetTo(MVMapDefinition map, List<MVConstDefinition> consts)
        {
            return resetTo(map.expression, consts, "z");
        }

        /// <summary>
        /// Evaluates the expression of the last successful resetTo. A singularity gives NaN or
        /// infinity, no exception.
        /// </summary>
        public static Complex Calc(Complex x)
        {
            return expression(x);
        }

        /// <summary>
        /// False on a syntax error or an unknown name.
        /// </summary>
        public static bool resetTo(string text, List<MVConstDefinition> consts, params string[] variables)
        {
            src = text;
            pos = 0;
            variableNames = variables;
            constants = consts;
            expression = null;
            try
            {
                Func<Complex, Complex> f = parseSum();
                if (!atEnd()) return false;

                expression = f;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static Func<Complex, Complex> parseSum()
        {
            Func<Complex, Complex> a = parseProduct();
            while (true)
            {
                Func<Complex, Complex> l = a;
                if (accept('+')) { Func<Complex, Complex> r = parseProduct(); a = x => l(x) + r(x); }
                else if (accept('-')) { Func<Complex, Complex> r = parseProduct(); a = x => l(x) - r(x); }
                else return a;
            }
        }

        private static Func<Complex, Complex> parseProduct()
        {
            Func<Complex, Complex> a = parseUnary();
            while (true)
            {
                Func<Complex, Complex> l = a;
                if (accept('*')) { Func<Complex, Complex> r = parseUnary(); a = x => l(x) * r(x); }
                else if (accept('/')) { Func<Complex, Complex> r = parseUnary(); a = x => l(x) / r(x); }
                else return a;
            }
        }

        /// <summary>
        /// A minus binds weaker than ^, so -2^2 is -4.
        /// </summary>
        private static Func<Complex, Complex> parseUnary()
        {
            if (!accept('-')) return parsePower();

            Func<Complex, Complex> a = parseUnary();
            return x => -a(x);
        }

        private static Func<Complex, Complex> parsePower()
        {
            Func<Complex, Complex> a = parsePrimary();
            if (!accept('^')) return a;

            Func<Complex, Complex> b = parseUnary();
            return x => Complex.Pow(a(x), b(x));
        }

        private static Func<Complex, Complex> parsePrimary()
        {
            if (accept('('))
            {
                Func<Complex, Complex> a = parseSum();
                if (!accept(')')) throw new FormatException();
                return a;
            }

            int start = pos;
            if (atEnd()) throw new FormatException();

            if (char.IsDigit(src[pos]) || src[pos] == '.')
            {
                while (pos < src.Length && (char.IsDigit(src[pos]) || src[pos] == '.')) pos++;
                Complex v = MVExpression.getDoubleFromString(src.Substring(start, pos - start));
                return x => v;
            }

            if (!char.IsLetter(src[pos])) throw new FormatException();

            while (pos < src.Length && (char.IsLetterOrDigit(src[pos]) || src[pos] == '_')) pos++;
            string name = src.Substring(start, pos - start).ToLowerInvariant();

            if (accept('('))
            {
                Func<Complex, Complex> f = function(name);
                Func<Complex, Complex> a = parseSum();
                if (!accept(')')) throw new FormatException();
                return x => f(a(x));
            }

            if (Array.IndexOf(variableNames, name) >= 0) return x => x;

            foreach (MVConstDefinition c in constants)
            {
                if (string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    Complex v = c.value;
                    return x => v;
                }
            }

            switch (name)
            {
                case "pi": return x => Math.PI;
                case "e": return x => Math.E;
                case "i":
                case "j": return x => Complex.ImaginaryOne;
                default: throw new FormatException();
            }
        }

        private static Func<Complex, Complex> function(string name)
        {
            switch (name)
            {
                case "sqrt": return Complex.Sqrt;
                case "exp": return Complex.Exp;
                case "ln": return Complex.Log;
                case "sin": return Complex.Sin;
                case "cos": return Complex.Cos;
                case "tan": return Complex.Tan;
                case "abs": return x => Complex.Abs(x);
                default: throw new FormatException();
            }
        }

        /// <summary>
        /// Skips blanks, then takes c if it comes next.
        /// </summary>
        private static bool accept(char c)
        {
            if (atEnd() || src[pos] != c) return false;

            pos++;
            return true;
        }

        private static bool atEnd()
        {
            while (pos < src.Length && char.IsWhiteSpace(src[pos])) pos++;
            return pos >= src.Length;
        }
    }
}
