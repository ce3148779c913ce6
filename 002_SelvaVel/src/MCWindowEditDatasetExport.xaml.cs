/*
 * Provides a modal WPF dialog that defines datasets over a scalar abscissa, evaluates up to four
 * function or scalar columns across that range on a background task, and lets the user view the
 * results, save them as tab-separated text, drag a dataset out or drop one in. The constructor
 * fills local working lists with getCopy results of the model's dataset, scalar, matrix and
 * function lists. Every edit, sub-dialog and calculation works on those local lists, and only
 * Apply (with copies) and OK (with the local objects themselves) write back into the model's
 * lists. getDataItem reads the form into a dataset, validationCheck checks it, and Set stores it
 * locally; a calculation reads the stored entry, not the form. The worker sends progress and its
 * end reason to the UI thread through Dispatcher.Invoke, and most handlers first ask
 * questionForCancellation and back out while a calculation blocks them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using System.ComponentModel;
using System.IO;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Threading;
using static System.Math;

namespace SelvaVel {
    /// <summary>
    /// MCWindowEditDatasetExport.xaml の相互作用ロジック
    /// </summary>
    public partial class MCWindowEditDatasetExport : Window {

        /// <summary>
        /// Outcome of a calculation run. It is stored in MCObjPassed.rc and turned into a message
        /// by showActionWorkerResult; UNDEF is the value before the worker sets anything.
        /// </summary>
        private enum MCCalculationTaskEndReason {
            END_REACHED = 0,
            CANCELLED_BY_USER,
            EXCEPTION,
            ERROR_IN_DATA,
            UNDEF = 99
        }

        /// <summary>
        /// Carries the selected dataset name into actionWorker, and carries its end reason back to
        /// showActionWorkerResult, together with the exception message when the reason is
        /// EXCEPTION. buttonAction_Click creates one instance per calculation run.
        /// </summary>
        private class MCObjPassed {
            public string name;
            public MCCalculationTaskEndReason rc;
            public string excStr;
            public MCObjPassed(string n) {
                name = n;
                // Starts as UNDEF; actionWorker overwrites it with END_REACHED before doing
                // anything else.
                rc = MCCalculationTaskEndReason.UNDEF;
                excStr = string.Empty;
            }
        }

        /// <summary>
        /// Delegate types used with Dispatcher.Invoke, so the worker thread can run the result
        /// display and the progress update on the UI thread.
        /// </summary>
        private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);
        private delegate void updateProgressBarDelegate(double z);

        /// <summary>
        /// These are the model's own lists, passed in through the constructor. Only
        /// buttonApply_Click and buttonOk_Click write to them, and both clear and refill them.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;
        /// <summary>
        /// Working lists filled in the constructor. All editing, validation and calculation in this
        /// window uses them, and the scalar and function dialogs receive them directly.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;
       
        private List<MCDataset> pOrgDatasetList;
        /// <summary>
        /// Working dataset list. Its names feed comboBoxDatasetName, and every lookup in this
        /// window matches a dataset by exact name through string.Compare.
        /// </summary>
        private List<MCDataset> localDatasetList;
        /// <summary>
        /// Set by Apply and by an accepted drop. Cancel and Window_Closing read it, so the caller
        /// gets DialogResult true once either has happened while this window was open.
        /// </summary>
        private bool dialogDataChanged;

        /// <summary>
        /// Configured once in the constructor and reused by buttonSaveAs_Click, so the last chosen
        /// file name stays in place between saves within one window.
        /// </summary>
        private SaveFileDialog saveFileDialog1;

        /// <summary>
        /// The cursor at construction time; dialogIsEnabled(true) puts it back after the wait
        /// cursor.
        /// </summary>
        private Cursor orgCursor;

        /// <summary>
        /// Column 0 is the abscissa scalar and columns 1 to 4 hold results. The loops, the
        /// isSameFct matrix and the dataset shape check in actionWorker all depend on this count.
        /// </summary>
        private const int Const_nrOfColumns = 5;
        /// <summary>
        /// Inclusive bounds on steps, checked by validationCheck and validationCheckForDrop. A run
        /// produces steps+1 rows, so 1 to 1000 steps means 2 to 1001 points.
        /// </summary>
        private const int Const_minSteps = 1;
        private const int Const_maxSteps = 1000;
        /// <summary>
        /// Bar value shown after a dataset is loaded into the form or stored. The bar shows 0 at
        /// construction and again after each run.
        /// </summary>
        private const double Const_ProgressBarStandbyValue = 1.0;
        /// <summary>
        /// Value the bar starts at when a run begins, and the floor for every progress update in
        /// actionWorker, so the bar is not empty during a run.
        /// </summary>
        private const double Const_ProgressBarMinValue = 1.0;

        /// <summary>
        /// The running or most recent calculation task, null until the first run.
        /// questionForCancellation passes it to MCTask to decide whether a handler must back out.
        /// </summary>
        private Task actionWorker_Task;

        //-------------------------------------------------
        //---- Constructor ------------------------------
        //-------------------------------------------------
        public MCWindowEditDatasetExport(MCAnaModel mcAna) {
            // Builds the working copies of the model's lists and sets the form defaults: an
            // abscissa range of -3.142 to 3.142 with 50 steps, formatted through
            // MCExpression.getValueString. A null model list leaves its working list empty. The
            // combo boxes are filled later, in Window_Loaded.
            InitializeComponent();

            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);

            actionWorker_Task = null;

            orgCursor = Cursor;

            // Keeps references to the model's lists, not copies of them, so Apply and OK can clear
            // and refill the very lists the model owns.
            this.pOrgMatList = mcAna.mcMatList;
            this.pOrgScalarList = mcAna.mcScalarList;
            this.pOrgFctList = mcAna.mcFctList;
            this.pOrgDatasetList = mcAna.mcDatasetList;
            this.dialogDataChanged = false;

            this.localScalarList = new List<MCScalar>();
            this.localMatList = new List<MCMat>();
            this.localFctList = new List<MCFct>();

            this.saveFileDialog1 = new SaveFileDialog();
            this.saveFileDialog1.DefaultExt = "txt";
            this.saveFileDialog1.AddExtension = true;
            this.saveFileDialog1.OverwritePrompt = true;
            this.saveFileDialog1.ValidateNames = true;
            this.saveFileDialog1.Filter = "Textdateien (*.txt)|*.txt|Alle Dateien (*.*)|*.*";
            this.saveFileDialog1.Title = "Datenreihe speichern";

            textBoxCol0From.Text = MCExpression.getValueString(-3.142, null);
            textBoxCol0To.Text = MCExpression.getValueString(3.142, null);
            textBoxCol0Steps.Text = 50.ToString();

            this.buttonDragAndDrop.Content = "Drag&Drop Pad";

            this.localDatasetList = new List<MCDataset>();
            // Each model entry is added through getCopy, the same call Apply uses when it writes
            // back.
            if (pOrgDatasetList != null) {
                foreach (MCDataset d in pOrgDatasetList) {
                    this.localDatasetList.Add(d.getCopy());
                }
            }

            if (pOrgScalarList != null) {
                foreach (MCScalar i in pOrgScalarList) {
                    this.localScalarList.Add(i.getCopy());
                }
            }
            if (pOrgMatList != null) {
                foreach (MCMat s in pOrgMatList) {
                    this.localMatList.Add(s.getCopy());
                }
            }
            if (pOrgFctList != null) {
                foreach (MCFct f in pOrgFctList) {
                    this.localFctList.Add(f.getCopy());
                }
            }
            // The bar starts empty and moves to the standby value only once a dataset is filled
            // into the form or stored.
            this.updateProgressBarValue(0);
        }
        //-------------------------------------------------

        //-------------------------------------------------
        //---- Event - Window_Loaded --------------------
        //-------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Fills all combo boxes from the working lists once the window exists, then selects
            // the first dataset. That selection raises comboBoxDatasetName_SelectionChanged, which
            // loads the dataset into the form. Exceptions are shown in a message box, not
            // rethrown.
            try {

                this.updateComboBoxen();
                this.comboBoxDatasetName.SelectedIndex = 0;

            } catch (Exception ex) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        //-------------------------------------------------

        //---
        private void updateComboBoxen() {
            // Rebuilds every combo box from the working lists and keeps the current column
            // selections: each selected name is saved as a string, the boxes are cleared and
            // refilled, and the names are set back. A name that is no longer listed, such as a
            // renamed scalar, leaves its box with no selection. The dataset box is refilled
            // without its selection restored; Window_Loaded and the drop handler set one
            // afterwards.
            string x1s = (comboBoxCol0Scalar.SelectedItem == null) ? string.Empty : comboBoxCol0Scalar.SelectedItem.ToString();
            string c1s = (comboBoxCol1ScalarFct.SelectedItem == null) ? string.Empty : comboBoxCol1ScalarFct.SelectedItem.ToString();
            string c2s = (comboBoxCol2ScalarFct.SelectedItem == null) ? string.Empty : comboBoxCol2ScalarFct.SelectedItem.ToString();
            string c3s = (comboBoxCol3ScalarFct.SelectedItem == null) ? string.Empty : comboBoxCol3ScalarFct.SelectedItem.ToString();
            string c4s = (comboBoxCol4ScalarFct.SelectedItem == null) ? string.Empty : comboBoxCol4ScalarFct.SelectedItem.ToString();

            this.comboBoxCol0Scalar.Items.Clear();
            this.comboBoxCol1ScalarFct.Items.Clear();
            this.comboBoxCol2ScalarFct.Items.Clear();
            this.comboBoxCol3ScalarFct.Items.Clear();
            this.comboBoxCol4ScalarFct.Items.Clear();

            // Column 0 may only be a scalar, so only scalar names go into its box.
            foreach (MCScalar sc in this.localScalarList) {
                this.comboBoxCol0Scalar.Items.Add(sc.name);
            }
            // The result columns list usable functions first and then scalars, in the same order
            // in all four boxes. A name that exists both as a function and as a scalar appears
            // twice, and validationCheck later rejects it as ambiguous.
            foreach (MCFct f in this.localFctList) {
                if (f.mcFctAbstract != MCFct.MCFctAbstract.IS_ABSTRACT) {    // don't accept abstract functions
                    this.comboBoxCol1ScalarFct.Items.Add(f.name);
                    this.comboBoxCol2ScalarFct.Items.Add(f.name);
                    this.comboBoxCol3ScalarFct.Items.Add(f.name);
                    this.comboBoxCol4ScalarFct.Items.Add(f.name);
                }
            }
            foreach (MCScalar sc in this.localScalarList) {
                this.comboBoxCol1ScalarFct.Items.Add(sc.name);
                this.comboBoxCol2ScalarFct.Items.Add(sc.name);
                this.comboBoxCol3ScalarFct.Items.Add(sc.name);
                this.comboBoxCol4ScalarFct.Items.Add(sc.name);
            }

            this.comboBoxDatasetName.Items.Clear();
            foreach (MCDataset ds in this.localDatasetList) {
                this.comboBoxDatasetName.Items.Add(ds.name);
            }

            this.comboBoxCol0Scalar.SelectedItem = x1s;
            this.comboBoxCol1ScalarFct.SelectedItem = c1s;
            this.comboBoxCol2ScalarFct.SelectedItem = c2s;
            this.comboBoxCol3ScalarFct.SelectedItem = c3s;
            this.comboBoxCol4ScalarFct.SelectedItem = c4s;
        }
        //---

        //---------------------------------------------------------
        //---- Event - ComboBox - comboBoxes_MouseDoubleClick ---
        //---------------------------------------------------------
        private void comboBoxes_MouseDoubleClick(object sender, MouseButtonEventArgs e) {

            // Opens an editor for the entry that was double-clicked in any column box. The scalar
            // dialog opens when the name is a scalar or when column 0's box is empty. Otherwise
            // the function dialog opens when the name is a function or when another column's box
            // is empty. Both dialogs receive the working lists, and on OK the boxes are rebuilt so
            // new or renamed entries appear.
            try {
                if (questionForCancellation()) {
                    return;
                }

                string s = (((ComboBox)sender).SelectedItem == null) ? string.Empty : ((ComboBox)sender).SelectedItem.ToString();
                Window dialog = null;
                // The scalar lookup is tried first, so a name that is both a scalar and a function
                // opens the scalar dialog. A non-empty name found in neither list opens nothing.
                if ((s.Length == 0 && sender.Equals(this.comboBoxCol0Scalar)) ||
                    this.localScalarList.Find(x => string.Compare(x.name, s) == 0) != null) {
                    dialog = new MCWindowDefScalar(this.localScalarList, this.localMatList, this.localFctList, s);
                } else if ((s.Length == 0 && !sender.Equals(this.comboBoxCol0Scalar)) ||
                     (this.localFctList.Find(x => string.Compare(x.name, s) == 0) != null)) {
                    dialog = new MCWindowDefFct(this.localScalarList, this.localMatList, this.localFctList, s);
                }
                if (dialog != null) {
                    if (dialog.ShowDialog() == true) {
                        updateComboBoxen();
                    }
                }

            } catch (Exception ex) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }

        }
        //---------------------------------------------------------

        //------------------------------------------------
        //---- update Progress Bar ---------------------
        //------------------------------------------------
        public void updateProgressBarValue(double z) {
            // Sets the bar directly, so it must run on the UI thread; actionWorker reaches it
            // through Dispatcher.Invoke.
            this.progressBarCalculation.Value = z;
        }
        //------------------------------------------------

        //---------------------------------
        //------ fillData -----------------
        //---------------------------------
        private void fillData(MCDataset mcDataset) {
            // Copies a stored dataset into the form: the abscissa scalar, range, steps and scale
            // type, then, for each result column, its name, active flag and real or imaginary
            // choice. A dataset without a column array leaves the form unchanged. Names are
            // applied as SelectedItem strings, so a name missing from its combo box leaves that
            // box unselected.
            if (mcDataset.column == null) {
                return;
            }
            MCOptions.getMainOptionElement().getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY);
            this.comboBoxCol0Scalar.SelectedItem = mcDataset.column[0].fctOrScalarName;
            // The bounds are written as text through MCExpression.getValueString; getDataItem
            // reads that text with MCExpression.getDoubleFromString.
            this.textBoxCol0From.Text = MCExpression.getValueString(mcDataset.x_min, null);
            this.textBoxCol0To.Text = MCExpression.getValueString(mcDataset.x_max, null);
            this.textBoxCol0Steps.Text = mcDataset.steps.ToString();
            // Any scale type other than LINEAR selects the log radio button.
            if (mcDataset.scaleType == MCDataset.MCDatasetScaleType.LINEAR) {
                this.radioButtonLinear.IsChecked = true;
            } else {
                this.radioButtonLog.IsChecked = true;
            }

            this.comboBoxCol1ScalarFct.SelectedItem = mcDataset.column[1].fctOrScalarName;
            this.comboBoxCol2ScalarFct.SelectedItem = mcDataset.column[2].fctOrScalarName;
            this.comboBoxCol3ScalarFct.SelectedItem = mcDataset.column[3].fctOrScalarName;
            this.comboBoxCol4ScalarFct.SelectedItem = mcDataset.column[4].fctOrScalarName;
            this.checkBoxCol1Active.IsChecked = mcDataset.column[1].active;
            this.checkBoxCol2Active.IsChecked = mcDataset.column[2].active;
            this.checkBoxCol3Active.IsChecked = mcDataset.column[3].active;
            this.checkBoxCol4Active.IsChecked = mcDataset.column[4].active;
            // Only IMAGINARY selects Im; every other value falls back to Re. This matches
            // getDataItem, which reads a checked Re as REAL and anything else as IMAGINARY.
            if (mcDataset.column[1].reOrImType == MCDatasetColumn.MCDataColReOrImType.IMAGINARY) {
                this.radioButtonCol1Im.IsChecked = true;
            } else {
                this.radioButtonCol1Re.IsChecked = true;
            }
            if (mcDataset.column[2].reOrImType == MCDatasetColumn.MCDataColReOrImType.IMAGINARY) {
                this.radioButtonCol2Im.IsChecked = true;
            } else {
                this.radioButtonCol2Re.IsChecked = true;
            }
            if (mcDataset.column[3].reOrImType == MCDatasetColumn.MCDataColReOrImType.IMAGINARY) {
                this.radioButtonCol3Im.IsChecked = true;
            } else {
                this.radioButtonCol3Re.IsChecked = true;
            }
            if (mcDataset.column[4].reOrImType == MCDatasetColumn.MCDataColReOrImType.IMAGINARY) {
                this.radioButtonCol4Im.IsChecked = true;
            } else {
                this.radioButtonCol4Re.IsChecked = true;
            }
            this.updateProgressBarValue(Const_ProgressBarStandbyValue);
        }
        //---------------------------------

        //------------------------------------
        //------ getDataItem -----------------
        //------------------------------------
        private bool getDataItem(out MCDataset cp) {
            // Reads the whole form into a new dataset, cp, named after the selected dataset entry.
            // The return value only reports whether the three abscissa text boxes parsed; the
            // name, the steps range and the other rules are left to validationCheck. cp is created
            // even when parsing fails.
            double dVal;
            bool isOk = true;

            cp = new MCDataset();
            cp.name = (this.comboBoxDatasetName.SelectedItem == null) ? string.Empty : this.comboBoxDatasetName.SelectedItem.ToString();

            if (MCExpression.getDoubleFromString(this.textBoxCol0From.Text, out cp.x_min) == false) {
                isOk = false;
            }

            if (MCExpression.getDoubleFromString(this.textBoxCol0To.Text, out cp.x_max) == false) {
                isOk = false;
            }
            // Steps are parsed as a double and truncated by the int cast. Text 50.9 gives 50, and
            // -0.5 gives 0, which validationCheck rejects as below Const_minSteps.
            if (MCExpression.getDoubleFromString(this.textBoxCol0Steps.Text, out dVal) == false) {
                isOk = false;
            }
            cp.steps = (int)dVal;

            // Anything other than a checked linear button, including an indeterminate state, is
            // stored as LOG.
            cp.scaleType = (this.radioButtonLinear.IsChecked == true) ? MCDataset.MCDatasetScaleType.LINEAR : MCDataset.MCDatasetScaleType.LOG;

            // Column 0 is always active and real because it holds the abscissa values; only its
            // scalar name comes from the form.
            cp.column[0].active = true;
            cp.column[0].fctOrScalarName = (this.comboBoxCol0Scalar.SelectedItem == null) ? string.Empty : this.comboBoxCol0Scalar.SelectedItem.ToString();
            cp.column[0].reOrImType = MCDatasetColumn.MCDataColReOrImType.REAL;

            // IsChecked is a bool?, so comparing it with true maps both false and null to
            // inactive.
            cp.column[1].active = this.checkBoxCol1Active.IsChecked == true;
            cp.column[1].fctOrScalarName = (this.comboBoxCol1ScalarFct.SelectedItem == null) ? string.Empty : this.comboBoxCol1ScalarFct.SelectedItem.ToString();
            cp.column[1].reOrImType = (this.radioButtonCol1Re.IsChecked == true) ? MCDatasetColumn.MCDataColReOrImType.REAL : MCDatasetColumn.MCDataColReOrImType.IMAGINARY;

            cp.column[2].active = this.checkBoxCol2Active.IsChecked == true;
            cp.column[2].fctOrScalarName = (this.comboBoxCol2ScalarFct.SelectedItem == null) ? string.Empty : this.comboBoxCol2ScalarFct.SelectedItem.ToString();
            cp.column[2].reOrImType = (this.radioButtonCol2Re.IsChecked == true) ? MCDatasetColumn.MCDataColReOrImType.REAL : MCDatasetColumn.MCDataColReOrImType.IMAGINARY;

            cp.column[3].active = this.checkBoxCol3Active.IsChecked == true;
            cp.column[3].fctOrScalarName = (this.comboBoxCol3ScalarFct.SelectedItem == null) ? string.Empty : this.comboBoxCol3ScalarFct.SelectedItem.ToString();
            cp.column[3].reOrImType = (this.radioButtonCol3Re.IsChecked == true) ? MCDatasetColumn.MCDataColReOrImType.REAL : MCDatasetColumn.MCDataColReOrImType.IMAGINARY;

            cp.column[4].active = this.checkBoxCol4Active.IsChecked == true;
            cp.column[4].fctOrScalarName = (this.comboBoxCol4ScalarFct.SelectedItem == null) ? string.Empty : this.comboBoxCol4ScalarFct.SelectedItem.ToString();
            cp.column[4].reOrImType = (this.radioButtonCol4Re.IsChecked == true) ? MCDatasetColumn.MCDataColReOrImType.REAL : MCDatasetColumn.MCDataColReOrImType.IMAGINARY;

            return isOk;
        }
        //------------------------------------

        //------------------------------------
        //------ validationCheck -------------
        //------------------------------------
        private bool validationCheck(MCDataset mcDataset, out string rc_str) {
            // Checks a dataset before it is stored and collects one German message per problem in
            // rc_str. The result is true only when the name passes MCDataset.isValidName and no
            // message was added. Only active result columns 1 to 4 are checked; column 0's name is
            // resolved later, in actionWorker.
            rc_str = string.Empty;
            bool isOk = true;

            isOk = MCDataset.isValidName(mcDataset.name, ref rc_str);

            // Equal bounds fail as well: x_min=2 with x_max=2 adds a message.
            if (mcDataset.x_min >= mcDataset.x_max) {
                rc_str += "- In den Laufgrenzen der Spalte 1 ist die untere Grenze gößer oder gleich der oberen Grenze!\r\n";
            }
            if (mcDataset.steps < Const_minSteps) {
                rc_str += "- Die Anzahl der Schritte ist zu klein! - das Minimum ist [" + Const_minSteps.ToString() + "].\r\n";
            }
            if (mcDataset.steps > Const_maxSteps) {
                rc_str += "- Die Anzahl der Schritte ist zu groß !- das Maximum ist [" + Const_maxSteps.ToString() + "].\r\n";
            }
            // getDataItem always sets one of the two named scale values, so this check only fires
            // for a dataset built some other way.
            if (mcDataset.scaleType != MCDataset.MCDatasetScaleType.LINEAR && mcDataset.scaleType != MCDataset.MCDatasetScaleType.LOG) {
                rc_str += "- Die Skala ist weder linear noch logarithmisch ausgewählt!\r\n";
            }
            for (int i = 1; i < Const_nrOfColumns; i++) {
                if (mcDataset.column[i].active) {
                    // The name must resolve to exactly one kind. A name found as both a function
                    // and a scalar fails, and so does a name found in neither list, for example
                    // the empty name of an unselected box.
                    MCFct f = this.localFctList.Find(x => string.Compare(x.name, mcDataset.column[i].fctOrScalarName) == 0);
                    MCScalar s = this.localScalarList.Find(x => string.Compare(x.name, mcDataset.column[i].fctOrScalarName) == 0);
                    if ((f == null) == (s == null)) {
                        rc_str += "- In Spalte [" + (i + 1).ToString() + "] lässt sich für [" + mcDataset.column[i].fctOrScalarName + "] nicht eindeutig eine Funktion oder ein Skalar ermitteln!\r\n";
                    }
                    if (mcDataset.column[i].reOrImType != MCDatasetColumn.MCDataColReOrImType.REAL && mcDataset.column[i].reOrImType != MCDatasetColumn.MCDataColReOrImType.IMAGINARY) {
                        rc_str += "- In Spalte [" + (i + 1).ToString() + "] ist nicht eindeutig zwischen realem oder imaginären Wert unterschieden!\r\n";
                    }
                }
            }
            return (isOk && rc_str.Length == 0);
        }
        //-------------------------------

        //--------------------------------------------------------------------------
        //---- Event - ComboBoxDatasetName - SelectionChanged ---------------------
        //--------------------------------------------------------------------------
        private void comboBoxDatasetName_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Loads the newly selected dataset into the form, and shows the view button only when
            // that dataset has an abscissa value array. With no selection or an unknown name, the
            // form keeps its contents and the button is hidden. The handler ignores sender and e,
            // so buttonDragAndDrop_Drop can call it with nulls.
            try {
                MCDataset dataSer = null;
                if (this.comboBoxDatasetName.SelectedItem != null) {
                    string name = this.comboBoxDatasetName.SelectedItem.ToString();
                    dataSer = this.localDatasetList.Find(x => string.Compare(x.name, name) == 0);
                    if (dataSer != null) {
                        fillData(dataSer);
                    }
                }
                // Null-conditional chain: a missing dataset, column array, first column or value
                // array all count as no results.
                if (dataSer?.column?[0]?.d_value != null) {
                    buttonViewResult.Visibility = Visibility.Visible;
                } else {
                    buttonViewResult.Visibility = Visibility.Hidden;
                }
            
            } catch (Exception ex) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        //-----------------------------------------------------------------------

        //-------------------------------------------
        //----- Event --- buttonNew_Click ----------
        //-------------------------------------------
        private void buttonNew_Click(object sender, RoutedEventArgs e) {
            // Lets MCWindowEditDatasetName add a dataset to the working list, and detects success
            // only by a change in the list's count. On a change, the current form contents are
            // read first. The name box is then rebuilt and its last entry selected, which loads
            // that entry through SelectionChanged. Finally the earlier form contents are written
            // back, so the new entry shows the settings that were on screen; they are stored only
            // when Set is pressed.
            try {
                if (questionForCancellation()) {
                    return;
                }

                int oldCount = this.localDatasetList.Count;
                MCWindowEditDatasetName mcDlg = new MCWindowEditDatasetName(this.localDatasetList);
                mcDlg.ShowDialog();

                if (oldCount != this.localDatasetList.Count) {
                    MCDataset curDataset;
                    getDataItem(out curDataset);
                    this.comboBoxDatasetName.Items.Clear();
                    foreach (MCDataset ds in this.localDatasetList) {
                        this.comboBoxDatasetName.Items.Add(ds.name);
                    }
                    this.comboBoxDatasetName.SelectedIndex = this.comboBoxDatasetName.Items.Count - 1;
                    fillData(curDataset);
                }
                
            } catch (Exception ex) {
                MessageBox.Show("Unvorhergesehene Ausnahme aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }
        //-------------------------------------------

        //-------------------------------------------
        //----- Event --- buttonDelete_Click ---------
        //-------------------------------------------
        private void buttonDelete_Click(object sender, RoutedEventArgs e) {

            // Removes the dataset named in the combo box text from the working list and rebuilds
            // the name box. Removal goes through List.Remove with a newly built MCDataset, so
            // which entry matches depends on how MCDataset defines Equals.
            try {
                if (questionForCancellation()) {
                    return;
                }
                int currentDatasetIndex = this.comboBoxDatasetName.SelectedIndex;

                MCDataset cmp = new MCDataset(this.comboBoxDatasetName.Text);
                this.localDatasetList.Remove(cmp);
                comboBoxDatasetName.Items.Clear();
                foreach (MCDataset ds in this.localDatasetList) {
                    this.comboBoxDatasetName.Items.Add(ds.name);
                }
                // Example: deleting index 2 of 3 leaves two items, so index 2 is out of range and
                // the new last index, 1, is selected. Deleting the only item selects -1, which
                // means no selection.
                this.comboBoxDatasetName.SelectedIndex = (currentDatasetIndex < comboBoxDatasetName.Items.Count) ? currentDatasetIndex : comboBoxDatasetName.Items.Count - 1;

            } catch (Exception ex) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        //-------------------------------------------

        //-------------------------------------------
        //---- Event -- buttonSet_Click ------------
        //-------------------------------------------
        private void buttonSet_Click(object sender, RoutedEventArgs e) {

            // Stores the form as a dataset in the working list. It overwrites the entry with the
            // same name through copyTo, or appends a new one; then the view button is hidden and
            // the bar goes to standby. Parse failures and validation messages are shown
            // separately, and any exception ends in a generic check-your-input message.
            try {
                if (questionForCancellation()) {
                    return;
                }

                bool isOk;
                string errString = string.Empty;
                isOk = getDataItem(out MCDataset cp);
                // Because && short-circuits, validationCheck runs only when parsing succeeded; on
                // a parse failure errString stays empty and the parse message is shown instead.
                if (isOk && validationCheck(cp, out errString)) {
                    MCDataset dataSer = this.localDatasetList.Find(x => string.Compare(x.name, cp.name) == 0);
                    if (dataSer != null) {
                        cp.copyTo(dataSer);
                    } else {
                        this.localDatasetList.Add(cp);
                    }
                    this.buttonViewResult.Visibility = Visibility.Hidden;
                    this.updateProgressBarValue(Const_ProgressBarStandbyValue);
                } else {
                    if (isOk == false) {
                        MessageBox.Show("Die TextBoxen der Spalte 1 konnte nicht gelesen werden! - also die Werte von \"von\", \"bis\" und/oder der \"Schritte\".", "Fehler!");
                    } else if (errString.Length > 0) {
                        MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + errString, "Fehler");
                    }
                }
            } catch {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }
        //-------------------------------------------

        //---
        private void dialogIsEnabled(bool isEn) {
            // Locks or unlocks the dataset and column boxes, and shows the wait cursor during a
            // run. It calls MCTask.resetCtsAndToken on both transitions: buttonAction_Click's call
            // with false comes before the task is started with MCTask.cancellationToken, and
            // showActionWorkerResult's call with true follows each run. Buttons are not disabled
            // here; their handlers rely on questionForCancellation instead.
            this.comboBoxDatasetName.IsEnabled = isEn;
            this.comboBoxCol0Scalar.IsEnabled = isEn;
            this.comboBoxCol1ScalarFct.IsEnabled = isEn;
            this.comboBoxCol2ScalarFct.IsEnabled = isEn;
            this.comboBoxCol3ScalarFct.IsEnabled = isEn;
            this.comboBoxCol4ScalarFct.IsEnabled = isEn;
            this.Cursor = isEn ? orgCursor : System.Windows.Input.Cursors.Wait; 
            MCTask.resetCtsAndToken();
        }
        //---

        //---
        private bool questionForCancellation() {
            // Returns what MCTask.questionForCancellation decides for the current task. On true,
            // every caller returns without doing its work, and Window_Closing cancels the close.
            return MCTask.questionForCancellation(this.actionWorker_Task, string.Empty);
        }
        //---

        //---------------------------
        //------ Event --- buttonAction_Click ------
        //---------------------------
        private void buttonAction_Click(object sender, RoutedEventArgs e) {
            // Starts a calculation for the selected dataset as stored in the working list, not as
            // shown in the form, so form edits need Set first to take effect. It hides the result
            // view, sets the bar to its minimum, locks the controls, and runs actionWorker on a
            // new task with MCTask.cancellationToken.
            try {
                if (questionForCancellation()) {
                    return;
                }

                this.buttonViewResult.Visibility = Visibility.Hidden;

                //----
                string s = (this.comboBoxDatasetName.SelectedItem == null) ? string.Empty : this.comboBoxDatasetName.SelectedItem.ToString();
                MCObjPassed objPassed = new MCObjPassed(s);
                //----

                this.updateProgressBarValue(Const_ProgressBarMinValue);
                // Must come before the task starts, because the token passed to StartNew is read
                // after this call has reset it.
                this.dialogIsEnabled(false);

                //----
                this.actionWorker_Task = Task.Factory.StartNew(() => actionWorker(objPassed), MCTask.cancellationToken);
                //----

            } catch (Exception ex) {
                // No task will call showActionWorkerResult after a failed start, so the form is
                // unlocked here.
                this.dialogIsEnabled(true);
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        //---------------------------

        //---------------------------------------------
        private void showActionWorkerResult(MCObjPassed mcObjPassed) {

            // Runs on the UI thread at the end of every worker path, including the early data
            // errors. It unlocks the dialog, turns the end reason into a message, makes the view
            // button visible and empties the bar. For EXCEPTION, the message is the exception text
            // the worker captured, not the reason code.
            try {
                dialogIsEnabled(true);
                MCCalculationTaskEndReason RC = mcObjPassed.rc;

                String str = string.Empty;
                switch (RC) {
                    case MCCalculationTaskEndReason.CANCELLED_BY_USER:
                        str = "Berechnung abgebrochen!\nrc = [" + RC.ToString() + "]";
                        break;
                    case MCCalculationTaskEndReason.END_REACHED:
                        str = "Berechnung der Datenreihe beendet!\nrc = [" + RC.ToString() + "]";
                        break;
                    case MCCalculationTaskEndReason.ERROR_IN_DATA:
                        str = "Berechnung wegen unvollständigen Daten abgebrochen!\nrc = [" + RC.ToString() + "]";
                        break;
                    case MCCalculationTaskEndReason.EXCEPTION:
                        str = "Exception!\r\n\r\n" + mcObjPassed.excStr;
                        break;
                    case MCCalculationTaskEndReason.UNDEF:
                        str = "Berechnung aus unbekanntem Grund beendet!\nrc = [" + RC.ToString() + "]";
                        break;
                    default:
                        str = "Berechnung aus unbekanntem Grund beendet!\nrc = [" + RC.ToString() + "]";
                        break;
                }
                // Set visible whatever the end reason, including ERROR_IN_DATA and EXCEPTION.
                this.buttonViewResult.Visibility = Visibility.Visible;
                if (str.Length > 0) {
                    MessageBox.Show(str, "Berechnungshinweis!");
                }
                updateProgressBarValue(0);

            } catch (Exception ex) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        //---------------------------------------------

        //---------------------------------------------
        //---- Thread Worker --- actionWorker ---------
        //---------------------------------------------
        private void actionWorker(object obj_para) {
            // Runs on a background task and first resolves each used column's name to a function
            // or a scalar. Then, for k = 0 to steps, it writes the abscissa value into the shared
            // abscissa scalar, evaluates each distinct active column once, and stores the real or
            // imaginary part into every active column with that name. Progress and the final
            // result go to the UI thread through Dispatcher.Invoke. Caught exceptions are
            // reported, and the abscissa scalar is put back once its value has been saved.
            MCObjPassed objPassed = (MCObjPassed)obj_para;

            objPassed.rc = MCCalculationTaskEndReason.END_REACHED;
            
            MCSymTab mcSym = null;
            MCScalar tempScalar = null;
            MCScalar orgScalar = null;

            MCOptions mcOption = MCOptions.getMainOptionElement();
            MCFct[] mcFct;
            MCScalar[] mcScalar;

            // isSameFct[k,j] is true when columns k and j name the same function or scalar.
            // isProcessed marks the columns already filled in the current step.
            bool[,] isSameFct = new bool[Const_nrOfColumns, Const_nrOfColumns];
            bool[] isProcessed = new bool[Const_nrOfColumns];

            //------------------------------------------
            //--- prepare processing
            //------------------------------------------
            string tmpName = objPassed.name;
            // The dataset is looked up by name in the working list from the task thread. It must
            // have exactly Const_nrOfColumns columns, or the run ends with ERROR_IN_DATA.
            MCDataset dataset = this.localDatasetList.Find(x => string.Compare(x.name, tmpName) == 0);
            if (dataset?.column == null || dataset.column.Length != Const_nrOfColumns) {
                objPassed.rc = MCCalculationTaskEndReason.ERROR_IN_DATA;
                this.Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), objPassed);
                return;
            }

            mcFct = new MCFct[Const_nrOfColumns];
            mcScalar = new MCScalar[Const_nrOfColumns];
            try {
                for (int k = 0; k < Const_nrOfColumns; k++) {
                    // Inactive result columns get no target. Column 0 is always resolved, whatever
                    // its active flag says.
                    if (k != 0 && !dataset.column[k].active) {
                        mcFct[k] = null;
                        mcScalar[k] = null;
                    } else {
                        // An empty name in a used column ends the run as ERROR_IN_DATA, not as
                        // EXCEPTION.
                        if (dataset.column[k].fctOrScalarName.Length == 0) {
                            objPassed.rc = MCCalculationTaskEndReason.ERROR_IN_DATA;
                            this.Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), objPassed);
                            return;
                        }
                        // Here a function wins over a scalar of the same name, while
                        // validationCheck requires a unique match. A name found in neither list
                        // throws and ends the run as EXCEPTION.
                        MCFct f = this.localFctList.Find(x => string.Compare(x.name, dataset.column[k].fctOrScalarName) == 0);
                        if (f != null) {
                            mcFct[k] = f;
                            mcScalar[k] = null;
                        } else {
                            MCScalar s = this.localScalarList.Find(x => string.Compare(x.name, dataset.column[k].fctOrScalarName) == 0);
                            if (s != null) {
                                mcFct[k] = null;
                                mcScalar[k] = s;
                            } else {
                                throw new Exception("In Spalte " + (k + 1).ToString() + ": Konnte weder Funktion noch Skalar mit dem angegebenen Namen [" + dataset.column[k].fctOrScalarName + "] finden!");
                            }
                        }
                    }
                }
                // Column 0 must resolve to a scalar, because its value is overwritten at each
                // step. A function name in column 0 leaves mcScalar[0] null and is caught here.
                if (mcScalar[0] == null) {
                    throw new Exception("In Spalte 1: Für die Abszisse wurde kein existierender Skalar ausgewählt (Name: " + dataset.column[0].fctOrScalarName + ")! Anscheinend ist es eine Funktion. Es muss aber ein gültiger Skalar sein!");
                }

                //----
                orgScalar = new MCScalar(mcScalar[0]);
                // orgScalar is built from the abscissa scalar before any step, so it can be copied
                // back at the end. tempScalar has the same name as an INTERMEDIATE scalar, and its
                // d_value is set at each step.
                tempScalar = new MCScalar(mcScalar[0].name, 0, MCScalar.MCScalarType.INTERMEDIATE);

                //----
                for (int k = 0; k < Const_nrOfColumns; k++) {
                    for (int j = 0; j < Const_nrOfColumns; j++) {
                        // Example: if columns 1 and 3 both name f, isSameFct[1,3] and
                        // isSameFct[3,1] are true. The diagonal is always true.
                        isSameFct[k, j] = (string.Compare(dataset.column[k].fctOrScalarName, dataset.column[j].fctOrScalarName) == 0);
                    }
                }

                //----
                MCExpressionEval mcExpressionEval = new MCExpressionEval(this.localScalarList, this.localMatList, this.localFctList);

                //-------------------------------------------------
                // init all values
                //-------------------------------------------------
                dataset.initializeColumnValues();
                // A zero or negative lower bound has no logarithm, so a log-scale run ends with
                // an exception instead of producing NaN values.
                if (dataset.scaleType == MCDataset.MCDatasetScaleType.LOG && dataset.x_min <= 0) {
                    throw new Exception("In Spalte 1: Bei logarithmischer Skala muss die untere Grenze größer als 0 sein!");
                }

                //------------------------------------------
                //---- start calculation ----
                //------------------------------------------
                for (int k = 0; k <= dataset.steps; k++) {

                    //-----
                    // 1) determine the value for the abscissa
                    //-----
                    if (dataset.scaleType == MCDataset.MCDatasetScaleType.LOG) {
                        // Log scale: the exponent runs evenly from Log10(x_min) to Log10(x_max),
                        // so with x_min=1, x_max=1000 and steps=3 the abscissa is 1, 10, 100,
                        // 1000.
                        tempScalar.d_value = Pow(10, Log10(dataset.x_min) + k * (Log10(dataset.x_max) - Log10(dataset.x_min)) / dataset.steps);
                    } else {
                        // Linear scale: evenly spaced values including both ends. x_min=0,
                        // x_max=10 and steps=5 give 0, 2, 4, 6, 8 and 10 for k=0..5, six rows for
                        // five steps.
                        tempScalar.d_value = dataset.x_min + k * (dataset.x_max - dataset.x_min) / dataset.steps;
                    }
                    // k runs to steps inclusive, so every column's d_value needs at least steps+1
                    // entries.
                    dataset.column[0].d_value[k] = tempScalar.d_value;
                    // Writes the current abscissa into the scalar object held in localScalarList,
                    // the list the evaluator was built with.
                    tempScalar.copyTo(mcScalar[0]);

                    //-----
                    for (int i = 0; i < Const_nrOfColumns; i++) {
                        // Reset at each step so each distinct name is evaluated once per abscissa
                        // value.
                        isProcessed[i] = false;
                    }

                    //-----
                    // 2) calculate the values for all active other columns, but make each only once 
                    //-----
                    for (int i = 1; i < Const_nrOfColumns; i++) {
                        if (dataset.column[i].active && !isProcessed[i]) {

                            //----------
                            if (mcFct[i] != null) {
                                mcSym = mcExpressionEval.eval(mcFct[i], 0);
                            } else if (mcScalar[i] != null) {
                                // A scalar column is re-evaluated from its value text at display
                                // precision, so its stored number carries only the digits of that
                                // text.
                                mcSym = mcExpressionEval.eval(MCExpression.prepareForProcessing(mcScalar[i].getStringValue(MCOptions.MCPrecision.DISPLAY)), 0);
                            }
                            //----------

                            if (mcSym.id != MCSymTab.MCExprId.MCScalar) {
                                // A result that is not a scalar ends the whole run with EXCEPTION,
                                // naming the step and the column.
                                throw new Exception("Im Berechnungsschritt [" + k.ToString() + "] ist das Ergebnis in Spalte [" + (i + 1).ToString() + "] kein Skalar!");
                            }

                            // Starts at i because earlier columns are already marked processed; an
                            // inactive duplicate is skipped. Each receiving column takes Re or Im
                            // by its own setting, so if columns 1 and 2 both name f with Re and
                            // Im, one evaluation fills both parts.
                            for (int j = i; j < Const_nrOfColumns; j++) {
                                if (isSameFct[i, j] && dataset.column[j].active) {
                                    // Here the flag is only set, never cleared, so one complex
                                    // result in any step marks the column.
                                    if (mcSym.mcScalar.valueType == MCScalar.MCScalarValueType.COMPLEX) {
                                        dataset.column[j].isComplex = true;
                                    }
                                    if (dataset.column[j].reOrImType == MCDatasetColumn.MCDataColReOrImType.REAL) {
                                        dataset.column[j].d_value[k] = MCScalar.Re(mcSym.mcScalar);
                                    } else {
                                        dataset.column[j].d_value[k] = MCScalar.Im(mcSym.mcScalar);
                                    }
                                    isProcessed[j] = true;
                                }
                            }
                        }
                    }
                    // Percentage done, with Const_ProgressBarMinValue as the floor: for steps=50
                    // it gives 1 at k=0, 2 at k=1 and 100 at k=50.
                    double z = Max(Const_ProgressBarMinValue, 100d * k / dataset.steps);
                    // Invoke is synchronous, so the worker waits for the UI thread to update the
                    // bar at every step.
                    this.progressBarCalculation.Dispatcher.Invoke(new updateProgressBarDelegate(updateProgressBarValue), z);
                }
                orgScalar.copyTo(mcScalar[0]); // restore original value
            } catch (Exception ex) {
                // The abscissa is put back only if its value was saved. Failures before that
                // point, such as unresolved names, happen before the scalar is overwritten.
                if (orgScalar != null) {
                    orgScalar.copyTo(mcScalar[0]); // restore original value
                }
                objPassed.excStr = ex.Message;
                // An exception that MCTask.isOperationCanceledException recognises is reported as
                // CANCELLED_BY_USER; any other is reported as EXCEPTION with its message.
                objPassed.rc = MCTask.isOperationCanceledException(ex) ? MCCalculationTaskEndReason.CANCELLED_BY_USER : MCCalculationTaskEndReason.EXCEPTION;
            }
            // Reached after a normal end and after a caught exception; the early ERROR_IN_DATA
            // paths invoke the result display themselves before returning.
            this.Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), objPassed);
        }
        //---------------------------------------------

        //------------------------------------
        //------ validationCheckForDrop ------
        //------------------------------------
        private bool validationCheckForDrop(MCDataset mcDataset, out string rc_str) {
            // Runs the same checks and produces the same messages as validationCheck, but the
            // result is fixed before the column checks. Unresolvable names or an unclear
            // real/imaginary choice in columns 1 to 4 only add text to rc_str and leave the result
            // true. buttonDragAndDrop_Drop accepts such a dataset and then shows the collected
            // messages.
            rc_str = string.Empty;
            bool isOk = true;

            isOk = MCDataset.isValidName(mcDataset.name, ref rc_str);

            if (mcDataset.x_min >= mcDataset.x_max) {
                rc_str += "- In den Laufgrenzen der Spalte 1 ist die untere Grenze gößer oder gleich der oberen Grenze!\r\n";
            }
            if (mcDataset.steps < Const_minSteps) {
                rc_str += "- Die Anzahl der Schritte ist zu klein! - das Minimum ist [" + Const_minSteps.ToString() + "].\r\n";
            }
            if (mcDataset.steps > Const_maxSteps) {
                rc_str += "- Die Anzahl der Schritte ist zu groß !- das Maximum ist [" + Const_maxSteps.ToString() + "].\r\n";
            }
            if (mcDataset.scaleType != MCDataset.MCDatasetScaleType.LINEAR && mcDataset.scaleType != MCDataset.MCDatasetScaleType.LOG) {
                rc_str += "- Die Skala ist weder linear noch logarithmisch ausgewählt!\r\n";
            }
            isOk = (isOk && rc_str.Length == 0);

            for (int i = 1; i < Const_nrOfColumns; i++) {
                if (mcDataset.column[i].active) {
                    MCFct f = this.localFctList.Find(x => string.Compare(x.name, mcDataset.column[i].fctOrScalarName) == 0);
                    MCScalar s = this.localScalarList.Find(x => string.Compare(x.name, mcDataset.column[i].fctOrScalarName) == 0);
                    if ((f == null) == (s == null)) {
                        rc_str += "- In Spalte [" + (i + 1).ToString() + "] lässt sich für [" + mcDataset.column[i].fctOrScalarName + "] nicht eindeutig eine Funktion oder ein Skalar ermitteln!\r\n";
                    }
                    if (mcDataset.column[i].reOrImType != MCDatasetColumn.MCDataColReOrImType.REAL && mcDataset.column[i].reOrImType != MCDatasetColumn.MCDataColReOrImType.IMAGINARY) {
                        rc_str += "- In Spalte [" + (i + 1).ToString() + "] ist nicht eindeutig zwischen realem oder imaginären Wert unterschieden!\r\n";
                    }
                }
            }
            return (isOk);
        }
        //-------------------------------

        //-----------------------------------------------
        //---- Event --- buttonDragAndDrop_MouseDown ----
        //-----------------------------------------------
        private void buttonDragAndDrop_MouseDown(object sender, MouseButtonEventArgs e) {

            // Starts dragging the selected dataset out of the window, but only on a left-button
            // press, only when no calculation blocks it, and only when the selection maps to a
            // dataset in the working list. The dataset is placed in a new MCAnaModel and handed to
            // MainWindow.dragMCAnaModel; e.Handled stops further handling of the press.
            try {
                //--- prepare data for dragging
                if (e.ChangedButton != MouseButton.Left) {
                    return;
                }
                if (e.LeftButton != MouseButtonState.Pressed) {
                    return;
                }

                //--- can or shall I drag and drop? ---
                if (questionForCancellation()) {
                    return;
                }

                //--- can or shall I drag and drop? ---
                int index = this.comboBoxDatasetName.SelectedIndex;
                // SelectedIndex is -1 with no selection; the upper bound check covers a box that
                // no longer matches the working list.
                if (index < 0 || index >= this.localDatasetList.Count) {
                    return;
                }
                string name = this.comboBoxDatasetName.SelectedItem.ToString();
                MCDataset dataset = this.localDatasetList.Find(x => string.Compare(x.name, name) == 0);
                if (dataset == null) {
                    return;
                }
                //---

                //---
                MCAnaModel mcAna = new MCAnaModel();

                // The working-list object itself is added, not a getCopy result.
                mcAna.mcDatasetList.Add(dataset);
                MainWindow.dragMCAnaModel((Button)sender, mcAna);
                e.Handled = true;

            } catch (Exception ex) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        //-----------------------------------------------

        //-----------------------------
        //--- buttonDragAndDrop_DragOver
        //-----------------------------
        private void buttonDragAndDrop_DragOver(object sender, DragEventArgs e) {

            // Starts with no drop effect. While a calculation blocks the dialog, the effect stays
            // none and the event is marked handled; otherwise MainWindow.dragOver decides the
            // effect.
            try {
                e.Effects = DragDropEffects.None;

                //--- can or shall I drag and drop? ---
                if (questionForCancellation()) {
                    e.Handled = true;
                    return;
                }

                MainWindow.dragOver(this, e);

            } catch (Exception ex) {
                MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + ex.Message, "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        //-----------------------------

        //-----------------------------
        //--- buttonDragAndDrop_Drop
        //-----------------------------
        private void buttonDragAndDrop_Drop(object sender, DragEventArgs e) {

            // Accepts a single dataset dropped as a file. Only the first dropped file is loaded
            // through MainWindow.dragAndDrop_FileLoad, and the loaded model must contain exactly
            // one dataset. A dataset that passes validationCheckForDrop replaces the same-named
            // entry through copyTo or is appended; the combo boxes are then rebuilt, the dataset
            // is selected and loaded, and dialogDataChanged is set. Any collected messages are
            // shown afterwards, even when the dataset was accepted.
            try {
                // A drop that carries no file list gives null and is ignored.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, true);
                if (files == null || files.Length == 0) {
                    return;
                }

                if (MainWindow.dragAndDrop_FileLoad(files[0], out MCAnaModel mcanaModel)) {
                    // hasDatasets is checked before the count, so a model with no datasets gets
                    // its own message.
                    if (mcanaModel.hasDatasets() == false) {
                        MessageBox.Show("Hierher können nur Datenreihen gezogen werden!", "Hinweis", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                        return;
                    }
                    if (mcanaModel.mcDatasetList.Count > 1) {
                        MessageBox.Show("Es kann nur jeweils \"eine\" Datenreihe hierher gezogen werden!", "Hinweis", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                        return;
                    }

                    MCDataset cp = mcanaModel.mcDatasetList[0];
                    String errString;
                    if (validationCheckForDrop(cp, out errString)) {
                        MCDataset dataSer = this.localDatasetList.Find(x => string.Compare(x.name, cp.name) == 0);
                        if (dataSer != null) {
                            cp.copyTo(dataSer);
                        } else {
                            this.localDatasetList.Add(cp);
                        }
                        this.buttonViewResult.Visibility = Visibility.Hidden;
                        this.updateProgressBarValue(Const_ProgressBarStandbyValue);
                        this.dialogDataChanged = true;

                        //--- take it over
                        updateComboBoxen();
                        this.comboBoxDatasetName.SelectedItem = cp.name;
                        // Called directly so the form and the view button reflect cp whether or
                        // not setting SelectedItem raised the event; the handler does not use its
                        // arguments.
                        comboBoxDatasetName_SelectionChanged(null, null);
                    }
                    if (errString.Length > 0) {
                        MessageBox.Show("Bitte prüfen Sie die Transfer-Daten! :\r\n\r\n" + errString, "Fehler");
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\r\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        //-----------------------------

        //------------------------------------------
        //---- Event --- buttonViewResult_Click -------
        //------------------------------------------
        private void buttonViewResult_Click(object sender, RoutedEventArgs e) {
            // Opens the overview dialog for the selected dataset from the working list and
            // disposes it after it closes. Nothing happens when no dataset matches the selection.
            try {
                if (questionForCancellation()) {
                    return;
                }

                String s = (this.comboBoxDatasetName.SelectedItem == null) ? string.Empty : this.comboBoxDatasetName.SelectedItem.ToString();

                MCDataset selectedSer = this.localDatasetList.Find(x => string.Compare(x.name, s) == 0);
                if (selectedSer != null) {
                    MCWindowEditDatasetOverview mcDialog = new MCWindowEditDatasetOverview(selectedSer);
                    mcDialog.ShowDialog();
                    mcDialog.Dispose();
                }

            } catch (Exception ex) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        //-------------------------------------------

        //-------------------------------------------
        //---- Event --- buttonSaveAs_Click --  -----
        //-------------------------------------------
        private void buttonSaveAs_Click(object sender, RoutedEventArgs e) {
            // Writes the selected dataset's values as text, one line per abscissa point, with each
            // column's value formatted with the display-precision format and separated by tabs.
            // The row count comes from the length of column 0's array, and all five columns are
            // written, active or not. Exceptions are shown in a message box.
            try {
                if (questionForCancellation()) {
                    return;
                }

                string pDigit = MCOptions.getMainOptionElement().getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY);  // global prec for display
                String s = (this.comboBoxDatasetName.SelectedItem == null) ? string.Empty : this.comboBoxDatasetName.SelectedItem.ToString();

                String datCont;
                MCDataset selectedDataset = this.localDatasetList.Find(x => string.Compare(x.name, s) == 0);
                if (selectedDataset == null) {
                    return;
                }

                if (saveFileDialog1.ShowDialog() == true) {
                    // File.CreateText replaces an existing file; the dialog's OverwritePrompt has
                    // already asked before that point.
                    StreamWriter outStream = File.CreateText(saveFileDialog1.FileName);
                    for (int i = 0; i < selectedDataset.column[0].d_value.Length; i++) {
                        datCont = string.Empty;
                        for (int k = 0; k < selectedDataset.column.Length; k++) {
                            datCont += selectedDataset.column[k].d_value[i].ToString(pDigit);
                            // The tab goes only between columns, so no line ends with a tab.
                            if (k < selectedDataset.column.Length - 1) {
                                datCont += "\t";
                            }
                        }
                        outStream.WriteLine(datCont);
                    }
                    outStream.Close();
                }

            } catch (Exception ex) {
                MessageBox.Show("Unvorhergesehene Ausnahme aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }
        //-------------------------------------------

        //---
        private void buttonApply_Click(object sender, RoutedEventArgs e) {
            // Writes the working lists back into the model's lists without closing the window.
            // Each model list is cleared and refilled with getCopy results of the working entries,
            // so the dialog keeps its own objects. dialogDataChanged makes a later Cancel or close
            // still report true.
            try {
                if (questionForCancellation()) {
                    return;
                }
                pOrgDatasetList.Clear();
                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();
                foreach (MCDataset dat in localDatasetList) {
                    pOrgDatasetList.Add(dat.getCopy());
                }
                foreach (MCScalar scl in localScalarList) {
                    pOrgScalarList.Add(scl.getCopy());
                }
                foreach (MCMat mat in localMatList) {
                    pOrgMatList.Add(mat.getCopy());
                }
                foreach (MCFct fct in localFctList) {
                    pOrgFctList.Add(fct.getCopy());
                }
                this.dialogDataChanged = true;

            } catch {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }
        //---

        //---
        private void buttonOk_Click(object sender, RoutedEventArgs e) {
            // Hands the working objects themselves to the model's lists, not getCopy results, then
            // clears the working lists and closes with DialogResult true.
            try {
                if (questionForCancellation()) {
                    return;
                }
                //--- copy data back
                pOrgDatasetList.Clear();
                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();
                foreach (MCDataset dat in localDatasetList) {
                    pOrgDatasetList.Add(dat);
                }
                foreach (MCScalar scl in localScalarList) {
                    pOrgScalarList.Add(scl);
                }
                foreach (MCMat mat in localMatList) {
                    pOrgMatList.Add(mat);
                }
                foreach (MCFct fct in localFctList) {
                    pOrgFctList.Add(fct);
                }
                //---
                localDatasetList.Clear();
                // Clearing the working lists after the handover leaves the model's lists filled,
                // because those hold their own references to the same objects.
                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

                this.DialogResult = true;
                this.Close();

            } catch {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        //---
        private void buttonCancel_Click(object sender, RoutedEventArgs e) {
            // Empties the working lists and closes. The result equals dialogDataChanged, so the
            // caller sees true after an Apply or an accepted drop.
            try {
                if (questionForCancellation()) {
                    return;
                }
                localDatasetList.Clear();
                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

                this.DialogResult = dialogDataChanged;
                this.Close();

            } catch (Exception ex) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        //--- Event-Method - Window_KeyDown
        private void Window_KeyDown(object sender, KeyEventArgs e) {
            // F1 opens the help file at the keyword index for this topic. Escape takes the Cancel
            // path with null event args, which buttonCancel_Click does not use.
            if (e.Key == System.Windows.Input.Key.F1) {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Datenreihen exportieren");
            } else if ((e.Key == System.Windows.Input.Key.Escape)) {
                this.buttonCancel_Click(sender, null);
            }
        }
        //---

        //--- Event-Method - Window_Closing
        private void Window_Closing(object sender, CancelEventArgs e) {
            // Every close, including the title-bar button and the Close calls from OK and Cancel,
            // first asks questionForCancellation, and a true answer cancels the close. When
            // dialogDataChanged is set, DialogResult is forced to true, so a plain window close
            // after Apply still reports the change.
            if (questionForCancellation()) {
                e.Cancel = true;
                return;
            }
            if (dialogDataChanged) {
                DialogResult = true;
            }
        }
        //---
    }
}
