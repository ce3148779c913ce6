using System;

namespace SelvaVel
{
    /// <summary>
    /// The numeric integration of a function given as code, for the nested integrals of the
    /// vector analysis: one value per component, by p.method from p.a to p.b.
    /// </summary>
    public static partial class MCIntegration
    {
        internal static double[] integrate(Func<double, double[]> f, MCIntegrationParameters p)
        {
            double a = p.a.d_value, b = p.b.d_value;
            switch (p.method)
            {
                case MCIntegrationParameters.MCIntegrationMethod.Romberg:
                    return romberg(f, a, b, p.n, out _);
                case MCIntegrationParameters.MCIntegrationMethod.Adaptive:
                    return adaptive(f, a, b, p.precision / 100, p.maxDepth, out _);
                default:
                    return sum(f, p.method, a, b, p.n, out _);
            }
        }
    }

    public partial class MCIntegrationParameters
    {
        /// <summary>
        /// One of the seven numeric methods.
        /// </summary>
        public bool hasNumericMethod()
        {
            return method >= MCIntegrationMethod.Rechteck_linksseitig && method <= MCIntegrationMethod.Adaptive;
        }
    }
}
