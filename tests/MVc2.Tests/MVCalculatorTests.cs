/*
 * Checks the expression calculator. resetTo prepares either a function of w or a mapping of z
 * against a constant list and reports whether that worked. Calc then evaluates the prepared
 * expression at a real frequency or at a complex point.
 */
using System.Collections.Generic;
using System.Numerics;
using MVc2;
using Xunit;

namespace MVc2.Tests
{
    public class MVCalculatorTests
    {
        /// <summary>
        /// The constant is a lower-case t, yet the expressions use T and still succeed, so the
        /// constant lookup ignores case.
        /// </summary>
        private static readonly List<MVConstDefinition> consts = new List<MVConstDefinition> { new MVConstDefinition { name = "t", value = 2.0 } };

        [Fact]
        public void FunctionWithConstantAndMappingAreComputed()
        {
            Assert.True(MVCalculator.resetTo(new MVFctDefinition { expression = "1/(1+j*w*T)" }, consts));
            Complex w = MVCalculator.Calc(1.0);
            // With T = 2 and w = 1: 1/(1+2j) = (1-2j)/5 = 0.2 - 0.4j.
            Assert.Equal(0.2, w.Real, 12);
            Assert.Equal(-0.4, w.Imaginary, 12);

            // -z^2 is -(z^2); at z = 0 the pole gives no exception.
            Assert.True(MVCalculator.resetTo(new MVMapDefinition { expression = "-z^2 + 1/z" }, consts));
            w = MVCalculator.Calc(new Complex(1, 2));
            // At z = 1+2i, z^2 = -3+4i and 1/z = 0.2-0.4i, so the result is 3 - 4i + 0.2 - 0.4i =
            // 3.2 - 4.4i.
            Assert.Equal(3.2, w.Real, 12);
            Assert.Equal(-4.4, w.Imaginary, 12);
            w = MVCalculator.Calc(Complex.Zero);
            Assert.True(double.IsNaN(w.Real) || double.IsInfinity(w.Real));
        }

        [Theory]
        [InlineData("(1+w")]
        [InlineData("w)")]
        [InlineData("1.2.3*w")]
        [InlineData("w*T2")]
        [InlineData("z")]
        [InlineData("sinh(w)")]
        public void SyntaxErrorOrUnknownNameFailsReset(string expression)
        {
            // Every case must fail: an unclosed or stray bracket, a malformed number, the unknown
            // name T2, z inside a function of w, and the unknown function sinh.
            Assert.False(MVCalculator.resetTo(new MVFctDefinition { expression = expression }, consts));
        }
    }
}
