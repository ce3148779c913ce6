using System.IO;

namespace MVc2
{
    /// <summary>
    /// A conformal mapping w = f(z), given as an expression in z. It is drawn as the images of the
    /// lines re = const. (pen mvPenUConst) and im = const. (pen mvPenVConst); in POLAR notation re
    /// and im are the radius r and the angle phi in radians.
    /// </summary>
    public class MVMapDefinition
    {
        public enum mvMapNotation
        {
            CARTESIAN,
            POLAR,
        }

        public string name = "";
        public string expression = "";
        public bool visible = true;
        public mvMapNotation notation = mvMapNotation.CARTESIAN;
        public MVMapRange re = new MVMapRange();
        public MVMapRange im = new MVMapRange();
        public MVPen mvPenUConst = new MVPen();
        public MVPen mvPenVConst = new MVPen { color = "Red" };
        public MVLegend mvLegend = new MVLegend();

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(expression);
            bw.Write(visible);
            bw.Write((int)notation);
            re.writeToFile(bw);
            im.writeToFile(bw);
            mvPenUConst.writeToFile(bw);
            mvPenVConst.writeToFile(bw);
            mvLegend.writeToFile(bw);
        }

        public void readFromFile(BinaryReader br)
        {
            name = br.ReadString();
            expression = br.ReadString();
            visible = br.ReadBoolean();
            notation = (mvMapNotation)br.ReadInt32();
            re.readFromFile(br);
            im.readFromFile(br);
            mvPenUConst.readFromFile(br);
            mvPenVConst.readFromFile(br);
            mvLegend.readFromFile(br);
        }
    }
}
