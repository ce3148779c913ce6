namespace SelvaVel
{
    /// <summary>
    /// Parameters of a numeric integration. The combo boxes cast their index to
    /// MCIntegrationMethod, so the values 0 to 6 are fixed.
    /// The integrand mcFct in the variable (the scalar the evaluator reads; mcAbFct is the
    /// abstract function it stands in for), the bounds a and b (str_value the text as typed),
    /// definite (isBestimmt) or not, and the method with its settings: n intervals, the precision
    /// in percent of the integral and the maximal depth of the adaptive method.
    /// </summary>
    public partial class MCIntegrationParameters
    {
        public enum MCIntegrationMethod { Rechteck_linksseitig, Rechteck_rechtsseitig, Trapez, Mittelpunkt, Simpson, Romberg, Adaptive, symbolisch, Method_undefined }

        public MCFct mcFct;
        public MCScalar variable;
        public MCFct mcAbFct;
        public MCScalar a;
        public MCScalar b;
        public bool isBestimmt;
        public MCIntegrationMethod method;
        public int n;
        public double precision;
        public int maxDepth;

        /// <summary>
        /// A definite integral with the numeric settings of the options.
        /// </summary>
        public MCIntegrationParameters()
        {
            this.isBestimmt = true;
            getNumericsFromOptions(MCOptions.getMainOptionElement());
        }

        public void getNumericsFromOptions(MCOptions o)
        {
            this.method = o.numericIntegrationMethod;
            this.n = o.numericIntegrationIntervals;
            this.precision = o.numericIntegrationPrecision;
            this.maxDepth = o.numericIntegration_adaptiveMaxDepth;
        }
        /// <summary>
        /// Takes over method, n, precision and maxDepth only.
        /// </summary>
        public void getNumericOptionParametersFrom(MCIntegrationParameters src)
        {
            this.method = src.method;
            this.n = src.n;
            this.precision = src.precision;
            this.maxDepth = src.maxDepth;
        }
        /// <summary>
        /// A copy with its own integrand and bounds; variable and mcAbFct stay the same objects,
        /// so the copy integrates by the scalar in the evaluator's list.
        /// </summary>
        public MCIntegrationParameters getCopy()
        {
            MCIntegrationParameters c = (MCIntegrationParameters)MemberwiseClone();
            c.mcFct = mcFct?.getCopy();
            c.a = a?.getCopy();
            c.b = b?.getCopy();
            return c;
        }

        /// <summary>
        /// One of the seven numeric methods or the symbolic integration.
        /// </summary>
        public bool hasValidMethod()
        {
            return method >= MCIntegrationMethod.Rechteck_linksseitig && method <= MCIntegrationMethod.symbolisch;
        }
        /// <summary>
        /// The text of a bound as it is kept in its str_value.
        /// </summary>
        public static string assignStrValue(string boundText)
        {
            return MCExpression.prepareForProcessing(boundText);
        }
    }
}
