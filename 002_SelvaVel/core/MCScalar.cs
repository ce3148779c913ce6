using System;
using System.Globalization;
using System.IO;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// A named real or complex number. str_value keeps the expression the value came from (for a
    /// draft it is the only content); d_value holds a real value, z_value a complex one, and
    /// valueType says which of the two is valid. Two scalars are equal when their names are equal,
    /// so a list entry can be found or removed with a name-only probe.
    /// </summary>
    public partial class MCScalar
    {
        public enum MCScalarType { CONSTANT, VARIABLE, INTERMEDIATE, RAW_NUMBER, DRAFT }
        public enum MCScalarValueType { REAL, COMPLEX }
        public enum MCScalarComplexFormat { CARTESIAN, POLAR }

        public string name;
        public double d_value;
        public Complex z_value;
        public string str_value;
        public MCScalarType scalarType;
        public MCScalarValueType valueType;
        public bool substituteFlag;

        public MCScalar() : this(string.Empty, 0.0, MCScalarType.INTERMEDIATE) { }
        public MCScalar(double value) : this(string.Empty, value, MCScalarType.INTERMEDIATE) { }
        public MCScalar(string name) : this(name, 0.0, MCScalarType.INTERMEDIATE) { }
        public MCScalar(string name, MCScalarType scalarType) : this(name, 0.0, scalarType) { }
        public MCScalar(string name, MCScalarType scalarType, MCScalarValueType valueType) : this(name, 0.0, scalarType)
        {
            this.valueType = valueType;
        }
        public MCScalar(string name, string strValue) : this(name, 0.0, MCScalarType.INTERMEDIATE)
        {
            this.str_value = strValue;
        }
        public MCScalar(string name, double value, MCScalarType scalarType)
        {
            this.name = name;
            this.d_value = value;
            this.z_value = new Complex(value, 0.0);
            this.str_value = string.Empty;
            this.scalarType = scalarType;
            this.valueType = MCScalarValueType.REAL;
            this.substituteFlag = false;
        }
        public MCScalar(MCScalar other)
        {
            other.copyTo(this);
        }
        /// <summary>
        /// A copy of value under another name.
        /// </summary>
        public MCScalar(string name, MCScalar value) : this(value)
        {
            this.name = name;
        }

        public MCScalar getCopy()
        {
            return new MCScalar(this);
        }
        public void copyTo(MCScalar dest)
        {
            dest.name = this.name;
            dest.str_value = this.str_value;
            dest.scalarType = this.scalarType;
            dest.substituteFlag = this.substituteFlag;
            dest.getNumericValueFrom(this);
        }
        /// <summary>
        /// Takes over the numeric value only; name, expression and type stay.
        /// </summary>
        public void getNumericValueFrom(MCScalar src)
        {
            this.d_value = src.d_value;
            this.z_value = src.z_value;
            this.valueType = src.valueType;
        }

        public bool isReal() { return valueType == MCScalarValueType.REAL; }
        public bool isComplex() { return valueType == MCScalarValueType.COMPLEX; }
        /// <summary>
        /// True when the defining expression is more than a plain number.
        /// </summary>
        public bool isSymbolic()
        {
            return !string.IsNullOrEmpty(str_value) && !double.TryParse(str_value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        internal Complex getComplexValue()
        {
            return isComplex() ? z_value : new Complex(d_value, 0.0);
        }
        private static MCScalar fromComplex(Complex z, bool complex)
        {
            MCScalar s = new MCScalar(z.Real);
            if (complex)
            {
                s.valueType = MCScalarValueType.COMPLEX;
                s.z_value = z;
            }
            return s;
        }

        public static double abs(MCScalar s) { return Complex.Abs(s.getComplexValue()); }
        public static double Re(MCScalar s) { return s.getComplexValue().Real; }
        public static double Im(MCScalar s) { return s.getComplexValue().Imaginary; }
        public static MCScalar conjugate(MCScalar s)
        {
            MCScalar c = s.getCopy();
            c.z_value = Complex.Conjugate(s.z_value);
            return c;
        }
        public static MCScalar operator +(MCScalar a, MCScalar b)
        {
            return fromComplex(a.getComplexValue() + b.getComplexValue(), a.isComplex() || b.isComplex());
        }
        public static MCScalar operator -(MCScalar a, MCScalar b)
        {
            return fromComplex(a.getComplexValue() - b.getComplexValue(), a.isComplex() || b.isComplex());
        }
        public static MCScalar operator *(MCScalar a, MCScalar b)
        {
            return fromComplex(a.getComplexValue() * b.getComplexValue(), a.isComplex() || b.isComplex());
        }

        /// <summary>
        /// True if symbolic processing replaces the scalar by its value (substituteFlag), so it
        /// can't serve as a variable.
        /// </summary>
        public bool isFixValue() { return substituteFlag; }
        /// <summary>
        /// Makes the scalar a variable that symbolic processing keeps by name.
        /// </summary>
        public void setToUsableVariable()
        {
            substituteFlag = false;
            scalarType = MCScalarType.VARIABLE;
        }

        /// <summary>
        /// Rounds the real and the imaginary part each to the nearest integer when it lies within tol of it.
        /// </summary>
        public void alterGanzzahlWithTolerance(double tol)
        {
            Complex z = getComplexValue();
            double re = Math.Abs(z.Real - Math.Round(z.Real)) <= tol ? Math.Round(z.Real) : z.Real;
            double im = Math.Abs(z.Imaginary - Math.Round(z.Imaginary)) <= tol ? Math.Round(z.Imaginary) : z.Imaginary;
            this.d_value = re;
            this.z_value = new Complex(re, im);
        }

        /// <summary>
        /// The value as display text: the expression when symbolic is set and there is one, else the
        /// number in precision p and, for a complex value, in the complex format of the options.
        /// </summary>
        public string getValueAsStringToShow(MCOptions.MCPrecision p = MCOptions.MCPrecision.DISPLAY, bool symbolic = false)
        {
            if (symbolic && !string.IsNullOrEmpty(str_value)) return str_value;
            return getNumberString(p, MCOptions.getMainOptionElement().mcComplexFormat == MCScalarComplexFormat.POLAR);
        }
        /// <summary>
        /// Like getValueAsStringToShow, but always in a form the evaluator reads again: '.' as
        /// decimal point, a complex value as "re+im*i".
        /// </summary>
        public string getValueAsReadableString(MCOptions.MCPrecision p, bool symbolic)
        {
            if (symbolic && !string.IsNullOrEmpty(str_value)) return str_value;
            return getNumberString(p, false);
        }
        /// <summary>
        /// The defining expression, or the value as readable text when there is none.
        /// </summary>
        public string getStringValue(MCOptions.MCPrecision p)
        {
            return getValueAsReadableString(p, true);
        }
        private string getNumberString(MCOptions.MCPrecision p, bool polar)
        {
            MCOptions opt = MCOptions.getMainOptionElement();
            if (isReal()) return d_value.ToString(opt.getPrecisionDisplayFormat(p), CultureInfo.InvariantCulture);

            string fmt = "G" + (p == MCOptions.MCPrecision.HIGH ? opt.precisionHighInternalCalcNrComplex : opt.precisionDisplayNrComplex);
            if (polar)
            {
                return Complex.Abs(z_value).ToString(fmt, CultureInfo.InvariantCulture) + "*exp(" + z_value.Phase.ToString(fmt, CultureInfo.InvariantCulture) + "*i)";
            }
            return z_value.Real.ToString(fmt, CultureInfo.InvariantCulture) + (z_value.Imaginary < 0 ? "-" : "+") +
                Math.Abs(z_value.Imaginary).ToString(fmt, CultureInfo.InvariantCulture) + "*i";
        }

        /// <summary>
        /// Renames every whole-identifier occurrence of from in the defining expression; the
        /// scalar's own name stays. Returns the number of replacements.
        /// </summary>
        public int exchangeSymbolFromTo(string from, string to)
        {
            return MCVarious.exchangeIdentifier(ref str_value, from, to);
        }

        public void writeToFile(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write((int)scalarType);
            bw.Write((int)valueType);
            bw.Write(d_value);
            bw.Write(z_value.Real);
            bw.Write(z_value.Imaginary);
            bw.Write(str_value);
            bw.Write(substituteFlag);
        }
        public bool readFromFile(BinaryReader br)
        {
            name = br.ReadString();
            scalarType = (MCScalarType)br.ReadInt32();
            valueType = (MCScalarValueType)br.ReadInt32();
            d_value = br.ReadDouble();
            z_value = new Complex(br.ReadDouble(), br.ReadDouble());
            str_value = br.ReadString();
            substituteFlag = br.ReadBoolean();
            return Enum.IsDefined(scalarType) && Enum.IsDefined(valueType);
        }

        public override bool Equals(object obj)
        {
            return obj is MCScalar other && string.CompareOrdinal(name, other.name) == 0;
        }
        public override int GetHashCode()
        {
            return (name ?? string.Empty).GetHashCode();
        }
    }
}
