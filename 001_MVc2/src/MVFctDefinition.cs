using System.IO;

namespace MVc2
{
    /// <summary>
    /// A complex function w(ω) of the real parameter ω, given as an expression in w (or ω) and
    /// sampled in steps intervals from xmin to xmax. xmin and xmax are the parameter range, not
    /// the plot range.
    /// </summary>
    public class MVFctDefinition
    {
        public string name = "";
        public string expression = "";
        public bool visible = true;
        public double xmin = 0.0;
        public double xmax = 10.0;
        public int steps = 100;
        public MVPen mvPen = new MVPen();
        public MVLegend mvLegend = new MVLegend();

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(expression);
            bw.Write(visible);
            bw.Write(xmin);
            bw.Write(xmax);
            bw.Write(steps);
            mvPen.writeToFile(bw);
            mvLegend.writeToFile(bw);
        }

        public void readFromFile(BinaryReader br)
        {
            name = br.ReadString();
            expression = br.ReadString();
            visible = br.ReadBoolean();
            xmin = br.ReadDouble();
            xmax = br.ReadDouble();
            steps = br.ReadInt32();
            mvPen.readFromFile(br);
            mvLegend.readFromFile(br);
        }
    }
}
