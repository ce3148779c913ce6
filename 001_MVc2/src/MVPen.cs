/*
 * Holds a curve's drawing style and saves it as a fixed record of colour string, float width and
 * two int-coded enums, which readFromFile reads back in the same order.
 */
using System.Drawing.Drawing2D;
using System.IO;

namespace MVc2
{
    /// <summary>
    /// Drawing style of a curve: colour name (for Color.FromName), pen width, dash style and curve
    /// style.
    /// </summary>
    public class MVPen
    {
        /// <summary>
        /// Saved files store these members as their int values, so inserting or reordering members
        /// changes what older files mean.
        /// </summary>
        public enum MVCurveStyle
        {
            MVLINEAR,
            MVSTAIRS,
            MVBARS_VERTICAL,
            MVCROSSES,
            MVCIRCLES,
        }

        public string color = "Blue";
        public float width = 1.0f;
        public DashStyle dashStyle = DashStyle.Solid;
        public MVCurveStyle curveStyle = MVCurveStyle.MVLINEAR;

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(color);
            bw.Write(width);
            bw.Write((int)dashStyle);
            bw.Write((int)curveStyle);
        }

        public void readFromFile(BinaryReader br)
        {
            color = br.ReadString();
            width = br.ReadSingle();
            dashStyle = (DashStyle)br.ReadInt32();
            curveStyle = (MVCurveStyle)br.ReadInt32();
        }
    }
}
