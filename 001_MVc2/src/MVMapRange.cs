using System.IO;

namespace MVc2
{
    /// <summary>
    /// Range of one input coordinate of a mapping (u or v, or r or phi in radians): gridSteps + 1
    /// lines are held at this coordinate, and each line of the other family is drawn in steps
    /// sub-steps across this range.
    /// </summary>
    public class MVMapRange
    {
        public double min = -1.0;
        public double max = 1.0;
        public int steps = 50;
        public int gridSteps = 10;

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(min);
            bw.Write(max);
            bw.Write(steps);
            bw.Write(gridSteps);
        }

        public void readFromFile(BinaryReader br)
        {
            min = br.ReadDouble();
            max = br.ReadDouble();
            steps = br.ReadInt32();
            gridSteps = br.ReadInt32();
        }
    }
}
