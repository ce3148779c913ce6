using System.IO;

namespace SelvaVel
{
    /// <summary>
    /// The user settings of a model shown in the main window: symbolic evaluation on or off and
    /// the number of decimals the output keeps.
    /// </summary>
    public class MCSettings
    {
        public bool symbolic;
        public int digits;

        public MCSettings()
        {
            this.symbolic = false;
            this.digits = 6;
        }

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(symbolic);
            bw.Write(digits);
        }
        public bool readFromFile(BinaryReader br)
        {
            symbolic = br.ReadBoolean();
            digits = br.ReadInt32();
            return digits >= 0;
        }
    }
}
