using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelvaVel
{
    /// <summary>
    /// The numeric and symbolic options of a model (Datei -> Einstellungen). Every model has its
    /// own options and saves them with its data; the options of the model shown in the main window
    /// are the process-wide main option element. new MCOptions() gives the defaults, and all of
    /// them lie within the ranges the options dialog accepts.
    /// </summary>
    public class MCOptions
    {
        public enum MCPrecision { DISPLAY, HIGH }
        public enum MCNumericDecision { ALLWAYS_SYMBOLIC, NUMERIC_IN_EVAL }
        /// <summary>
        /// Result of MCExpression.isValidName; NONE (0) is a valid name.
        /// </summary>
        public enum MCCheckIdentifierError { NONE = 0, EMPTY, INVALID_CHARACTERS, RESERVED_NAME }
        /// <summary>
        /// The flags of MCExpression.isValidName, passed as int: KEYWORDS (16) refuses the names
        /// of the language's constants and functions.
        /// </summary>
        [Flags]
        public enum MCForbiddenNames { KEYWORDS = 16 }

        private static MCOptions mainOptionElement = null;
        private static readonly MCOptions defaultOptions = new MCOptions();
        /// <summary>
        /// All option fields; copy, comparison and file IO run over them.
        /// </summary>
        private static readonly FieldInfo[] optionFields = typeof(MCOptions).GetFields(BindingFlags.Public | BindingFlags.Instance);

        public IFormatProvider cultureProvider = CultureInfo.InvariantCulture;
        // Anzeige und Darstellung
        public string precisionDisplayNr = "8";
        public string precisionDisplayNrComplex = "4";
        public MCScalar.MCScalarComplexFormat mcComplexFormat = MCScalar.MCScalarComplexFormat.CARTESIAN;
        // Nulltoleranzen für Matrizen
        public double toleranceForInverseCalculation = 1e-12;
        public double toleranceForSolver = 1e-12;
        public double toleranceForDeterminant = 1e-12;
        // Numerische Algorithmen
        public MCMat.MCMatSolveAlg algInverse = MCMat.MCMatSolveAlg.SOLVE_TYPE_GJP;
        public MCMat.MCMatSolveAlg algSolver = MCMat.MCMatSolveAlg.SOLVE_TYPE_GJP;
        // Symbolische und numerische Berechnungen
        public double toleranceForSymbolic = 1e-12;
        public string precisionHighInternalCalcNr = "16";
        public string precisionHighInternalCalcNrComplex = "8";
        // Iterative Lösungsverfahren
        public int iterativeSteps = 100;
        public double iterativeDeltaPercentage = 1e-6;
        public double iterativeRelaxationFactor = 1.0;
        // Eigenwerte und Eigenvektoren
        public double toleranceForQREigenvalues = 1e-10;
        public int qrSteps = 100;
        public double qrDeltaPercentage = 1e-6;
        public double toleranceForPolynomEvs = 1e-10;
        public int maxPolynomEvsSteps = 100;
        public double eigenvaluesGanzzahlTolerance = 1e-9;
        public double eigenvaluesDifferencePercentage = 1e-6;
        public double toleranceForEigenvectorsGJP = 1e-9;
        public double toleranceForEigenvectorsPseudoInv = 1e-9;
        public double toleranceForEigenvectorsIsNullvector = 1e-9;
        public double toleranceForEigenvectorsLinearIndependence = 1e-9;
        // Nullstellensuche
        public MCZeroDetection.MCDetectionMethod numZeroDetectionMethod = MCZeroDetection.MCDetectionMethod.NEWTON;
        public int numZeroDetectionMaxSteps = 100;
        public double numZeroDetectionDeltaPercentage = 1e-6;
        public double numZeroDetectionTolerance = 1e-12;
        // Produkte
        public int productNumericMaxStepsIfInfinity = 1000;
        public int productNumericMaxStepsIfLimited = 1000;
        public bool productExpandIfInfinity = false;
        public bool productExpandIfLimited = true;
        public int productExpandNrOfStepsIfInfinity = 10;
        public int productExpandNrOfStepsThreshold = 20;
        // Summen
        public int sumNumericMaxStepsIfInfinity = 1000;
        public int sumNumericMaxStepsIfLimited = 1000;
        public bool sumExpandIfInfinity = false;
        public bool sumExpandIfLimited = true;
        public int sumExpandNrOfStepsIfInfinity = 10;
        public int sumExpandNrOfStepsThreshold = 20;
        // Numerisches Differenzieren
        public double numericDiff_h_value = 1e-5;
        public double numericDiff_k_value = 1e-5;
        public MCNumericDecision numericDiff_applyNumericIn_eval = MCNumericDecision.ALLWAYS_SYMBOLIC;
        // Numerische Integration
        public MCIntegrationParameters.MCIntegrationMethod numericIntegrationMethod = MCIntegrationParameters.MCIntegrationMethod.Romberg;
        public int numericIntegrationIntervals = 64;
        public double numericIntegrationPrecision = 1e-3;
        public int numericIntegration_adaptiveMaxDepth = 10;
        // Laden von Dateien
        public bool replaceElementsAtLoad = false;
        // Weitere Optionen
        public double equationMinPrecisionForReducing = 1e-9;
        public bool ggT_isActive = true;
        public int ggT_maxShiftOfDigits = 4;
        public double factorialStartOfStirling = 170;

        /// <summary>
        /// The options of the model in the main window; null resets to the defaults.
        /// </summary>
        public static void setMainOptionElement(MCOptions mcOptions)
        {
            mainOptionElement = mcOptions;
        }
        public static MCOptions getMainOptionElement()
        {
            return mainOptionElement ?? defaultOptions;
        }

        /// <summary>
        /// A .NET format string for double.ToString with the number of digits of precision p.
        /// </summary>
        public string getPrecisionDisplayFormat(MCPrecision p)
        {
            return "G" + (p == MCPrecision.HIGH ? precisionHighInternalCalcNr : precisionDisplayNr);
        }

        public MCOptions getCopy()
        {
            MCOptions copy = new MCOptions();
            this.copyTo(copy);
            return copy;
        }
        public void copyTo(MCOptions dest)
        {
            foreach (FieldInfo field in optionFields) field.SetValue(dest, field.GetValue(this));
        }
        public bool isDifferentFrom(MCOptions other)
        {
            return optionFields.Any(field => !Equals(field.GetValue(this), field.GetValue(other)));
        }

        /// <summary>
        /// Each option is written as name and value text, up to an empty name. Reading takes the
        /// options it knows and keeps the defaults of those missing.
        /// </summary>
        public void writeToFile(BinaryWriter bw)
        {
            foreach (FieldInfo field in optionFields.Where(x => x.FieldType != typeof(IFormatProvider)))
            {
                object value = field.GetValue(this);
                bw.Write(field.Name);
                bw.Write(Convert.ToString(field.FieldType.IsEnum ? Convert.ToInt32(value) : value, CultureInfo.InvariantCulture));
            }
            bw.Write(string.Empty);
        }
        public bool readFromFile(BinaryReader br)
        {
            for (string fieldName = br.ReadString(); fieldName.Length > 0; fieldName = br.ReadString())
            {
                string valueStr = br.ReadString();
                FieldInfo field = Array.Find(optionFields, x => x.Name == fieldName);
                if (field == null) continue;
                Type t = field.FieldType;
                field.SetValue(this, t.IsEnum ? Enum.ToObject(t, int.Parse(valueStr, CultureInfo.InvariantCulture)) :
                    Convert.ChangeType(valueStr, t, CultureInfo.InvariantCulture));
            }
            return true;
        }
    }
}
