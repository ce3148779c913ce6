using System;

namespace SelvaVel
{
    /// <summary>
    /// The numeric integration of a function given as code, one value per component, by
    /// p.method from p.a to p.b; data as doNumericIntegration shows it. The nested integrals of
    /// the vector analysis call it too.
    /// </summary>
    public static partial class MCIntegration
    {
        internal static double[] integrate(Func<double, double[]> f, MCIntegrationParameters p, out double[][,] data)
        {
            double a = p.a.d_value, b = p.b.d_value;
            switch (p.method)
            {
                case MCIntegrationParameters.MCIntegrationMethod.Romberg:
                    return romberg(f, a, b, p.n, out data);
                case MCIntegrationParameters.MCIntegrationMethod.Adaptive:
                    return adaptive(f, a, b, p.precision / 100, p.maxDepth, out data);
                default:
                    return sum(f, p.method, a, b, p.n, out data);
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
