using System.IO;

namespace MVc2
{
    /// <summary>
    /// Global settings of a model: whether the legend is drawn, and with a frame.
    /// </summary>
    public class MVSettings
    {
        public bool legendVisible = true;
        public bool legendFrameDraw = true;

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(legendVisible);
            bw.Write(legendFrameDraw);
        }

        public void readFromFile(BinaryReader br)
        {
            legendVisible = br.ReadBoolean();
            legendFrameDraw = br.ReadBoolean();
        }
    }
}
