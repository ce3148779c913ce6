using System.IO;

namespace SelvaVel
{
    /// <summary>
    /// One column of a dataset: the function or scalar it is computed from, whether its real or
    /// imaginary part is taken, and the computed values.
    /// </summary>
    public class MCDatasetColumn
    {
        public enum MCDataColReOrImType { REAL, IMAGINARY }

        public bool active;
        public string fctOrScalarName;
        public MCDataColReOrImType reOrImType;
        public bool isComplex;
        public double[] d_value;

        public MCDatasetColumn()
        {
            this.active = false;
            this.fctOrScalarName = string.Empty;
            this.reOrImType = MCDataColReOrImType.REAL;
            this.isComplex = false;
            this.d_value = null;
        }

        public void copyTo(MCDatasetColumn dest)
        {
            dest.active = this.active;
            dest.fctOrScalarName = this.fctOrScalarName;
            dest.reOrImType = this.reOrImType;
            dest.isComplex = this.isComplex;
            dest.d_value = (double[])this.d_value?.Clone();
        }

        /// <summary>
        /// The settings; computed values are not saved. A column with no function or scalar name
        /// (an imported series) also keeps its values, as nothing could compute them again.
        /// </summary>
        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(active);
            bw.Write(fctOrScalarName);
            bw.Write((int)reOrImType);
            if (fctOrScalarName.Length > 0) return;
            bw.Write(d_value?.Length ?? 0);
            foreach (double d in d_value ?? new double[0]) bw.Write(d);
        }
        public void readFromFile(BinaryReader br)
        {
            active = br.ReadBoolean();
            fctOrScalarName = br.ReadString();
            reOrImType = (MCDataColReOrImType)br.ReadInt32();
            if (fctOrScalarName.Length > 0) return;
            int n = br.ReadInt32();
            d_value = (n > 0) ? new double[n] : null;
            for (int i = 0; i < n; i++) d_value[i] = br.ReadDouble();
        }
    }
}
