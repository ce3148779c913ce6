namespace MVc2
{
    /// <summary>
    /// Transformation from plot coordinates to pixels, set up by MVMainForm.drawingSetup for the
    /// current picture box: a 4x4 matrix of which rows 0 and 1 give screen x and y, the scale
    /// factors, and which axes are logarithmic.
    /// </summary>
    public class MVTrafo
    {
        private double[,] trafo = new double[4, 4];
        private double[] scale = new double[2];
        private MVCoordSys.mvCSStyle xStyle = MVCoordSys.mvCSStyle.LINEAR;
        private MVCoordSys.mvCSStyle yStyle = MVCoordSys.mvCSStyle.LINEAR;

        public void setTrafo(double[,] trafo)
        {
            this.trafo = trafo;
        }

        public void setScale(double[] globFactors)
        {
            scale = globFactors;
        }

        public void setScaleType(MVCoordSys.mvCSStyle xStyle, MVCoordSys.mvCSStyle yStyle)
        {
            this.xStyle = xStyle;
            this.yStyle = yStyle;
        }

        /// <summary>
        /// Maps real[0..1] to screen[0..1]. A logarithmic axis takes log10 of the value first; a
        /// value of zero or below has no logarithm and gives NaN, which isScreenPoint rejects.
        /// </summary>
        public void realToScreen(double[] real, float[] screen)
        {
            double x = (xStyle == MVCoordSys.mvCSStyle.LOGARITHM) ? log10(real[0]) : real[0];
            double y = (yStyle == MVCoordSys.mvCSStyle.LOGARITHM) ? log10(real[1]) : real[1];

            screen[0] = (float)(trafo[0, 0] * x + trafo[0, 1] * y + trafo[0, 3]);
            screen[1] = (float)(trafo[1, 0] * x + trafo[1, 1] * y + trafo[1, 3]);
        }

        private static double log10(double v)
        {
            return (v > 0) ? System.Math.Log10(v) : double.NaN;
        }
    }
}
