/*
 * Dialog that asks for a single name and registers it as a new coordinate system or
 * vector-analysis object of the kind chosen by the caller. The constructor takes the kind and the
 * caller's own lists, and sets the window title and label from that kind. On OK, the typed name is
 * prepared, validated and then added to or swapped into those same lists, so the caller sees the
 * result directly in its lists. A true DialogResult signals that the name was accepted, while
 * Cancel or Escape closes without changing anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelvaVel
{
    /// <summary>
    /// Interaction logic for MCWindowVADefUniversalName.xaml
    /// </summary>
    public partial class MCWindowVADefUniversalName : Window
    {
        /// <summary>
        /// References to the caller's lists, not copies; the OK handler edits the VA and
        /// coordinate-system lists in place.
        /// </summary>
        List<MCScalar> pOrgScalarList;
        List<MCMat> pOrgMatList;
        List<MCFct> pOrgFctList;
        List<VAElement> pOrgVAList;
        List<VACoordSys> pOrgCoordSysList;

        /// <summary>
        /// Indexed by the integer value of MCUniversalType, so the order must match the enum: entry
        /// 3 is the coordinate-system title, to match COORD_SYS = 3.
        /// </summary>
        static string[] purposeTitle =
            { "Name des Skalars", "Name der Matrix", "Name der Funktion",
              "Name des Koordinatensystems",
              "Name der Raumkurve","Name des Skalarfelds","Name des Vektorfelds",
              "Name des Ortsvektors","Name des Feldvektors" };

        /// <summary>
        /// Label texts indexed the same way as purposeTitle; both arrays hold nine entries for the
        /// nine enum values.
        /// </summary>
        static string[] typeNameForLabel =
            { "Skalar:", "Matrix:", "Funktion:",
              "Koord.-system:","Raumkurve:","Skalarfeld:","Vektorfeld:",
              "Ortsvektor:","Feldvektor:"};

        /// <summary>
        /// The integer values double as array indices into purposeTitle and typeNameForLabel, so
        /// they must stay contiguous from 0.
        /// </summary>
        public enum MCUniversalType
        {
            SCALAR = 0,
            MATRIX = 1,
            FUNCTION = 2,
            COORD_SYS = 3,
            SPACECURVE = 4,
            SCALARFIELD = 5,
            VECTORFIELD = 6,
            POSITIONVECTOR = 7,
            FIELDVECTOR = 8,
        }
        MCUniversalType mcUniversalType;

        
        /// <summary>
        /// pOCSList may be omitted, but a COORD_SYS dialog needs it, because OK then searches and
        /// adds to that list.
        /// </summary>
        public MCWindowVADefUniversalName(
            MCUniversalType uniType,
            List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL,
            List<VAElement> pOVAL,
            List<VACoordSys> pOCSList = null)
        {
            InitializeComponent();

            Uri uri = new Uri("pack://application:,,,/MCAna_Icon09.png",
                              System.UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(uri);

            mcUniversalType = uniType;

            // An enum value outside 0 to 8 would throw IndexOutOfRangeException here, while the
            // window is still being built.
            this.Title = purposeTitle[(int)mcUniversalType];
            labelTypeName.Content = typeNameForLabel[(int)mcUniversalType];

            // fillGreek is called once for capital and once for small letters on the name box.
            this.textBoxFctName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxFctName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);

            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;
            pOrgVAList = pOVAL;
            pOrgCoordSysList = pOCSList;
        }

        /// <summary>
        /// Returns false and shows the checker's message whenever isValidName reports any error
        /// code other than NONE.
        /// </summary>
        bool validationCheck(string name)
        {
            string errMsg = String.Empty;

            if (MCExpression.isValidName(name, ref errMsg) != MCOptions.MCCheckIdentifierError.NONE)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\n"+errMsg,
                                 "Fehler");
                return false;
            }
            return true;
        }

        string getDataItem()
        {
            return MCExpression.getPreparedNameString(this.textBoxFctName.Text);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            string name;

            try
            {
                name = getDataItem();

                if (validationCheck(name))
                {
                    // Looks up an existing VA element with exactly the same name; the
                    // kind-specific branches below use this result.
                    VAElement item = pOrgVAList.Find(
                                            (x) => String.Compare(x.name, name) == 0);

                    switch (mcUniversalType)
                    {
                        // Adds a user-defined system only if none with this name exists yet, then
                        // drops any VA element of the same name, so the name ends up belonging to
                        // the coordinate system.
                        case MCUniversalType.COORD_SYS:
                            if (pOrgCoordSysList.Find((x) => String.Compare(x.name, name) == 0) == null)
                                pOrgCoordSysList.Add(new VACoordSys_UserDefined(name));
                            if (item != null)
                                pOrgVAList.Remove(item);
                            break;
                        // If the name already belongs to another kind of element, that element is
                        // replaced; if it is already a space curve, nothing changes; if it is
                        // absent, a new one is added. The following cases use the same pattern for
                        // their own kinds.
                        case MCUniversalType.SPACECURVE:
                            if (item != null && !item.isSpaceCurve())
                            {
                                pOrgVAList.Remove(item);
                                pOrgVAList.Add(new VASpaceCurve(name));
                            }
                            else if (item == null)
                                pOrgVAList.Add(new VASpaceCurve(name));
                            break;
                        case MCUniversalType.SCALARFIELD:
                            if (item != null && !item.isScalarField())
                            {
                                pOrgVAList.Remove(item);
                                pOrgVAList.Add(new VAScalarField(name));
                            }
                            else if (item == null)
                                pOrgVAList.Add(new VAScalarField(name));
                            break;
                        case MCUniversalType.VECTORFIELD:
                            if (item != null && !item.isVectorField())
                            {
                                pOrgVAList.Remove(item);
                                pOrgVAList.Add(new VAVectorField(name));
                            }
                            else if (item == null)
                                pOrgVAList.Add(new VAVectorField(name));
                            break;
                        case MCUniversalType.POSITIONVECTOR:
                            if (item != null && !item.isPosVector())
                            {
                                pOrgVAList.Remove(item);
                                pOrgVAList.Add(new VAPosVector(name));
                            }
                            else if (item == null)
                                pOrgVAList.Add(new VAPosVector(name));
                            break;
                        case MCUniversalType.FIELDVECTOR:
                            if (item != null && !item.isFieldVector())
                            {
                                pOrgVAList.Remove(item);
                                pOrgVAList.Add(new VAFieldVector(name));
                            }
                            else if (item == null)
                                pOrgVAList.Add(new VAFieldVector(name));
                            break;
                        // SCALAR, MATRIX and FUNCTION have no branch and land here; the catch
                        // below turns the exception into an error message, and the dialog stays
                        // open.
                        default:
                            throw new Exception();
                    }

                    // Setting DialogResult before Close makes ShowDialog return true to the
                    // caller; Cancel leaves it unset, so ShowDialog then returns false.
                    DialogResult = true;
                    this.Close();
                }
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        /// <summary>
        /// F1 opens the help file at the "Definitionen" keyword, Escape acts as Cancel, and a
        /// Return with no modifier key acts as OK. The handlers are passed null event args, which
        /// they do not read.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm",
                    System.Windows.Forms.HelpNavigator.KeywordIndex, "Definitionen");
            else if (e.Key == Key.Escape)
                this.buttonCancel_Click(sender, null);
            else if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.None)
                this.buttonOk_Click(sender, null);
        }

    }
}
