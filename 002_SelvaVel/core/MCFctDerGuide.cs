using System.IO;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// A value guideline ("Werte-Vorgabe") of an abstract function: the value guideStr of its
    /// derivative of grade gradeOfDerivative by the variables in dependencyStr. Two guidelines are
    /// equal when grade and variables (white space aside) are equal, so a changed value replaces
    /// the guideline it belongs to.
    /// </summary>
    public class MCFctDerGuide
    {
        public int gradeOfDerivative;
        public string dependencyStr;
        public string guideStr;
        public bool active;

        public MCFctDerGuide()
        {
            this.gradeOfDerivative = 0;
            this.dependencyStr = string.Empty;
            this.guideStr = string.Empty;
            this.active = true;
        }

        public void copyTo(MCFctDerGuide dest)
        {
            dest.gradeOfDerivative = this.gradeOfDerivative;
            dest.dependencyStr = this.dependencyStr;
            dest.guideStr = this.guideStr;
            dest.active = this.active;
        }

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(gradeOfDerivative);
            bw.Write(dependencyStr);
            bw.Write(guideStr);
            bw.Write(active);
        }
        public void readFromFile(BinaryReader br)
        {
            gradeOfDerivative = br.ReadInt32();
            dependencyStr = br.ReadString();
            guideStr = br.ReadString();
            active = br.ReadBoolean();
        }

        private string getVariablesKey()
        {
            return new string((dependencyStr ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
        public override bool Equals(object obj)
        {
            return obj is MCFctDerGuide other && gradeOfDerivative == other.gradeOfDerivative &&
                string.CompareOrdinal(getVariablesKey(), other.getVariablesKey()) == 0;
        }
        public override int GetHashCode()
        {
            return gradeOfDerivative ^ getVariablesKey().GetHashCode();
        }
    }
}
