using System;
using System.IO;

namespace SelvaVel
{
    /// <summary>
    /// A named matrix of MCScalar elements, m[row, column], 0-based; a 3x1 (or 4x1) matrix may be
    /// flagged as 3D vector. Every element keeps its own expression and value. Two matrices are
    /// equal when their names are equal. The operations on matrices live in further parts of this
    /// class.
    /// </summary>
    public partial class MCMat
    {
        public enum MCMatValueType { REAL, COMPLEX, DRAFT }
        /// <summary>
        /// Result of every matrix operation. The windows read success and "cancelled" under several
        /// names; each group names one value. EXCEPTION must be -2 and the cancel value -3, which
        /// some windows use as numbers.
        /// </summary>
        public enum MCMatError
        {
            OK = 0, NONE = OK, NOERROR = OK, NO_ERR = OK,
            UNDEF = -1,
            EXCEPTION = -2,
            CANCELLED = -3, CANCELED = CANCELLED, CANCELLED_BY_USER = CANCELLED, OPERATION_CANCELED = CANCELLED,
            OPERATION_CANCELLED = CANCELLED, EXC_OPERATION_CANCELED = CANCELLED, TASK_CANCELED = CANCELLED, USER_CANCELED = CANCELLED,
            ERROR_UNKNOWN_METHOD = 1, ERROR_SINGULARITY, ERROR_ILL_CONDITIONED, ERROR_NOT_CONVERGENT_YET,
            ERROR_RESULT_APPARENTLY_FALSE, ERROR_IN_EIGENVALUEPROBLEM, ERROR_LIST_SIZE
        }
        /// <summary>
        /// The combo boxes cast their index to the algorithm enums, so the values are fixed.
        /// 7 to 9 are the iterative solvers (Jacobi, Gauss-Seidel, SOR).
        /// </summary>
        public enum MCMatSolveAlg
        {
            SOLVE_TYPE_G = 0, SOLVE_TYPE_GJ = 1, SOLVE_TYPE_GP = 2, SOLVE_TYPE_GJP = 3, SOLVE_TYPE_INVERSE = 4,
            SOLVE_TYPE_DET = 5, SOLVE_TYPE_LR = 6, SOLVE_TYPE_JACOBI = 7, SOLVE_TYPE_GAUSS_SEIDEL = 8, SOLVE_TYPE_SOR = 9,
            SOLVE_TYPE_SYMBOLIC_DET = 10
        }
        public enum MCMatDetAlg { DET_TYPE_AUTO = 0, DET_TYPE_RECURSIVE = 1, DET_TYPE_LR = 2, DET_TYPE_SYMBOLIC = 3 }
        public enum MCMatEigenvalueAlg { QR_ALG = 0, POLYNOM = 1, UNDEF = -1 }
        public enum MCMatEigenvectorAlg { FIRST_ALG_GJP = 0, SECOND_ALG_PSEUDOINVERSE = 1, UNDEF = -1 }

        public string name;
        public int rows;
        public int columns;
        public bool is3dVector;
        public MCScalar[,] m;

        public MCMat() : this(string.Empty, 0, 0) { }
        public MCMat(string name) : this(name, 0, 0) { }
        /// <summary>
        /// Every element starts as an empty scalar of value 0.
        /// </summary>
        public MCMat(string name, int rows, int columns, bool is3dVector = false)
        {
            this.name = name;
            this.rows = rows;
            this.columns = columns;
            this.is3dVector = is3dVector;
            this.m = new MCScalar[rows, columns];
            emptyFill(this);
        }
        public MCMat(MCMat other)
        {
            other.copyTo(this);
        }

        public static void emptyFill(MCMat mat)
        {
            for (int i = 0; i < mat.rows; i++)
                for (int k = 0; k < mat.columns; k++)
                    mat.m[i, k] = new MCScalar();
        }

        public MCMat getCopy()
        {
            return new MCMat(this);
        }
        public void copyTo(MCMat dest)
        {
            dest.name = this.name;
            dest.rows = this.rows;
            dest.columns = this.columns;
            dest.is3dVector = this.is3dVector;
            dest.m = new MCScalar[rows, columns];
            for (int i = 0; i < rows; i++)
                for (int k = 0; k < columns; k++)
                    dest.m[i, k] = this.m[i, k].getCopy();
        }
        /// <summary>
        /// Copies the overlapping top-left block of elements from src, so a resized matrix keeps its
        /// data. Size, name and flag stay.
        /// </summary>
        public void getSharedDataFrom(MCMat src)
        {
            for (int i = 0; i < Math.Min(rows, src.rows); i++)
                for (int k = 0; k < Math.Min(columns, src.columns); k++)
                    this.m[i, k] = src.m[i, k].getCopy();
        }
        /// <summary>
        /// Takes over the numeric values of src's elements; expressions and names stay.
        /// </summary>
        public void getNumericValuesFrom(MCMat src)
        {
            for (int i = 0; i < Math.Min(rows, src.rows); i++)
                for (int k = 0; k < Math.Min(columns, src.columns); k++)
                    this.m[i, k].getNumericValueFrom(src.m[i, k]);
        }

        /// <summary>
        /// DRAFT if any element is a draft, else COMPLEX if any element is complex, else REAL.
        /// </summary>
        public MCMatValueType getMatrixType()
        {
            MCMatValueType type = MCMatValueType.REAL;
            foreach (MCScalar element in m)
            {
                if (element.scalarType == MCScalar.MCScalarType.DRAFT) return MCMatValueType.DRAFT;
                if (element.isComplex()) type = MCMatValueType.COMPLEX;
            }
            return type;
        }
        public bool isVector() { return rows == 1 || columns == 1; }
        public bool isQuadratic() { return rows == columns; }

        /// <summary>
        /// Renames the identifier in every element's expression; returns the number of replacements.
        /// </summary>
        public int exchangeSymbolFromTo(string from, string to)
        {
            int count = 0;
            foreach (MCScalar element in m) count += element.exchangeSymbolFromTo(from, to);
            return count;
        }

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(rows);
            bw.Write(columns);
            bw.Write(is3dVector);
            for (int i = 0; i < rows; i++)
                for (int k = 0; k < columns; k++)
                    m[i, k].writeToFile(bw);
        }
        public bool readFromFile(BinaryReader br)
        {
            name = br.ReadString();
            rows = br.ReadInt32();
            columns = br.ReadInt32();
            is3dVector = br.ReadBoolean();
            if (rows < 0 || columns < 0) return false;
            m = new MCScalar[rows, columns];
            bool ok = true;
            for (int i = 0; i < rows; i++)
                for (int k = 0; k < columns; k++)
                    ok &= (m[i, k] = new MCScalar()).readFromFile(br);
            return ok;
        }

        public override bool Equals(object obj)
        {
            return obj is MCMat other && string.CompareOrdinal(name, other.name) == 0;
        }
        public override int GetHashCode()
        {
            return (name ?? string.Empty).GetHashCode();
        }
    }
}
