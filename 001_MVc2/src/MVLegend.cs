using System.IO;

namespace MVc2
{
    /// <summary>
    /// Legend entry of a function, dataset or mapping. Entries are sorted by position.
    /// </summary>
    public class MVLegend
    {
        public bool active = true;
        public int position = 0;
        public string text = "";

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(active);
            bw.Write(position);
            bw.Write(text);
        }

        public void readFromFile(BinaryReader br)
        {
            active = br.ReadBoolean();
            position = br.ReadInt32();
            text = br.ReadString();
        }
    }
}
