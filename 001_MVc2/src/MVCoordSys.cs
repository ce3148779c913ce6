using System;
using System.IO;

namespace MVc2
{
    /// <summary>
    /// Coordinate system of the plot: plot type, ranges and scale of both axes, grid, origin x0
    /// (x0[0] is where the y axis crosses, x0[1] where the x axis crosses) and axis labels.
    /// </summary>
    public class MVCoordSys
    {
        public enum mvCSStyle
        {
            LINEAR,
            LOGARITHM,
        }

        /// <summary>
        /// ABSOLUTE_VALUE plots |w| over ω, ARGUMENT plots arg w over ω, PLOT plots Im w over Re w
        /// (locus), MAPPING draws the mappings.
        /// </summary>
        public enum mvCSType
        {
            ABSOLUTE_VALUE,
            ARGUMENT,
            PLOT,
            MAPPING,
        }

        /// <summary>
        /// Counting stops after this many grid lines, more than MVMainForm draws (400).
        /// </summary>
        private const int MVGRID_COUNT_STOP = 1000;

        public mvCSType csType = mvCSType.ABSOLUTE_VALUE;
        public mvCSStyle xStyle = mvCSStyle.LINEAR;
        public mvCSStyle yStyle = mvCSStyle.LINEAR;
        public bool yStyle_dB = false;

        public double xmin = -10.0;
        public double xmax = 10.0;
        public double ymin = -10.0;
        public double ymax = 10.0;

        public bool grid_LinesVisible = true;
        public double grid_xstart = -10.0;
        public double grid_xdelta = 2.0;
        public double grid_ystart = -10.0;
        public double grid_ydelta = 2.0;

        public double[] x0 = new double[2];

        public string labelx = "";
        public string labely = "";

        public double getNrOfGrid_xLines()
        {
            return countGridLines(grid_xstart, xmax, grid_xdelta, xStyle == mvCSStyle.LOGARITHM, false);
        }

        public double getNrOfGrid_yLines()
        {
            return countGridLines(grid_ystart, ymax, grid_ydelta, yStyle == mvCSStyle.LOGARITHM, yStyle_dB);
        }

        /// <summary>
        /// Runs the grid loop of the draw code (same end value, same step: delta on a linear axis,
        /// 1, 2, ..., 9, 10, 20, ... on a log axis, a factor of √10 in dB) and counts its lines. A
        /// loop that would never end (delta of zero or less, a log axis starting at zero) stops
        /// after MVGRID_COUNT_STOP lines, above the draw limit.
        /// </summary>
        private static double countGridLines(double start, double max, double delta, bool log, bool dB)
        {
            double last = log ? max * (1.0 + 1E-4) : max + 0.1 * delta;
            int n = 0;

            for (double t = start; t <= last && n <= MVGRID_COUNT_STOP; n++)
            {
                t = t + (log ? (dB ? t * MVMainForm.MVLOG10DB : Math.Pow(10.0, Math.Floor(Math.Log10(t * (1.0 + 1E-4))))) : delta);
            }
            return n;
        }

        /// <summary>
        /// Copies every setting of this coordinate system into target.
        /// </summary>
        public void copyTo(MVCoordSys target)
        {
            target.csType = csType;
            target.xStyle = xStyle;
            target.yStyle = yStyle;
            target.yStyle_dB = yStyle_dB;
            target.xmin = xmin;
            target.xmax = xmax;
            target.ymin = ymin;
            target.ymax = ymax;
            target.grid_LinesVisible = grid_LinesVisible;
            target.grid_xstart = grid_xstart;
            target.grid_xdelta = grid_xdelta;
            target.grid_ystart = grid_ystart;
            target.grid_ydelta = grid_ydelta;
            target.x0 = (double[])x0.Clone();
            target.labelx = labelx;
            target.labely = labely;
        }

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write((int)csType);
            bw.Write((int)xStyle);
            bw.Write((int)yStyle);
            bw.Write(yStyle_dB);
            bw.Write(xmin);
            bw.Write(xmax);
            bw.Write(ymin);
            bw.Write(ymax);
            bw.Write(grid_LinesVisible);
            bw.Write(grid_xstart);
            bw.Write(grid_xdelta);
            bw.Write(grid_ystart);
            bw.Write(grid_ydelta);
            bw.Write(x0[0]);
            bw.Write(x0[1]);
            bw.Write(labelx);
            bw.Write(labely);
        }

        public void readFromFile(BinaryReader br)
        {
            csType = (mvCSType)br.ReadInt32();
            xStyle = (mvCSStyle)br.ReadInt32();
            yStyle = (mvCSStyle)br.ReadInt32();
            yStyle_dB = br.ReadBoolean();
            xmin = br.ReadDouble();
            xmax = br.ReadDouble();
            ymin = br.ReadDouble();
            ymax = br.ReadDouble();
            grid_LinesVisible = br.ReadBoolean();
            grid_xstart = br.ReadDouble();
            grid_xdelta = br.ReadDouble();
            grid_ystart = br.ReadDouble();
            grid_ydelta = br.ReadDouble();
            x0 = new double[] { br.ReadDouble(), br.ReadDouble() };
            labelx = br.ReadString();
            labely = br.ReadString();
        }
    }
}
