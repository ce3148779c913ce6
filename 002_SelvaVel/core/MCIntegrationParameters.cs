namespace SelvaVel
{
    /// <summary>
    /// Parameters of a numeric integration. The combo boxes cast their index to
    /// MCIntegrationMethod, so the values 0 to 6 are fixed.
    /// </summary>
    public partial class MCIntegrationParameters
    {
        public enum MCIntegrationMethod { Rechteck_linksseitig, Rechteck_rechtsseitig, Trapez, Mittelpunkt, Simpson, Romberg, Adaptive, symbolisch, Method_undefined }
    }
}
