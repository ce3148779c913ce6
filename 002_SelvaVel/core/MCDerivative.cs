using System;
using System.Linq;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// The variables of a numeric derivative: n of the slots m are used (1 or 2), slot 0 the
    /// first variable. The function is mcFct, or the matrix mcMat whose elements are derived.
    /// </summary>
    public class MCNumericDerivativeParameters
    {
        /// <summary>
        /// One variable: the scalar whose value is the point of the derivative (for an abstract
        /// function the scalar that stands in for it, diffVarAbFct) and the step h.
        /// </summary>
        public class MCElement
        {
            public MCScalar diffVarScalar;
            public MCFct diffVarAbFct;
            public double h;

            public MCElement()
            {
                this.diffVarScalar = null;
                this.diffVarAbFct = null;
                this.h = MCOptions.getMainOptionElement().numericDiff_h_value;
            }
        }

        public MCElement[] m;
        public int n;
        public MCMat mcMat;
        public MCFct mcFct;

        public MCNumericDerivativeParameters()
        {
            this.m = new MCElement[2];
            this.n = 0;
            this.mcMat = null;
            this.mcFct = null;
        }

        public bool isAbstractFct(int i) { return m[i].diffVarAbFct != null; }
        public string getVarName(int i) { return m[i].diffVarScalar.name; }
        /// <summary>
        /// Two slots with the same variable: the second derivative by it.
        /// </summary>
        public bool hasEqualVarNames() { return n == 2 && string.CompareOrdinal(getVarName(0), getVarName(1)) == 0; }

        /// <summary>
        /// A copy with its own elements, which refer to the same scalars and functions.
        /// </summary>
        public MCNumericDerivativeParameters getCopy()
        {
            MCNumericDerivativeParameters c = new MCNumericDerivativeParameters { n = n, mcMat = mcMat, mcFct = mcFct };
            for (int i = 0; i < m.Length; i++)
            {
                if (m[i] != null) c.m[i] = new MCElement { diffVarScalar = m[i].diffVarScalar, diffVarAbFct = m[i].diffVarAbFct, h = m[i].h };
            }
            return c;
        }
    }

    /// <summary>
    /// Numeric derivatives by central differences at the values of the variables:
    /// f' = (f(x+h)-f(x-h))/2h, f'' = (f(x+h)-2f(x)+f(x-h))/h², and the mixed
    /// (f(x+h,y+k)-f(x+h,y-k)-f(x-h,y+k)+f(x-h,y-k))/4hk. The variables are varied in the list the
    /// evaluator reads and get their values back afterwards.
    /// </summary>
    public static class MCDerivative
    {
        public enum MCDerivativeReturnCode { UNDEF, NO_ERROR, EXCEPTION, USER_CANCEL }

        public static MCDerivativeReturnCode doNumericDerivativeCalculation(MCExpressionEval eval, MCNumericDerivativeParameters p, out MCScalar result)
        {
            Complex[] d = derive(eval, p, () =>
            {
                MCSymTab r = eval.eval(p.mcFct.fctStr, 0);
                if (!r.isScalar()) throw new Exception("Die Funktion liefert keinen Skalar!");
                return new[] { r.mcScalar.getComplexValue() };
            });
            result = MCExpressionEval.toScalar(d[0]);
            return MCDerivativeReturnCode.NO_ERROR;
        }

        /// <summary>
        /// The derivative of every element of p.mcMat.
        /// </summary>
        public static MCDerivativeReturnCode doNumericDerivativeCalculation(MCExpressionEval eval, MCNumericDerivativeParameters p, out MCMat result)
        {
            Complex[] d = derive(eval, p, () => eval.eval(p.mcMat, 0).mcMat.m.Cast<MCScalar>().Select(s => s.getComplexValue()).ToArray());
            result = new MCMat(string.Empty, p.mcMat.rows, p.mcMat.columns, p.mcMat.is3dVector);
            for (int i = 0; i < result.rows; i++) for (int k = 0; k < result.columns; k++) result.m[i, k] = MCExpressionEval.toScalar(d[i * result.columns + k]);
            return MCDerivativeReturnCode.NO_ERROR;
        }

        private static Complex[] derive(MCExpressionEval eval, MCNumericDerivativeParameters p, Func<Complex[]> f)
        {
            if (p.n < 1) throw new Exception("Es wurde noch keine Variable ausgewählt!");
            bool second = p.n > 1 && !p.hasEqualVarNames();
            MCScalar x = eval.findScalar(p.getVarName(0)) ?? p.m[0].diffVarScalar, y = second ? eval.findScalar(p.getVarName(1)) ?? p.m[1].diffVarScalar : null;
            MCScalar xOrg = x.getCopy(), yOrg = y?.getCopy();
            double x0 = MCScalar.Re(p.m[0].diffVarScalar), y0 = second ? MCScalar.Re(p.m[1].diffVarScalar) : 0, h = p.m[0].h, k = second ? p.m[1].h : 0;
            Func<double, double, Complex[]> at = (dx, dy) =>
            {
                x.getNumericValueFrom(new MCScalar(x0 + dx));
                y?.getNumericValueFrom(new MCScalar(y0 + dy));
                return f();
            };
            try
            {
                if (p.n == 1) return combine(at(h, 0), at(-h, 0), (a, b) => (a - b) / (2 * h));
                if (!second)
                {
                    Complex[] mid = at(0, 0);
                    return combine(combine(at(h, 0), at(-h, 0), (a, b) => a + b), mid, (s, c) => (s - 2 * c) / (h * h));
                }
                Complex[] pp = at(h, k), pm = at(h, -k), mp = at(-h, k), mm = at(-h, -k);
                return Enumerable.Range(0, pp.Length).Select(i => (pp[i] - pm[i] - mp[i] + mm[i]) / (4 * h * k)).ToArray();
            }
            finally
            {
                x.getNumericValueFrom(xOrg);
                y?.getNumericValueFrom(yOrg);
            }
        }
        private static Complex[] combine(Complex[] a, Complex[] b, Func<Complex, Complex, Complex> f)
        {
            return a.Zip(b, f).ToArray();
        }
    }
}
