using System.Collections.Generic;
using System.IO;

namespace SelvaVel
{
    /// <summary>
    /// A named function: its defining expression fctStr, the target under which its result is
    /// stored, and the last result (mcFctType tells which of the result fields is valid). An
    /// abstract function is known only by its name and its variables (dependencyStr) and may carry
    /// value guidelines. Two functions are equal when their names are equal.
    /// </summary>
    public partial class MCFct
    {
        /// <summary>
        /// IS_NOT_ABSTRACT, written by the function dialog, and DO_SUBSTITUTE, read by the operation
        /// windows, name the same value.
        /// </summary>
        public enum MCFctAbstract { DO_SUBSTITUTE = 0, IS_NOT_ABSTRACT = DO_SUBSTITUTE, IS_ABSTRACT = 1 }
        public enum MCFctType { FUNCTION, SCALAR, MATRIX }

        public string name;
        public string fctStr;
        public string targetName;
        public string dependencyStr;
        public MCFctAbstract mcFctAbstract;
        public MCFctType mcFctType;
        public MCScalar mcScalar_result;
        public MCMat mcMat_result;
        public string mcFctStr_result;
        /// <summary>
        /// Null until the first guideline is set.
        /// </summary>
        public List<MCFctDerGuide> mcFctDerGuideList;

        public MCFct() : this(string.Empty, string.Empty) { }
        public MCFct(string name) : this(name, string.Empty) { }
        public MCFct(string name, string fctStr)
        {
            this.name = name;
            this.fctStr = fctStr;
            this.targetName = string.Empty;
            this.dependencyStr = string.Empty;
            this.mcFctAbstract = MCFctAbstract.DO_SUBSTITUTE;
            this.mcFctType = MCFctType.FUNCTION;
            this.mcScalar_result = new MCScalar();
            this.mcMat_result = new MCMat();
            this.mcFctStr_result = string.Empty;
            this.mcFctDerGuideList = null;
        }

        public bool hasTarget()
        {
            return !string.IsNullOrEmpty(targetName);
        }

        public MCFct getCopy()
        {
            MCFct copy = new MCFct();
            this.copyTo(copy);
            return copy;
        }
        public void copyTo(MCFct dest)
        {
            dest.name = this.name;
            dest.fctStr = this.fctStr;
            dest.targetName = this.targetName;
            dest.dependencyStr = this.dependencyStr;
            dest.mcFctAbstract = this.mcFctAbstract;
            dest.mcFctType = this.mcFctType;
            dest.mcScalar_result = this.mcScalar_result?.getCopy();
            dest.mcMat_result = this.mcMat_result?.getCopy();
            dest.mcFctStr_result = this.mcFctStr_result;
            dest.mcFctDerGuideList = this.mcFctDerGuideList?.ConvertAll(x => { MCFctDerGuide g = new MCFctDerGuide(); x.copyTo(g); return g; });
        }

        /// <summary>
        /// Renames the identifier in the definition, the target, the variables and the value
        /// guidelines; the function's own name stays. Returns the number of replacements.
        /// </summary>
        public int exchangeSymbolFromTo(string from, string to)
        {
            int count = MCVarious.exchangeIdentifier(ref fctStr, from, to) + MCVarious.exchangeIdentifier(ref targetName, from, to) +
                MCVarious.exchangeIdentifier(ref dependencyStr, from, to);
            if (mcFctDerGuideList != null)
            {
                foreach (MCFctDerGuide guide in mcFctDerGuideList)
                {
                    count += MCVarious.exchangeIdentifier(ref guide.dependencyStr, from, to) + MCVarious.exchangeIdentifier(ref guide.guideStr, from, to);
                }
            }
            return count;
        }

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(fctStr);
            bw.Write(targetName);
            bw.Write(dependencyStr);
            bw.Write((int)mcFctAbstract);
            bw.Write((int)mcFctType);
            (mcScalar_result ?? new MCScalar()).writeToFile(bw);
            (mcMat_result ?? new MCMat()).writeToFile(bw);
            bw.Write(mcFctStr_result);
            bw.Write(mcFctDerGuideList == null ? -1 : mcFctDerGuideList.Count);
            mcFctDerGuideList?.ForEach(x => x.writeToFile(bw));
        }
        public bool readFromFile(BinaryReader br)
        {
            name = br.ReadString();
            fctStr = br.ReadString();
            targetName = br.ReadString();
            dependencyStr = br.ReadString();
            mcFctAbstract = (MCFctAbstract)br.ReadInt32();
            mcFctType = (MCFctType)br.ReadInt32();
            bool ok = (mcScalar_result = new MCScalar()).readFromFile(br) & (mcMat_result = new MCMat()).readFromFile(br);
            mcFctStr_result = br.ReadString();
            int guideCount = br.ReadInt32();
            mcFctDerGuideList = guideCount < 0 ? null : new List<MCFctDerGuide>();
            for (int i = 0; i < guideCount; i++)
            {
                MCFctDerGuide guide = new MCFctDerGuide();
                guide.readFromFile(br);
                mcFctDerGuideList.Add(guide);
            }
            return ok;
        }

        public override bool Equals(object obj)
        {
            return obj is MCFct other && string.CompareOrdinal(name, other.name) == 0;
        }
        public override int GetHashCode()
        {
            return (name ?? string.Empty).GetHashCode();
        }
    }
}
