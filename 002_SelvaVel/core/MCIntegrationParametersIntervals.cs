namespace SelvaVel
{
    public partial class MCIntegrationParameters
    {
        /// <summary>
        /// Adapts the number of intervals n to the method: Simpson needs an even n, Romberg a power
        /// of 2; n is raised to the next such value. True if n was changed.
        /// </summary>
        public static bool alterIntervalsToCorrectValue(MCIntegrationMethod method, ref int n)
        {
            int org = n;
            if (method == MCIntegrationMethod.Simpson && n % 2 != 0) n++;
            if (method == MCIntegrationMethod.Romberg)
            {
                int p = 1;
                while (p < n) p *= 2;
                n = p;
            }
            return n != org;
        }
    }
}
