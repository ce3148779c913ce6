using System.IO;

namespace MVc2
{
    /// <summary>
    /// A named constant. Expressions refer to it by name, ignoring case.
    /// </summary>
    public class MVConstDefinition
    {
        public string name = "";
        public double value = 0.0;

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(value);
        }

        public void readFromFile(BinaryReader br)
        {
            name = br.ReadString();
            value = br.ReadDouble();
        }
    }
}
