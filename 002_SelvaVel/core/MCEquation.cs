using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// An equation fL = fR in the unknown xn, as MCExpressionEquation.solve takes it. The solver
    /// fills mcEquationList with the sub-equations, one per case of the solution path: each has
    /// the start equation, its conditions, steps, comments, solutions and return code. The lists of
    /// the equation itself stay empty but never null.
    /// </summary>
    public class MCEquation
    {
        public enum MCEquError { UNDEF, NONE, ALL_DATA_CALCULATED, ANY_SOLUTION, NO_SOLUTION, NO_CLOSED_FORM, EXCEPTION, CANCELLED_BY_USER }
        public enum MCEquPurpose { UNDEF }

        /// <summary>
        /// A remark on a sub-equation and what it means for the check of its solutions.
        /// </summary>
        public class MCEquComment
        {
            public enum MCConsequence { NONE, FL_FR_RESULT_PROBABLY_DIFFER, UNKNOWN_CORRECTNESS, PARTIALLY_CORRECT }

            public string commentStr;
            public MCConsequence mcConsequence;

            public MCEquComment(string commentStr, MCConsequence mcConsequence)
            {
                this.commentStr = commentStr;
                this.mcConsequence = mcConsequence;
            }
        }

        public MCScalar xn;
        public MCFct mcAbFct;
        public MCEquLRInfo fL;
        public MCEquLRInfo fR;
        public MCEquPurpose mcEquPurpose = MCEquPurpose.UNDEF;
        /// <summary>
        /// With side values the periodic solutions carry a whole-number side value each, named
        /// sideValueVarName and a number (k1, k2, ...), created as scalars in createdSideValueScalarList.
        /// </summary>
        public bool solveWithSideValues;
        public string sideValueVarName = string.Empty;

        public List<MCEquation> mcEquationList = new List<MCEquation>();
        public List<MCEquSolution> mcSolutions = new List<MCEquSolution>();
        public List<MCEquStepDescription> mcEquStepDescrList = new List<MCEquStepDescription>();
        public List<MCEquCondition> mcEquMainConditions = new List<MCEquCondition>();
        public List<MCEquComment> commentsList = new List<MCEquComment>();
        public List<MCScalar> createdSideValueScalarList = new List<MCScalar>();
        public string additionalRcString = string.Empty;
        public MCEquError rc = MCEquError.UNDEF;

        public int getNrOfAllSolutions() { return mcEquationList.Sum(x => x.mcSolutions.Count); }
        public int getNrOfTrueSolutions() { return mcEquationList.Sum(x => x.mcSolutions.Count(s => s.isTrueSolution(x))); }
        /// <summary>
        /// The sub-equations that hold for any xn (under their conditions).
        /// </summary>
        public int getNrOfAnySolutions() { return mcEquationList.Count(x => x.rc == MCEquError.ANY_SOLUTION); }

        public string getXnName() { return xn?.name ?? mcAbFct?.name ?? string.Empty; }
        /// <summary>
        /// True if a condition of a solution fails with the current values of the other symbols.
        /// </summary>
        public bool isNotCorrect() { return mcSolutions.Any(s => s.mcEquConditions.Any(c => c.ok == false)); }

        public string getRcToShow() { return getRcToShow(rc); }
        public static string getRcToShow(MCEquError rc)
        {
            switch (rc)
            {
                case MCEquError.NONE: return "Kein Fehler";
                case MCEquError.ALL_DATA_CALCULATED: return "Alle Daten berechnet";
                case MCEquError.ANY_SOLUTION: return "Beliebige Lösung";
                case MCEquError.NO_SOLUTION: return "Keine Lösung";
                case MCEquError.NO_CLOSED_FORM: return "Keine geschlossene Lösung gefunden";
                case MCEquError.EXCEPTION: return "Exception";
                case MCEquError.CANCELLED_BY_USER: return "Vom Benutzer abgebrochen";
                default: return "Nicht berechnet";
            }
        }
    }

    /// <summary>
    /// One side of an equation as text.
    /// </summary>
    public class MCEquLRInfo
    {
        public string fctStr;
        public MCEquLRInfo(string s) { fctStr = s; }
    }

    /// <summary>
    /// One solution: xn (its text and, where computable, its value), the conditions of its case
    /// evaluated at xn, and fxn_data, fL and fR computed at xn (null where not computable).
    /// </summary>
    public class MCEquSolution
    {
        public MCScalar xn;
        public List<MCEquCondition> mcEquConditions = new List<MCEquCondition>();
        public MCScalar[] fxn_data = new MCScalar[2];

        /// <summary>
        /// A solution of a solved sub-equation is true unless one of its conditions fails or the
        /// check fL - fR is off zero by more than the symbolic tolerance (relative to fL and fR).
        /// </summary>
        public bool isTrueSolution(MCEquation e)
        {
            if (e.rc != MCEquation.MCEquError.ALL_DATA_CALCULATED || mcEquConditions.Any(c => c.ok == false)) return false;
            if (fxn_data[0] == null || fxn_data[1] == null) return true;
            double scale = Math.Max(1.0, Math.Max(MCScalar.abs(fxn_data[0]), MCScalar.abs(fxn_data[1])));
            return MCScalar.abs(fxn_data[0] - fxn_data[1]) <= MCOptions.getMainOptionElement().toleranceForSymbolic * scale;
        }
    }

    /// <summary>
    /// A condition of a solution case; ok is true or false when it could be computed, else null.
    /// </summary>
    public class MCEquCondition
    {
        public MCInEquality mcInEquality;
        public bool? ok;

        public MCEquCondition(MCInEquality mcInEquality, bool? ok = null)
        {
            this.mcInEquality = mcInEquality;
            this.ok = ok;
        }
    }

    /// <summary>
    /// The relation lhs op rhs with op one of &lt;, ≤, &gt;, ≥, ≠, =.
    /// </summary>
    public class MCInEquality
    {
        internal readonly MCExprNode lhs, rhs;
        internal readonly string op;

        internal MCInEquality(MCExprNode lhs, string op, MCExprNode rhs)
        {
            this.lhs = lhs;
            this.op = op;
            this.rhs = rhs;
        }

        public string getInEqualityString(int maxLen) { return MCExpression.limitedOnEPSL(lhs + " " + op + " " + rhs, maxLen); }
    }

    /// <summary>
    /// One step of the solution path and the equation fL = fR after it.
    /// </summary>
    public class MCEquStepDescription
    {
        public MCExpressionEquation.MCEquStep mcEquStep;
        public MCEquLRInfo fL;
        public MCEquLRInfo fR;
    }
}
