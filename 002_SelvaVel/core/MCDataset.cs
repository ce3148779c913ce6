using System.IO;

namespace SelvaVel
{
    /// <summary>
    /// A named data series ("Datenreihe"): column 0 runs over [x_min, x_max] in steps steps,
    /// linearly or logarithmically; columns 1 to 4 are computed from functions or scalars. Two
    /// datasets are equal when their names are equal. Datasets have a name space of their own.
    /// </summary>
    public class MCDataset
    {
        public enum MCDatasetScaleType { LINEAR, LOG }

        private const int Const_nrOfColumns = 5;
        private const int Const_maxNameLength = 24;

        public string name;
        public double x_min;
        public double x_max;
        public int steps;
        public MCDatasetScaleType scaleType;
        public MCDatasetColumn[] column;

        public MCDataset() : this(string.Empty) { }
        public MCDataset(string name)
        {
            this.name = name;
            this.x_min = 0.0;
            this.x_max = 1.0;
            this.steps = 50;
            this.scaleType = MCDatasetScaleType.LINEAR;
            this.column = new MCDatasetColumn[Const_nrOfColumns];
            for (int i = 0; i < Const_nrOfColumns; i++) this.column[i] = new MCDatasetColumn();
        }

        /// <summary>
        /// A name is a user symbol (MCExpression.isValidName; names of the language are allowed, as
        /// datasets have a name space of their own) of at most 24 characters. errMsg gets the
        /// reason of a refusal.
        /// </summary>
        public static bool isValidName(string name, ref string errMsg)
        {
            if (MCExpression.isValidName(name, ref errMsg, null, 0) != MCOptions.MCCheckIdentifierError.NONE) return false;
            if (name.Length > Const_maxNameLength)
            {
                errMsg += "- Der Bezeichner ist länger als " + Const_maxNameLength + " Zeichen!\r\n";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Allocates steps+1 values in every column, the inactive ones included.
        /// </summary>
        public void initializeColumnValues()
        {
            foreach (MCDatasetColumn col in column)
            {
                col.d_value = new double[steps + 1];
                col.isComplex = false;
            }
        }

        public MCDataset getCopy()
        {
            MCDataset copy = new MCDataset();
            this.copyTo(copy);
            return copy;
        }
        public void copyTo(MCDataset dest)
        {
            dest.name = this.name;
            dest.x_min = this.x_min;
            dest.x_max = this.x_max;
            dest.steps = this.steps;
            dest.scaleType = this.scaleType;
            dest.column = new MCDatasetColumn[column.Length];
            for (int i = 0; i < column.Length; i++)
            {
                dest.column[i] = new MCDatasetColumn();
                column[i].copyTo(dest.column[i]);
            }
        }

        /// <summary>
        /// Renames the function or scalar a column is computed from; returns the number of columns changed.
        /// </summary>
        public int exchangeSymbolFromTo(string from, string to)
        {
            int count = 0;
            foreach (MCDatasetColumn col in column)
            {
                if (string.CompareOrdinal(col.fctOrScalarName, from) == 0)
                {
                    col.fctOrScalarName = to;
                    count++;
                }
            }
            return count;
        }

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(x_min);
            bw.Write(x_max);
            bw.Write(steps);
            bw.Write((int)scaleType);
            bw.Write(column.Length);
            foreach (MCDatasetColumn col in column) col.writeToFile(bw);
        }
        public bool readFromFile(BinaryReader br)
        {
            name = br.ReadString();
            x_min = br.ReadDouble();
            x_max = br.ReadDouble();
            steps = br.ReadInt32();
            scaleType = (MCDatasetScaleType)br.ReadInt32();
            int count = br.ReadInt32();
            if (count < 0) return false;
            column = new MCDatasetColumn[count];
            for (int i = 0; i < count; i++)
            {
                column[i] = new MCDatasetColumn();
                column[i].readFromFile(br);
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is MCDataset other && string.CompareOrdinal(name, other.name) == 0;
        }
        public override int GetHashCode()
        {
            return (name ?? string.Empty).GetHashCode();
        }
    }
}
