/*
 * Runs a dialog that copies one named scalar, matrix, function, vector-analysis element or data
 * series under a new name. On opening it takes references to the model's five symbol lists and
 * fills private working lists with copies of them and of the global coordinate-system list. Each
 * copy in buttonDoCopy_Click is checked against these working lists and added only to them.
 * Nothing reaches the model until Apply or OK, which clear the model lists, refill them from the
 * working lists and write user-defined coordinate systems back into the global list by position.
 * The type combo box picks which working list fills the name combo box, and the name combo box
 * supplies the element to copy.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using System.Windows.Forms;

namespace SelvaVel
{
    public partial class MCWindowDefSymbolCopy : Window
    {
        /// <summary>
        /// The numeric values double as positions in symbolTypeStrArray and as the type combo box's
        /// SelectedIndex, so the enum and the array must stay in the same order; UNDEF (-1) maps to
        /// no selection.
        /// </summary>
        public enum MCListTypeIndex { UNDEF = -1, SCALAR = 0, MATRIX, FCT, VAELEMENT, DATASET }; //identisch zur ComboBox comboBoxScalarValueType
        /// <summary>
        /// Display captions for the type combo box, indexed by MCListTypeIndex; a new type needs an
        /// entry here at the matching position.
        /// </summary>
        string[] symbolTypeStrArray = { "Skalare", "Matrizen / Vektoren", "Funktionen", "VektorAnalysis-Elemente", "Datenreihen" };

        /// <summary>
        /// References to the model's own lists, not copies; Apply and OK clear and refill these
        /// same list objects, which is how the edits reach the model.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;
        private List<VAElement> pOrgVAList;
        private List<MCDataset> pOrgDatasetList;

        /// <summary>
        /// Working copies that the dialog edits; resetLocalLists rebuilds them from the model
        /// lists, and Cancel and OK empty them.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;
        private List<VAElement> localVAList;
        private List<MCDataset> localDatasetList;
        /// <summary>
        /// Copy of the global MCVarious.vaCoordSys_List in the same order, so index i here matches
        /// index i there, and new copies are only appended at the end; Apply and OK rely on that
        /// alignment.
        /// </summary>
        private List<VACoordSys> localCoordSysList;

        /// <summary>
        /// Set once Apply or OK has written to the model; Window_Closing turns it into a true
        /// DialogResult, and Cancel does not reset it.
        /// </summary>
        private bool dialogDataChanged;
        /// <summary>
        /// Raised when a copy has been made in the working lists since the last write-back; Apply
        /// and OK leave the model untouched while it is false.
        /// </summary>
        private bool actionDone;

        public MCWindowDefSymbolCopy(MCAnaModel mcAnaModel, string selectedName, MCListTypeIndex mcLTI)
        {
            InitializeComponent();

            //define the file-associated icon of the application
            Uri ux = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(ux);

            // The five lists are shared by reference with mcAnaModel; resetLocalLists tolerates
            // null ones, while Apply and OK call Clear on them and so expect them to exist.
            this.pOrgScalarList = mcAnaModel.mcScalarList;
            this.pOrgMatList = mcAnaModel.mcMatList;
            this.pOrgFctList = mcAnaModel.mcFctList;
            this.pOrgVAList = mcAnaModel.mcVAElementList;
            this.pOrgDatasetList = mcAnaModel.mcDatasetList;

            this.localScalarList = new List<MCScalar>();
            this.localMatList = new List<MCMat>();
            this.localFctList = new List<MCFct>();
            this.localVAList = new List<VAElement>();
            this.localDatasetList = new List<MCDataset>();
            this.localCoordSysList = new List<VACoordSys>();

            this.dialogDataChanged = false;
            this.actionDone = false;

            textBoxNewName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxNewName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            // The working lists are filled before the type is selected, because the type box's
            // selection handler refills the name box from them; the name is selected last, once
            // the name box holds the names of the chosen type.
            resetLocalLists();
            //initialize the comboBox:
            updateComboBox_symbolType(mcLTI);
            // Items are plain name strings, so selecting by string value matches only an entry of
            // the chosen type with exactly this text.
            comboBoxSymbolName.SelectedItem=selectedName;
        }

        /// <summary>
        /// Discards all unapplied work by clearing every working list and refilling it with getCopy
        /// results from the model lists, so the dialog restarts from the last state written to the
        /// model. A null model list leaves its working list empty. Coordinate systems come from the
        /// global MCVarious.vaCoordSys_List instead of the model and are copied in order, which
        /// keeps positions aligned with that list.
        /// </summary>
        private void resetLocalLists()
        {
            localScalarList.Clear();
            localMatList.Clear();
            localFctList.Clear();
            localVAList.Clear();
            localDatasetList.Clear();
            localCoordSysList.Clear();
            if (pOrgScalarList != null)
            {
                foreach (MCScalar scalar in pOrgScalarList)
                {
                    localScalarList.Add(scalar.getCopy());
                }
            }
            if (pOrgMatList != null)
            {
                foreach (MCMat mat in pOrgMatList)
                {
                    localMatList.Add(mat.getCopy());
                }
            }
            if (pOrgFctList != null)
            {
                foreach (MCFct fct in pOrgFctList)
                {
                    localFctList.Add(fct.getCopy());
                }
            }
            if (pOrgVAList != null)
            {
                foreach (VAElement vaElement in pOrgVAList)
                {
                    localVAList.Add(vaElement.getCopy());
                }
            }
            if (pOrgDatasetList != null)
            {
                foreach (MCDataset dataset in pOrgDatasetList)
                {
                    localDatasetList.Add(dataset.getCopy());
                }
            }
            // Unlike the model lists, the global coordinate-system list has no null check and is
            // expected to exist.
            foreach (VACoordSys vaCoordSys in MCVarious.vaCoordSys_List)
            {
                localCoordSysList.Add((VACoordSys)vaCoordSys.getCopy());
            }
        }

        /// <summary>
        /// Rebuilds the captions from symbolTypeStrArray and selects the given type; UNDEF becomes
        /// index -1, leaving no type selected.
        /// </summary>
        private void updateComboBox_symbolType(MCListTypeIndex mcListTypeIndex)
        {
            comboBoxSymbolType.Items.Clear();
            foreach (string symbolTypeStr in symbolTypeStrArray)
            {
                comboBoxSymbolType.Items.Add(symbolTypeStr);
            }
            comboBoxSymbolType.SelectedIndex = (int)mcListTypeIndex;
        }

        /// <summary>
        /// A SelectedIndex of -1 (nothing selected) yields UNDEF, which no branch of
        /// updateComboBox_symbolName or buttonDoCopy_Click handles, so those then list no names and
        /// copy nothing.
        /// </summary>
        private MCListTypeIndex getTypeIndex()
        {
            return (MCListTypeIndex)(comboBoxSymbolType.SelectedIndex);
        }

        private void setTypeIndex(MCListTypeIndex mcListTypeIndex)
        {
            comboBoxSymbolType.SelectedIndex = (int)mcListTypeIndex;
        }

        /// <summary>
        /// Fills the name box with the names from the working list of the given type, in list
        /// order, then selects nameToSelect or, when that is empty, the first entry. nameToSelect
        /// must not be null because its Length is read. Duplicate names appear as separate entries;
        /// buttonDoCopy_Click refuses to copy such a name.
        /// </summary>
        private void updateComboBox_symbolName(MCListTypeIndex mcListTypeIndex, string nameToSelect)
        {
            comboBoxSymbolName.Items.Clear();
            switch (mcListTypeIndex)
            {
                case MCListTypeIndex.SCALAR:
                    foreach (MCScalar scalar in localScalarList)
                    {
                        comboBoxSymbolName.Items.Add(scalar.name);
                    }
                    break;
                case MCListTypeIndex.MATRIX:
                    foreach (MCMat mat in localMatList)
                    {
                        comboBoxSymbolName.Items.Add(mat.name);
                    }
                    break;
                case MCListTypeIndex.FCT:
                    foreach (MCFct fct in localFctList)
                    {
                        comboBoxSymbolName.Items.Add(fct.name);
                    }
                    break;
                case MCListTypeIndex.VAELEMENT:
                    foreach (VAElement vaElement in localVAList)
                    {
                        comboBoxSymbolName.Items.Add(vaElement.name);
                    }
                    break;
                case MCListTypeIndex.DATASET:
                    foreach (MCDataset dataset in localDatasetList)
                    {
                        comboBoxSymbolName.Items.Add(dataset.name);
                    }
                    break;
                default:
                    break;
            }
            // Example: after copying "a" to "b" the caller passes "b", so the new element is shown
            // selected; the type-change handler passes String.Empty, so the first name of the new
            // type is selected.
            if (nameToSelect.Length > 0)
            {
                comboBoxSymbolName.SelectedItem = nameToSelect;
            }
            else
            {
                comboBoxSymbolName.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Runs when the user picks another type; it refills the names for that type and selects
        /// the first one, and any error is shown in a message box instead of escaping.
        /// </summary>
        private void comboBoxSymbolType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                updateComboBox_symbolName(getTypeIndex(), String.Empty);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                               "Message: [" + ex.Message + "]\r\n",
                                               "Exception!",
                                               MessageBoxButton.OKCancel,
                                               MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Copies the selected element into the working lists under the name the user typed. The
        /// type picks one of three branches: scalars, matrices and functions share one path, while
        /// vector-analysis elements and data series each have their own. Each branch checks that
        /// the source name occurs exactly once and that the new name is valid and unused, then
        /// appends a renamed copy and selects it. A failed check shows a message and returns with
        /// the working lists unchanged; the model lists are never touched here.
        /// </summary>
        private void buttonDoCopy_Click(object sender, RoutedEventArgs e)
        {
            MCListTypeIndex mcListTypeIndex = MCListTypeIndex.UNDEF;
            string prevName = String.Empty; 
            string newName = String.Empty;
            string strMsg = String.Empty;
            Int32 count = 0;

            try
            {
                mcListTypeIndex = getTypeIndex();
                // The source name is the text of the name combo box, i.e. the currently selected
                // name.
                prevName = comboBoxSymbolName.Text; 
                // newName is the prepared form of the typed text, and that form is what gets
                // validated and stored.
                newName = MCExpression.getPreparedNameString(textBoxNewName.Text);
                strMsg = String.Empty;

                // An unchanged name ends the handler silently. String.Compare without options is
                // case-sensitive and culture-aware, so "A" and "a" count as different names here
                // and in all name comparisons below.
                if (String.Compare(newName, prevName) == 0)
                {
                    return;
                }

                // *** now the kind of element can be deduced by looking from which list the element to copy originates:
                if ((mcListTypeIndex == MCListTypeIndex.SCALAR) ||
                    (mcListTypeIndex == MCListTypeIndex.MATRIX) ||
                    (mcListTypeIndex == MCListTypeIndex.FCT))
                {
                    count = 0;
                    if (mcListTypeIndex == MCListTypeIndex.SCALAR)
                    {
                        // Only the list of the selected type is searched for the source, and
                        // exactly one match is required; with duplicates, Find below would simply
                        // take the first.
                        count += localScalarList.Count(x => (String.Compare(x.name, prevName) == 0));
                    }
                    else if (mcListTypeIndex == MCListTypeIndex.MATRIX)
                    {

                        count += localMatList.Count(x => (String.Compare(x.name, prevName) == 0));
                    }
                    else if (mcListTypeIndex == MCListTypeIndex.FCT)
                    {
                        count += localFctList.Count(x => (String.Compare(x.name, prevName) == 0));
                    }

                    // Example: two scalars named "x" give count 2 and the message about multiple
                    // use; a name missing from the list, such as an empty selection, gives 0 and
                    // the not-found message. In both cases nothing is copied.
                    if (count != 1)
                    {
                        if (count > 1)
                        {
                            System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                           "Der ausgewählte zu kopierende Bezeichner [" + prevName + "] ist mehrfach, [" + count.ToString() + "] Mal, vergeben und kann nicht eindeutig kopiert werden!",
                                                           "Hinweis",
                                                           MessageBoxButton.OKCancel,
                                                           MessageBoxImage.Warning);
                        }
                        else if (count < 1)
                        {
                            System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                           "Der ausgewählte zu kopierende Bezeichner [" + prevName + "] kann nicht gefunden werden!",
                                                           "Hinweis",
                                                           MessageBoxButton.OKCancel,
                                                           MessageBoxImage.Warning);
                        }
                        return;
                    }

                    // The new name must pass the general identifier rules; strMsg receives the
                    // reason shown to the user.
                    if (MCExpression.isValidName(newName, ref strMsg) != MCOptions.MCCheckIdentifierError.NONE)
                    {
                        System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!" + " Der eingegebene Bezeichner [" + newName + "] entspricht nicht" +
                                                           " den Gültigkeitsvorgaben und ist nicht verwendbar:\r\n\n" + strMsg,
                                                       "Hinweis",
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Warning);
                        return;
                    }

                    // Scalars, matrices and functions share one name space, so the new name is
                    // checked against all three lists whatever the source type. Contains compares
                    // the probe object built from the name through the element type's equality, so
                    // a clash is found only as far as that equality compares names.
                    if (localScalarList.Contains(new MCScalar(newName)))
                    {
                        System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                       "Der eingegebene Bezeichner [" + newName + "] ist bereits für einen Skalar" +
                                                       " vergeben und kann nicht ein zweites Mal benutzt werden." +
                                                       " Der Vorgang kann nicht durchgeführt werden!",
                                                       "Hinweis",
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Warning);
                        return;
                    }

                    if (localMatList.Contains(new MCMat(newName)))
                    {
                        System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                       "Der eingegebene Bezeichner [" + newName + "] ist bereits für eine Matrix" +
                                                       " oder einen Vektor vergeben und kann nicht ein zweites Mal benutzt werden." +
                                                       " Der Vorgang kann nicht durchgeführt werden!",
                                                       "Hinweis",
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Warning);
                        return;
                    }

                    if (localFctList.Contains(new MCFct(newName)))
                    {
                        System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                       "Der eingegebene Bezeichner [" + newName + "] ist bereits für eine Funktion" +
                                                       " vergeben und kann nicht ein zweites Mal benutzt werden." +
                                                       " Der Vorgang kann nicht durchgeführt werden!",
                                                       "Hinweis",
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Warning);
                        return;
                    }

                    // actionDone is set here, before the validation check, so it stays true even
                    // when the copy below is rejected.
                    bool valueCheckSuccessful = false;
                    actionDone = true;
                    if (mcListTypeIndex == MCListTypeIndex.SCALAR)
                    {
                        // The copy is renamed before validationCheck, which receives all three
                        // working lists and so sees the element under its new name; only a copy
                        // that passes is appended.
                        MCScalar scalar = localScalarList.Find(x => (String.Compare(x.name, prevName) == 0));
                        if (scalar != null)
                        {
                            MCScalar copyOfElement = scalar.getCopy();
                            copyOfElement.name = newName;
                            valueCheckSuccessful = MCVarious.validationCheck(localScalarList, localMatList, localFctList, copyOfElement);
                            if (valueCheckSuccessful)
                            {
                                localScalarList.Add(copyOfElement);
                            }
                            scalar = copyOfElement;
                        }
                    }
                    else if (mcListTypeIndex == MCListTypeIndex.MATRIX)
                    {
                        MCMat mat = localMatList.Find(x => (String.Compare(x.name, prevName) == 0));
                        if (mat != null)
                        {
                            MCMat copyOfElement = mat.getCopy();
                            copyOfElement.name = newName;
                            valueCheckSuccessful = MCVarious.validationCheck(localScalarList, localMatList, localFctList, copyOfElement);
                            if (valueCheckSuccessful)
                            {
                                localMatList.Add(copyOfElement);
                            }
                            mat = copyOfElement;
                        }
                    }
                    else if (mcListTypeIndex == MCListTypeIndex.FCT)
                    {
                        MCFct fct = localFctList.Find(x => (String.Compare(x.name, prevName) == 0));
                        if (fct != null)
                        {
                            MCFct copyOfElement = fct.getCopy();
                            copyOfElement.name = newName;
                            valueCheckSuccessful = MCVarious.validationCheck(localScalarList, localMatList, localFctList, copyOfElement);
                            if (valueCheckSuccessful)
                            {
                                localFctList.Add(copyOfElement);
                            }
                            fct = copyOfElement;
                        }
                    }
                    // valueCheckSuccessful stays false both when validation fails and when the
                    // source is not found, so either case ends here with one error message.
                    if (!valueCheckSuccessful)
                    {
                        System.Windows.MessageBox.Show("Das Kopieren des Elements [" + prevName + "] nach [" + newName + "] lieferte einen Fehler!\r\n",
                                                       "Hinweis",
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Warning);
                        return;
                    }
                    // Refreshes the names so that the new copy is listed and selected.
                    updateComboBox_symbolName(mcListTypeIndex, newName);
                    System.Windows.MessageBox.Show("\r\n" + "Das Element [" + prevName + "] wurde nach [" + newName + "] kopiert!\r\n",
                                                   "Information!",
                                                   MessageBoxButton.OK,
                                                   MessageBoxImage.Information);
                }
                else if (mcListTypeIndex == MCListTypeIndex.VAELEMENT)
                {
                    // The source must occur exactly once in the working VA list, which can also
                    // hold coordinate systems, since Apply and OK put user-defined ones into the
                    // model's VA list.
                    count = 0;
                    count += localVAList.Count(x => (String.Compare(x.name, prevName) == 0));
                    if (count != 1)
                    {
                        if (count > 1)
                        {
                            System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                           "Der ausgewählte zu kopierende Bezeichner [" + prevName + "] ist mehrfach, [" + count.ToString() + "] Mal, als Element der Vektor-Analysis vergeben und kann nicht eindeutig kopiert werden!",
                                                           "Hinweis",
                                                           MessageBoxButton.OKCancel,
                                                           MessageBoxImage.Warning);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                           "Der ausgewählte zu kopierende Bezeichner [" + prevName + "] kann nicht als Element der Vektor-Analysis gefunden und daher auch nicht kopiert werden!",
                                                           "Hinweis",
                                                           MessageBoxButton.OKCancel,
                                                           MessageBoxImage.Warning);
                        }
                        return;
                    }

                    // Same identifier rules as for scalars, matrices and functions.
                    if (MCExpression.isValidName(newName, ref strMsg) != MCOptions.MCCheckIdentifierError.NONE)
                    {
                        System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!" + " Der eingegebene Bezeichner [" + newName + "] entspricht nicht" +
                                                           " den Gültigkeitsvorgaben und ist nicht verwendbar:\r\n\n" + strMsg,
                                                       "Hinweis",
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Warning);
                        return;
                    }

                    //check, if the element with the given new name exists:
                    foreach(VAElement vae in localVAList)
                    {
                        // Coordinate systems are skipped here because the next loop checks the
                        // name against localCoordSysList, which also contains the predefined
                        // systems of the global list.
                        if (vae.getVAElementType() != VAElement.VAElement_Type.COORD_SYS)
                        {
                            if (String.Compare(vae.name, newName) == 0)
                            {
                                System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                               "Der eingegebene Bezeichner [" + newName + "] ist bereits für ein Element der Vektor-Analysis" +
                                                               " vergeben und kann nicht ein zweites Mal benutzt werden." +
                                                               " Der Vorgang kann nicht durchgeführt werden!",
                                                               "Hinweis",
                                                               MessageBoxButton.OKCancel,
                                                               MessageBoxImage.Warning);
                                return;
                            }
                        }
                    }
                    //check, if the coordSys with the given new name exists:
                    foreach (VACoordSys vaCoordSys in localCoordSysList)
                    {
                        if (String.Compare(vaCoordSys.name, newName) == 0)
                        {
                            System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                           "Der eingegebene Bezeichner [" + newName + "] ist bereits für ein Koordinatensystem" +
                                                           " der Vektor-Analysis vergeben und kann nicht ein zweites Mal benutzt werden." +
                                                           " Der Vorgang kann nicht durchgeführt werden!",
                                                           "Hinweis",
                                                           MessageBoxButton.OKCancel,
                                                           MessageBoxImage.Warning);
                            return;
                        }
                    }

                    // The source is looked up among coordinate systems first: a user-defined one
                    // is copied into both localCoordSysList and localVAList, a predefined one is
                    // refused by clearing vaElement, and any other element is copied from
                    // localVAList.
                    VAElement vaElement = localCoordSysList.Find(x => (String.Compare(x.name, prevName) == 0));
                    if (vaElement != null)
                    {
                        // Predefined systems are not copied; the null routes the handler to the
                        // error message below.
                        if(((VACoordSys)vaElement).getVACoordSysType()!= VACoordSys.VACoordSys_Type.USER_DEFINED)
                        {
                            vaElement = null; // no copy of a vaCoordSys for predefined has been created, may not be considered at all!
                        }
                        else
                        {
                            actionDone = true; 
                            VACoordSys copyOfElement = (VACoordSys)vaElement.getCopy();
                            copyOfElement.name = newName;
                            // Appending at the end keeps existing positions aligned with the
                            // global list, so Apply and OK append this copy to the global list at
                            // the same index.
                            localCoordSysList.Add(copyOfElement);
                            localVAList.Add(copyOfElement); //VACoordSys is derived from VAElement, everything else would not make sense
                            vaElement = copyOfElement;
                        }
                    }
                    else
                    {
                        // Not a coordinate system: the element from the VA list is copied, and its
                        // type appears in the success message.
                        vaElement = localVAList.Find(x => (String.Compare(x.name, prevName) == 0));
                        if (vaElement != null)
                        {
                            actionDone = true; 
                            VAElement copyOfElement = vaElement.getCopy();
                            copyOfElement.name = newName;
                            localVAList.Add(copyOfElement);
                            vaElement = copyOfElement;
                        }
                    }
                    // Null here means the source was a predefined coordinate system or had no
                    // match in the lists searched.
                    if (vaElement == null)
                    {
                        System.Windows.MessageBox.Show("Das Kopieren des Elements [" + prevName + "] nach [" + newName + "] lieferte einen Fehler!\r\n",
                                                       "Hinweis",
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Warning);
                        return;
                    }
                    updateComboBox_symbolName(mcListTypeIndex, newName);
                    System.Windows.MessageBox.Show("\r\n" + "Das Vektoranalysis-Element [" + prevName + "] vom Typ [" 
                                                   + vaElement.getVAElementType().ToString() + "] wurde nach [" + newName + "] kopiert!\r\n",
                                                   "Information!",
                                                   MessageBoxButton.OK,
                                                   MessageBoxImage.Information);
                }
                else if (mcListTypeIndex == MCListTypeIndex.DATASET)
                {
                    // The data-series branch checks the new name only against the dataset list and
                    // uses MCDataset.isValidName, which returns a bool instead of an error code.
                    count = 0;
                    count += localDatasetList.Count(x => (String.Compare(x.name, prevName) == 0));
                    if (count != 1)
                    {
                        if (count > 1)
                        {
                            System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                           "Der ausgewählte zu kopierende Bezeichner [" + prevName + "] ist mehrfach, [" + count.ToString() + "] Mal, als Datenreihe vergeben und kann nicht eindeutig kopiert werden!",
                                                           "Hinweis",
                                                           MessageBoxButton.OKCancel,
                                                           MessageBoxImage.Warning);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                           "Der ausgewählte zu kopierende Bezeichner [" + prevName + "] kann nicht als Datenreihe gefunden und daher auch nicht kopiert werden!",
                                                           "Hinweis",
                                                           MessageBoxButton.OKCancel,
                                                           MessageBoxImage.Warning);
                        }
                        return;
                    }

                    if (MCDataset.isValidName(newName, ref strMsg) == false)
                    {
                        System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!" + " Der eingegebene Bezeichner [" + newName + "] entspricht nicht" +
                                                           " den Gültigkeitsvorgaben und ist nicht als Bezeichner einer Datenreihe verwendbar:\r\n\n" + strMsg,
                                                       "Hinweis",
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Warning);
                        return;
                    }

                    if (localDatasetList.Contains(new MCDataset(newName)))
                    {
                        System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingabe!\r\n\n" +
                                                       "Der eingegebene Bezeichner [" + newName + "] ist bereits für eine Datenreihe" +
                                                       " vergeben und kann nicht ein zweites Mal benutzt werden." +
                                                       " Der Vorgang kann nicht durchgeführt werden!",
                                                       "Hinweis",
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Warning);
                        return;
                    }

                    // Unlike the scalar, matrix and function path, actionDone is set only once the
                    // source is found and the copy is appended.
                    MCDataset dataset = localDatasetList.Find(x => (String.Compare(x.name, prevName) == 0));
                    if (dataset != null)
                    {
                        actionDone = true; 
                        MCDataset copyOfElement = dataset.getCopy();
                        copyOfElement.name = newName;
                        localDatasetList.Add(copyOfElement);
                        dataset = copyOfElement;
                        updateComboBox_symbolName(mcListTypeIndex, newName);
                        System.Windows.MessageBox.Show("\r\n" + "Die Datenreihe [" + prevName + "] wurde nach [" + newName + "] kopiert!\r\n",
                                                       "Information!",
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Information);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Das Kopieren der Datenreihe [" + prevName + "] nach [" + newName + "] lieferte einen Fehler!\r\n",
                                                       "Hinweis",
                                                       MessageBoxButton.OKCancel,
                                                       MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                // An unexpected exception discards every unapplied copy, not just the current one:
                // the working lists are rebuilt from the model, the name box is refreshed for the
                // type, and actionDone is cleared. Errors during this recovery are swallowed so
                // they do not escape the handler.
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                               "Message: [" + ex.Message + "]\r\n" + "\r\n" + "Es wird der ursprüngliche Zustand bis zum letzten \"übernehmen\" wiederhergestellt!",
                                               "Exception!",
                                               MessageBoxButton.OKCancel,
                                               MessageBoxImage.Error);
                try
                {
                    resetLocalLists();
                    updateComboBox_symbolName(mcListTypeIndex, prevName);
                    actionDone = false;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Empties the working lists and closes without touching the model lists; the model keeps
        /// whatever an earlier Apply wrote, and Window_Closing still reports true in that case.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();
                localVAList.Clear();
                localDatasetList.Clear();
                localCoordSysList.Clear();

                this.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                               "Message: [" + ex.Message + "]\r\n",
                                               "Exception!",
                                               MessageBoxButton.OKCancel,
                                               MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Writes the working state into the model and keeps the dialog open. The model lists are
        /// emptied and refilled with copies, so the working lists remain separate objects the user
        /// can keep editing. Nothing happens unless a copy was made since the last write.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(!actionDone)
                {
                    return;
                }
                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();
                pOrgVAList.Clear();
                pOrgDatasetList.Clear();

                foreach (MCScalar scalar in localScalarList)
                {
                    pOrgScalarList.Add(scalar.getCopy());
                }
                foreach (MCMat mat in localMatList)
                {
                    pOrgMatList.Add(mat.getCopy());
                }
                foreach (MCFct fct in localFctList)
                {
                    pOrgFctList.Add(fct.getCopy());
                }
                foreach (MCDataset dataset in localDatasetList)
                {
                    pOrgDatasetList.Add(dataset.getCopy());
                }
                // User-defined coordinate systems are written back by position. Example: the
                // global list has 3 entries and the user copied one, so localCoordSysList has 4;
                // indices below 3 update the global object in place through copyTo, and index 3
                // equals the global Count, so the local object itself is appended and becomes
                // vaCoordSys_List[3], shared by both lists. Predefined entries are neither changed
                // nor added to the model's VA list.
                for (int i = 0; i < localCoordSysList.Count; i++)
                {
                    if (localCoordSysList[i].getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED)
                    {
                        if (i < MCVarious.vaCoordSys_List.Count)
                        {
                            localCoordSysList[i].copyTo(MCVarious.vaCoordSys_List[i]);
                        }
                        else
                        {
                            MCVarious.vaCoordSys_List.Add(localCoordSysList[i]);
                        }
                        // The model's VA list receives the global instance, so it and
                        // MCVarious.vaCoordSys_List refer to the same coordinate-system objects.
                        pOrgVAList.Add(MCVarious.vaCoordSys_List[i]);
                    }
                }
                // Coordinate systems were already added by the loop above, so they are skipped
                // here to avoid adding them twice.
                foreach (VAElement vaElement in localVAList)
                {
                    if (!vaElement.isCoordSys())
                    {
                        pOrgVAList.Add(vaElement.getCopy());
                    }
                }
                // Marks the result for Window_Closing and requires a new copy before the next
                // write-back.
                this.dialogDataChanged = true;
                this.actionDone = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben! :" + "\r\n\n" + ex.Message,
                                               "Exception");
            }
        }

        /// <summary>
        /// Performs the same write-back as Apply, but moves the working objects themselves into the
        /// model instead of copies, then empties the working lists and closes. Without a pending
        /// copy it only closes.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!actionDone)
                {
                    this.Close();
                    return;
                }
                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();
                pOrgVAList.Clear();
                pOrgDatasetList.Clear();

                foreach (MCScalar scalar in localScalarList)
                {
                    pOrgScalarList.Add(scalar);
                }
                foreach (MCMat mat in localMatList)
                {
                    pOrgMatList.Add(mat);
                }
                foreach (MCFct fct in localFctList)
                {
                    pOrgFctList.Add(fct);
                }
                foreach (MCDataset dataset in localDatasetList)
                {
                    pOrgDatasetList.Add(dataset);
                }
                for (int i = 0; i < localCoordSysList.Count; i++)
                {
                    if (localCoordSysList[i].getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED)
                    {
                        if (i < MCVarious.vaCoordSys_List.Count)
                        {
                            localCoordSysList[i].copyTo(MCVarious.vaCoordSys_List[i]);
                        }
                        else
                        {
                            MCVarious.vaCoordSys_List.Add(localCoordSysList[i]);
                        }
                        pOrgVAList.Add(MCVarious.vaCoordSys_List[i]);
                    }
                }
                foreach (VAElement vaElement in localVAList)
                {
                    if (!vaElement.isCoordSys())
                    {
                        pOrgVAList.Add(vaElement);
                    }
                }

                // Clearing only empties the working list objects; the elements themselves now live
                // in the model lists.
                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();
                localVAList.Clear();
                localDatasetList.Clear();
                localCoordSysList.Clear();

                this.dialogDataChanged = true;
                this.actionDone = false;
                // Close raises Window_Closing, which sets DialogResult to true because
                // dialogDataChanged was just set.
                this.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben! :" + "\r\n\n" + ex.Message,
                                               "Exception");
            }
        }

        //-- central actions on the window:
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 opens the compiled help file at the keyword-index entry for copying elements,
            // through the Windows Forms Help class with no parent control.
            if (e.Key == Key.F1)
            {
                Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Kopieren von Elementen");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape runs the same path as the Cancel button; the null event arguments are not
                // read by that handler.
                this.buttonCancel_Click(sender, null);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Reports success to the caller only when Apply or OK wrote to the model at least
            // once; otherwise the result stays unset. DialogResult can only be set on a window
            // shown with ShowDialog.
            if (this.dialogDataChanged) this.DialogResult = true;
        }
    }
}
