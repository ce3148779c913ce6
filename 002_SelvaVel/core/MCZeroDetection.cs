namespace SelvaVel
{
    /// <summary>
    /// Numeric zero detection. The combo boxes cast their index to MCDetectionMethod, so the
    /// values are fixed.
    /// </summary>
    public static partial class MCZeroDetection
    {
        public enum MCDetectionMethod { INTERVALL, REGULA_FALSI, SECANT, NEWTON, BAIRSTOW, BAIRSTOW_ALL }
    }
}
