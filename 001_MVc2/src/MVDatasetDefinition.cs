using System.IO;

namespace MVc2
{
    /// <summary>
    /// A data series read from a text file at every draw. Each line holds up to total_columns
    /// fields; omega_column is the parameter, x_column and y_column are Re w and Im w (all
    /// 1-based).
    /// </summary>
    public class MVDatasetDefinition
    {
        public string name = "";
        public string path = "";
        public bool visible = true;
        public int total_columns = 3;
        public int omega_column = 1;
        public int x_column = 2;
        public int y_column = 3;
        public MVPen mvPen = new MVPen();
        public MVLegend mvLegend = new MVLegend();

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(path);
            bw.Write(visible);
            bw.Write(total_columns);
            bw.Write(omega_column);
            bw.Write(x_column);
            bw.Write(y_column);
            mvPen.writeToFile(bw);
            mvLegend.writeToFile(bw);
        }

        public void readFromFile(BinaryReader br)
        {
            name = br.ReadString();
            path = br.ReadString();
            visible = br.ReadBoolean();
            total_columns = br.ReadInt32();
            omega_column = br.ReadInt32();
            x_column = br.ReadInt32();
            y_column = br.ReadInt32();
            mvPen.readFromFile(br);
            mvLegend.readFromFile(br);
        }
    }
}
