/*
 * Edits coordinate systems on working lists that the constructor fills with getCopy results from
 * the caller's scalar, matrix, function and VA lists and from the global
 * MCVarious.vaCoordSys_List. Choosing a name in the combo box shows that system through
 * fillWithData. Set reads the fields in getDataItem, checks the name in validationCheck, disables
 * the dialog and runs symbolicActionWorker as a task, which posts its result through the
 * Dispatcher to showSymbolicActionWorkerResult; that method re-enables the dialog and merges the
 * system into the working list. Apply and OK write the working lists back into the caller's lists
 * and the global list, then attach the VA elements to the new systems, while Cancel drops the
 * working lists. Every user action first passes questionForCancellation and stops while the user
 * keeps a running calculation.
 */
using SelvaVel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using static SelvaVel.MCExpression;
using static SelvaVel.MCOptions;
using System.Linq.Expressions;
using System.CodeDom;

namespace SelvaVel
{
    /// <summary>
    /// Dialog to define a coordinate system
    /// </summary>
    public partial class MCWindowVADefCoordSys : Window
    {
        /// <summary>
        /// The caller's lists, held by reference; only buttonApply_Click and buttonOk_Click clear
        /// and refill them, so nothing the dialog does reaches the caller before one of those two
        /// runs.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;
        private List<VAElement> pOrgVAList;

        /// <summary>
        /// Working lists that every edit, child window and registration in this dialog uses; they
        /// are created empty even when a caller list is null, so later loops over them never meet
        /// null.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;
        private List<VAElement> localVAList;
        /// <summary>
        /// Working set of coordinate systems, filled from MCVarious.vaCoordSys_List; the combo box
        /// items are rebuilt from its names in list order, and new, deleted or computed systems
        /// change only this list until Apply or OK.
        /// </summary>
        private List<VACoordSys> localCoordSysList;

        /// <summary>
        /// Set only in buttonApply_Click; Window_Closing turns it into DialogResult true, so the
        /// caller still learns about applied data when the dialog is later closed through Cancel or
        /// Escape.
        /// </summary>
        private bool dialogDataChanged; // need to remember about data changes to be able to evaluate dependencies - this may not be done for cancels

        private MCOptions mcOpt;
        /// <summary>
        /// Carrier between the UI thread and the worker task: buttonAction_Click fills vaCs,
        /// symbolicActionWorker writes ortho, rc and excStr, and showSymbolicActionWorkerResult
        /// reads them back on the UI thread.
        /// </summary>
        private class MCSymbolicObjPassed
        {
            public VACoordSys_UserDefined vaCs;
            public VACoordSys.VACoordSys_Orthogonal ortho;
            public VACoordSys.VACoordSysError rc;
            public string excStr;
            public MCSymbolicObjPassed()
            {
                vaCs = null;
                ortho = VACoordSys.VACoordSys_Orthogonal.UNDEF;
                rc = VACoordSys.VACoordSysError.UNDEF;
                excStr = string.Empty;
            }
        }
        /// <summary>
        /// Built over the caller's original lists, not over the local working lists.
        /// </summary>
        MCExpressionEval mcExpressionEval;

        /// <summary>
        /// System currently shown, taken from localCoordSysList; it is null when no item is
        /// selected or no name matches, and fillWithData, button_euvw_Click and
        /// buttonAutoDefine_Click read it.
        /// </summary>
        VACoordSys vaCoordSys;

        /// <summary>
        /// Task that runs symbolicActionWorker; null until the first Set, and passed to the MCTask
        /// helpers by questionForCancellation and showSymbolicActionWorkerResult.
        /// </summary>
        protected Task symbolicActionWorker_Task;
        /// <summary>
        /// Original Cursor (not Waitcursor)
        /// </summary>
        private Cursor orgCursor = null;

        /// <summary>
        /// Max.Length of References - Display before "..." is shown
        /// </summary>
        const int Const_Max_ReferenceListCount = 5;

        /// <summary>
        /// Constructor - Dialog box for coordinate systems
        /// </summary>
        /// <param name="pOSL">Scalar list</param>
        /// <param name="pOML">Matrix list</param>
        /// <param name="pOFL">Function list</param>
        /// <param name="pOVAL">VA-List</param>
        /// <param name="name">Coordinate system name that is to be displayed</param>
        public MCWindowVADefCoordSys(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, List<VAElement> pOVAL, string name = "")
        {
            // Must run first, since every control field used below is created by it.
            this.InitializeComponent();
            //---
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/MCAna_Icon09.png"));
            //---
            symbolicActionWorker_Task = null;
            // Kept so that dialogIsEnabled(true) can put back the cursor after showing the wait
            // cursor.
            orgCursor = this.Cursor;

            mcOpt = getMainOptionElement();

            // Lists (original/local)
            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;
            pOrgVAList = pOVAL;

            // Fresh lists, independent of the caller's list objects; the copy loops below fill
            // them.
            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            localVAList = new List<VAElement>();
            localCoordSysList = new List<VACoordSys>();

            dialogDataChanged = false; // no dialog data changes yet

            // Selected CoordSys Item
            vaCoordSys = null;

            // Initialization of Family Buttons for Greek-Symbols
            textBoxUVWParameters.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            // Each of the four expression boxes gets both the small and the capital letter set.
            textBoxUVWParameters.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBox_ru.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_ru.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBox_rv.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_rv.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBox_rw.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_rw.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            // Create Evaluation for checks
            mcExpressionEval = new MCExpressionEval(pOrgScalarList, pOrgMatList, pOrgFctList);

            // Fill up local list in order to modify or to keep original data
            if (pOrgFctList != null)
            {
                // A null caller list leaves its working list empty; otherwise each entry is
                // replaced by its getCopy result, in the caller's order.
                foreach (MCFct tmpFOrg in pOrgFctList)
                {
                    MCFct tmpF = tmpFOrg.getCopy();
                    localFctList.Add(tmpF);
                }
            }
            if (pOrgMatList != null)
            {
                foreach (MCMat tmpMOrg in pOrgMatList)
                {
                    MCMat tmpM = tmpMOrg.getCopy();
                    localMatList.Add(tmpM);
                }
            }
            if (pOrgScalarList != null)
            {
                foreach (MCScalar tmpSOrg in pOrgScalarList)
                {
                    MCScalar tmpS = tmpSOrg.getCopy();
                    localScalarList.Add(tmpS);
                }
            }
            if (pOrgVAList != null)
            {
                foreach (VAElement tmpVaOrg in pOrgVAList)
                {
                    VAElement tmpVa = tmpVaOrg.getCopy();
                    localVAList.Add(tmpVa);
                }
            }
            // The global coordinate-system list is copied the same way, without a null test; this
            // working list is the only source for the combo box items.
            foreach (VACoordSys tmpVaOrg in MCVarious.vaCoordSys_List)
            {
                VACoordSys tmpVaCs = tmpVaOrg.getCopy() as VACoordSys;
                localCoordSysList.Add(tmpVaCs);
            }

            // Selects the item whose name equals name, or sets index -1 when none matches; with
            // the default empty name nothing is selected, so the first item is chosen below, which
            // raises SelectionChanged and fills the fields.
            update_ComboBoxCoordSysName(name);
            if (name.Length == 0)
            {
                if (comboBoxCoordSysName.Items.Count > 0)
                {
                    comboBoxCoordSysName.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Retrieve all needed data to display on the window
        /// </summary>
        /// <param name="vaCs">CoordSys item CoordSys to be retrieved</param>
        private void fillWithData(VACoordSys vaCs)
        {
            // Fills every field from vaCs; a null vaCs clears them and disables the unit-vector
            // buttons and Set.
            MCOptions mcOptions = MCOptions.getMainOptionElement();

            // The early return below keeps the code after it from dereferencing a null system.
            if (vaCs == null)
            {
                this.textBoxUVWParameters.Text = string.Empty;
                this.textBox_ru.Text = string.Empty;
                this.textBox_rv.Text = string.Empty;
                this.textBox_rw.Text = string.Empty;

                this.textBox_hu.Text = string.Empty;
                this.textBox_hv.Text = string.Empty;
                this.textBox_hw.Text = string.Empty;

                this.button_eu.IsEnabled = false;
                this.button_ev.IsEnabled = false;
                this.button_ew.IsEnabled = false;

                this.checkBoxDraft.IsChecked = false;

                this.buttonSetCoordSys.IsEnabled = false;

                return;
            }

            // Only names from index 3 onward are shown, joined by single spaces; for an array of
            // six whose entries 3 to 5 are named u, v, w the box shows "u v w". A non-null array
            // needs at least four entries here.
            if (vaCs.basicCoordScalars != null)
            {
                textBoxUVWParameters.Text = vaCs.basicCoordScalars[3].name;
                for (int i = 4; i < vaCs.basicCoordScalars.Length; i++)
                {
                    textBoxUVWParameters.Text = textBoxUVWParameters.Text + " " + vaCs.basicCoordScalars[i].name;
                }
            }
            else
            {
                textBoxUVWParameters.Text = string.Empty;
            }
            
            // The null-conditional chain turns a missing array or a missing entry into empty text
            // instead of an exception.
            textBox_ru.Text = vaCs.xyz_von_uvw?[0]?.fctStr ?? string.Empty;
            textBox_rv.Text = vaCs.xyz_von_uvw?[1]?.fctStr ?? string.Empty;
            textBox_rw.Text = vaCs.xyz_von_uvw?[2]?.fctStr ?? string.Empty;

            textBox_hu.Text = vaCs.h_uvw?[0]?.fctStr ?? string.Empty;
            textBox_hv.Text = vaCs.h_uvw?[1]?.fctStr ?? string.Empty;
            textBox_hw.Text = vaCs.h_uvw?[2]?.fctStr ?? string.Empty;

            // Buttons for the unit vectors
            button_eu.IsEnabled = vaCs.e_uvw?[0] != null;
            // A button is enabled only when its unit vector exists, since button_euvw_Click opens
            // nothing for a null vector.
            button_ev.IsEnabled = vaCs.e_uvw?[1] != null;
            button_ew.IsEnabled = vaCs.e_uvw?[2] != null;

            this.checkBoxDraft.IsChecked = vaCs.isDraft;
            // Set is disabled for producer-type systems; validationCheck also refuses to store a
            // system under a producer-type name.
            this.buttonSetCoordSys.IsEnabled = !vaCs.isProducerType();
        }

        /// <summary>
        /// Selection of CoordSys in Combobox has been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxCoordSysName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Handlers return when questionForCancellation yields true and go on when it
                // yields false; every user action below starts with this guard.
                if (questionForCancellation())
                {
                    return; // no cancellation and continue operation
                }
                // SelectedItem is null after the items are cleared or when the index is -1; a null
                // vaCoordSys makes fillWithData clear the fields.
                if (comboBoxCoordSysName.SelectedItem == null)
                {
                    vaCoordSys = null;
                }
                else
                {
                    string findName = comboBoxCoordSysName.SelectedItem.ToString();
                    // String.Compare without options compares with case and culture; if two
                    // systems share a name, Find returns the first.
                    vaCoordSys = localCoordSysList.Find(x => String.Compare(x.name, findName) == 0);
                }
                fillWithData(vaCoordSys); // Dialog: display
            }
            catch (Exception ex)
            {
                // The OK/Cancel choice is not read; every handler shows this same box for an
                // unexpected exception.
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                    "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Update CoordSysName-ComboBox items - define the item "name" to be displayed
        /// </summary>
        /// <param name="name">Item to be selected, when not found no item is selected</param>
        private void update_ComboBoxCoordSysName(string name)
        {
            // Stays -1 when no item matches, which leaves nothing selected.
            int displayIndex = -1;

            // Clearing and re-selecting can raise SelectionChanged, which refills the fields from
            // localCoordSysList through the handler above.
            comboBoxCoordSysName.Items.Clear();
            foreach (VACoordSys item in localCoordSysList)
            {
                comboBoxCoordSysName.Items.Add(item.name);
                if (String.Compare(item.name, name) == 0)
                {
                    // With repeated names the last match wins here: for the list A, B, A and name
                    // A the index becomes 2, while Find in the selection handler returns the first
                    // A.
                    displayIndex = comboBoxCoordSysName.Items.Count - 1;
                }
            }
            comboBoxCoordSysName.SelectedIndex = displayIndex;
        }

        /// <summary>
        /// Button [ u, v, w ] - display a copy of the unit vector
        /// </summary>
        /// <param name="sender">(Only Button event handling)</param>
        /// <param name="e">(Only Button event handling)</param>
        private void button_euvw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // no cancellation and continue operation
                }

                VAFieldVector fld = null;
                // The sender picks the unit vector: button_eu gives index 0, button_ev 1,
                // button_ew 2; the ?. leaves fld null when no system is selected.
                if (sender == button_eu)
                {
                    fld = vaCoordSys?.e_uvw[0];
                }
                else if (sender == button_ev)
                {
                    fld = vaCoordSys?.e_uvw[1];
                }
                else if (sender == button_ew)
                {
                    fld = vaCoordSys?.e_uvw[2];
                }
                if (fld != null)
                {
                    // The child window gets a getCopy result of the vector and the working lists;
                    // the dialog result is not read, so nothing from the child is taken back into
                    // vaCoordSys.
                    fld = fld.getCopy() as VAFieldVector;
                    MCWindowVADefFieldVector childWindow = new MCWindowVADefFieldVector(localScalarList, localMatList, localFctList, localVAList, string.Empty, fld);
                    childWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                    "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Is a vaCs still referenced - collect list
        /// </summary>
        /// <param name="vaCs">VACoordSys-item to be checked for referenced VAElements</param>
        /// <param name="vaList">List of referencing VAElements (including tmpList)</param>
        /// <param name="maxSizeMinusOne">Max Sublist element -1 for the displayed list as a halt condition to copmute this list.</param>
        /// <returns>true referenced, false not (be careful with maxSizeMinusOne)</returns>
        private bool isReferenced(VACoordSys vaCs, out List<VAElement> vaList, int maxSizeMinusOne)
        {
            // A fresh list is always assigned, so the out value is never null, even when
            // localVAList is empty.
            vaList = new List<VAElement>();
            foreach (VAElement vaEl in localVAList)
            {
                if (vaEl.referencesCoordSys(vaCs))
                {
                    vaList.Add(vaEl);
                }
                // Collection stops after maxSizeMinusOne + 1 matches; with 5 it stops at the sixth
                // referencing element, so the true/false result is exact but the list may be
                // partial.
                if (vaList.Count > maxSizeMinusOne)
                {
                    break; // no further computing
                }
            }
            return (vaList.Count > 0);
        }

        /// <summary>
        /// Validation of expression list
        /// </summary>
        /// <param name="vaCs">argument expression to check</param>
        /// <returns>If true then ok to continue</returns>
        private bool validationCheck(VACoordSys_UserDefined vaCs)
        {
            // Starts as true and turns false only when strChk holds text at the end.
            bool isOk = true; // Default: Everything is Ok
            string strChk = string.Empty;

            // CoordSys-name Check Start
            isValidName(vaCs.name, ref strChk, null, (int)MCOptions.MCForbiddenNames.KEYWORDS);
            // isValidName gets strChk by reference, and any text it leaves there counts as a
            // failed name; only a name that passed is compared with the existing systems.
            if (strChk.Length == 0)
            {
                VACoordSys existingVaCs = localCoordSysList.Find(x => String.Compare(x.name, vaCs.name) == 0);
                // A user-defined system with the same name passes and is later overwritten in
                // showSymbolicActionWorkerResult; a producer-type name adds the message that a
                // supplied system already uses it.
                if (existingVaCs != null && existingVaCs.isProducerType())
                {
                    // Producer-Type - CoordSys cannot be overwritten
                    strChk = strChk + "- Die Daten konnten nicht übernommen werden, da unter diesem Koordinatensystem-Namen [" + vaCs.name + "] bereits ein mitgeliefertes Koordinaten-System vorhanden ist. Geben Sie zuerst einen neuen Namen ein!\r\n";
                }

            }
            // CoordSys-name Check End

            if (strChk.Length > 0)
            {
                // Returning false makes buttonAction_Click stop before the task is started.
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + strChk, "Fehler");
                isOk = false;
                return isOk;
            }

            return isOk;
        }

        /// <summary>
        /// Complete data from dialog fields before creation of item
        /// </summary>
        /// <returns>if item cannot be set to null</returns>
        private VACoordSys_UserDefined getDataItem()
        {
            // Gathers one message line per problem, so several missing inputs show in one box.
            string chkStr = string.Empty;

            string[] coordScalars = null;
            MCFct[] coordXYZRep = new MCFct[3] { null, null, null };
            // The name comes from the combo box text, not from vaCoordSys, so the system is built
            // under whatever name the box shows.
            string localCsName = comboBoxCoordSysName.Text;

            // Each match of rxUserSymbol becomes one parameter name, in order; fewer than three
            // matches show the counted number, for example [2], and return null.
            MatchCollection userSymbolMatchCollections = MCExpression.rxUserSymbol.Matches(textBoxUVWParameters.Text);
            if (userSymbolMatchCollections.Count >= 3)
            {
                coordScalars = new string[userSymbolMatchCollections.Count];
                for (int idx = 0; idx < userSymbolMatchCollections.Count; idx++)
                {
                    coordScalars[idx] = userSymbolMatchCollections[idx].Value;
                }
            }
            else
            {
                chkStr = chkStr + "- Es müssen mindestens drei Variablen als Koordinatensystem-Parameter eingegeben werden! Es wurden nur [" + userSymbolMatchCollections.Count.ToString() +"] gezählt.";
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben! :\r\n\r\n" + chkStr, "Fehler");
                return null;
            }

            // Each expression is passed through prepareForProcessing and wrapped as a function
            // named x, y or z; the empty test below runs on that processed text.
            coordXYZRep[0] = new MCFct("x", MCExpression.prepareForProcessing(textBox_ru.Text));
            coordXYZRep[1] = new MCFct("y", MCExpression.prepareForProcessing(textBox_rv.Text));
            coordXYZRep[2] = new MCFct("z", MCExpression.prepareForProcessing(textBox_rw.Text));

            for (int idx = 0; idx < 3; idx++)
            {
                if (coordXYZRep[idx].fctStr.Length == 0)
                {
                    chkStr = chkStr + "- Es fehlt die Eingabe in der TextBox für " + coordXYZRep[idx].name + "(u,v,w).\r\n";
                }
            }
            if (chkStr.Length > 0)
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben! :\r\n\r\n" + chkStr, "Fehler");
                return null;
            }

            // A null Draft state counts as not a draft; only a non-draft registers its scalars,
            // into the working lists, and this happens before validationCheck runs.
            VACoordSys_UserDefined vaCs = new VACoordSys_UserDefined(localCsName, coordScalars, coordXYZRep);
            vaCs.isDraft = this.checkBoxDraft.IsChecked ?? false;
            if (!vaCs.isDraft)
            {
                vaCs.registerScalars(localScalarList, localMatList, localFctList);
            }
            return vaCs;
        }

        /// <summary>
        /// Set up actions that may be disabled or enabled
        /// </summary>
        /// <param name="isEn">Actions are enabled or disabled</param>
        private void dialogIsEnabled(bool isEn)
        {
            // Disables or enables the input controls and switches the wait cursor; the other
            // buttons are not touched and rely on the questionForCancellation guard instead.
            this.comboBoxCoordSysName.IsEnabled = isEn;

            this.textBoxUVWParameters.IsEnabled = isEn;

            this.textBox_hu.IsEnabled = isEn;
            this.textBox_hv.IsEnabled = isEn;
            this.textBox_hw.IsEnabled = isEn;

            this.textBox_ru.IsEnabled = isEn;
            this.textBox_rv.IsEnabled = isEn;
            this.textBox_rw.IsEnabled = isEn;

            this.button_eu.IsEnabled = isEn;
            this.button_ev.IsEnabled = isEn;
            this.button_ew.IsEnabled = isEn;

            this.checkBoxDraft.IsEnabled = isEn;

            this.Cursor = isEn ? orgCursor : Cursors.Wait; // display waiting cursor

            // Runs on both disable and enable; because buttonAction_Click disables before
            // StartNew, the token handed to the task comes from the source reset here.
            MCTask.resetCtsAndToken();       // When tasks are still running this will not work
        }

        /// <summary>
        /// Button Action, Create a new Coordinate System
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonNewCoordSys_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // no cancellation and continue operation
                }

                // Number of Coordinate Systems - for an additional check for an update of the Combo-Box
                int numberOfCoordSysBefore = localCoordSysList.Count();

                // Create data-set while once in this dialog pressing a 'new' - button
                VACoordSys_UserDefined vaCs = getDataItem();

                // Create Window
                MCWindowVADefUniversalName childWindow = new MCWindowVADefUniversalName(MCWindowVADefUniversalName.MCUniversalType.COORD_SYS, this.localScalarList, this.localMatList, this.localFctList, this.localVAList, this.localCoordSysList);
                // The name dialog gets the working lists and may append a system to
                // localCoordSysList; comparing with the count taken before ShowDialog tells
                // whether it did. getDataItem ran before it, so vaCs holds the current fields, or
                // null after its own message.
                childWindow.ShowDialog();

                // Update and determine entry to be displayed
                if (numberOfCoordSysBefore != localCoordSysList.Count())
                {
                    // Item added
                    VACoordSys newVaCs = localCoordSysList.Last();
                    // The new entry is taken as the last list item; when the fields were complete
                    // their content is copied into it.
                    if (vaCs!=null)
                    {
                        string orgName = newVaCs.name;
                        vaCs.copyTo(newVaCs);
                        // Restoring the name after copyTo keeps the name chosen in the name dialog
                        // instead of the one in vaCs.
                        newVaCs.name = orgName;
                    }
                    // Rebuilds the combo box and selects the new system, which refills the fields.
                    update_ComboBoxCoordSysName(newVaCs.name); // Change Focus
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                    "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Set follows the same read, check and compute path as the action button.
        /// </summary>
        private void buttonSetCoordSys_Click(Object sender, RoutedEventArgs e)
        {
            buttonAction_Click(sender, e);
        }

        /// <summary>
        /// Delete a Coordinate System - When Referenced - Fail
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonDeleteCoordSys_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // no cancellation and continue operation
                }

                string delCoordSys = comboBoxCoordSysName.Text; // Selected Item on the GUI not from VaCs
                // An empty combo box text does nothing.
                if (delCoordSys.Length > 0)
                {
                    VACoordSys vaCs = localCoordSysList.Find(x => String.Compare(x.name, delCoordSys) == 0);
                    if (vaCs != null)
                    {
                        // Only user-defined systems may be deleted; any other type leads to the
                        // thrown message below.
                        if (vaCs.getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED)
                        {
                            List<VAElement> refVAList;
                            // With the limit 5 the search stops at six referencing elements; for
                            // eight references the message lists the first five names and then
                            // "...".
                            if (isReferenced(vaCs, out refVAList, Const_Max_ReferenceListCount))
                            {
                                string strException = "Das zu löschende Koordinatensystem [" + delCoordSys + "] wird noch in folgenden Elementen referenziert - und kann nicht gelöscht werden:\r\n\r\n";
                                for (int i = 0; i < Math.Min(refVAList.Count, Const_Max_ReferenceListCount); i++)
                                {
                                    strException = strException + "\t" + refVAList[i].name + "\r\n";
                                }
                                if (refVAList.Count > Const_Max_ReferenceListCount)
                                {
                                    strException = strException + "\t...\r\n";
                                }
                                // Throwing sends the text to the catch below, which shows it under
                                // the generic error text; the system stays in the list.
                                throw (new Exception(strException));
                            }
                            localCoordSysList.Remove(vaCs);
                            // The deleted name is no longer present, so the combo box ends with no
                            // selection and the fields are cleared.
                            update_ComboBoxCoordSysName(delCoordSys);
                        }
                        else
                        {
                            throw (new Exception("Das zu löschende Element [" + delCoordSys + "] ist ein fest codiertes mitgeliefertes Koordinatensystem - und kann nicht gelöscht werden!"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                    "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Registration of scalar uvw-symbols - may be used to set defaults
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAutoDefine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // no cancellation and continue operation
                }

                // Registers the scalars of the selected system into the working lists; with no
                // selection nothing happens.
                vaCoordSys?.registerScalars(this.localScalarList, this.localMatList, this.localFctList);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                    "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Ask for canceling any running asynchronous operation
        /// </summary>
        /// <returns>true when user aborts</returns>
        private bool questionForCancellation()
        {
            string extraStr = "Angewählter Vorgang nicht möglich! Symbolische Berechnung dauert noch an!\r\n\r\nSoll die Berechnung abgebrochen werden?";
            // Passes the worker task and the German prompt asking whether the running symbolic
            // calculation should be stopped; the callers return when this yields true.
            return (MCTask.questionForCancellation(symbolicActionWorker_Task, extraStr));
        }
        /// <summary>
        /// Button Action 1 - Action to be done when Action Button is pressed
        /// </summary>
        /// <param name="sender">(Only Button event handling)</param>
        /// <param name="e">(Only Button event handling)</param>
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            MCOptions mcOptions = MCOptions.getMainOptionElement();

            try
            {
                if (questionForCancellation())
                {
                    return; // no cancellation and continue operation
                }

                // getDataItem has already shown its own message when it returns null.
                VACoordSys_UserDefined vaCs = getDataItem();
                if (vaCs == null)
                {
                    // some inputs not given
                    return;
                }
                // A name that fails the check stops here, before the dialog is disabled.
                if (!validationCheck(vaCs))
                {
                    return; // Something has not been passed
                }

                // Offload into a task and a cancelation is possible
                MCSymbolicObjPassed mcObjPassed = new MCSymbolicObjPassed();
                // The system goes to the worker through the carrier, so the worker reads no
                // controls.
                mcObjPassed.vaCs = vaCs;
                // Must come before StartNew: dialogIsEnabled resets the cancellation source, so
                // the token on the next line comes from the fresh source.
                dialogIsEnabled(false);
                // The task runs symbolicActionWorker off the UI thread; its result returns through
                // the Dispatcher to showSymbolicActionWorkerResult.
                symbolicActionWorker_Task = Task.Factory.StartNew(() => symbolicActionWorker(mcObjPassed), MCTask.cancellationToken);
            }
            catch (Exception ex)
            {
                // Re-enables the controls so an exception while starting does not leave the dialog
                // locked with the wait cursor.
                dialogIsEnabled(true);
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                    "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Delegate type used to post the worker result to the UI thread with BeginInvoke.
        /// </summary>
        private delegate void showSymbolicActionWorkerResultDelegate(MCSymbolicObjPassed objPassed);
        /// <summary>
        /// Runs on the UI thread after the worker has posted it; it merges a computed system into
        /// the working list and reports its orientation, or reports the failure.
        /// </summary>
        private void showSymbolicActionWorkerResult(MCSymbolicObjPassed mcObjPassed)
        {
            try
            {
                // Waits on the task that posted this call; when it yields false the result is
                // dropped after the dialog is re-enabled below.
                bool isOperational = MCTask.waitForTask(symbolicActionWorker_Task, MCTask.MCCancelWaitErrorMsg.TIMING_ERROR_MSG);

                // Runs before any early return or message, so the dialog is usable again on every
                // path through this method.
                dialogIsEnabled(true);

                if (!isOperational)
                {
                    return;
                }

                MCOptions mcOptions = MCOptions.getMainOptionElement();
                VACoordSys.VACoordSysError rc = mcObjPassed.rc;
                VACoordSys_UserDefined vaCs = mcObjPassed.vaCs;
                VACoordSys.VACoordSys_Orthogonal ortho = mcObjPassed.ortho;
                VACoordSys existingVaCs = null;

                if (rc == VACoordSys.VACoordSysError.NO_ERROR)
                {
                    // A user-defined system of that name is overwritten in place, keeping the same
                    // list object and its position; any other type is removed and vaCs is appended
                    // at the end.
                    existingVaCs = localCoordSysList.Find(x => String.Compare(x.name, vaCs.name) == 0);
                    if (existingVaCs != null)
                    {
                        if (existingVaCs.getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED)
                        {
                            // simply overwrite
                            vaCs.copyTo(existingVaCs);
                        }
                        else
                        {
                            localCoordSysList.Remove(existingVaCs);
                            localCoordSysList.Add(vaCs);
                        }
                    }
                    else
                    {
                        localCoordSysList.Add(vaCs); // new entry
                    }
                    // Rebuilds the combo box and selects the stored system, which refills the
                    // fields.
                    update_ComboBoxCoordSysName(vaCs.name); // Change Focus

                    // For a draft the worker skips isOrthogonal, so ortho stays UNDEF and none of
                    // these three messages is shown.
                    if (ortho == VACoordSys.VACoordSys_Orthogonal.NON_ORTHOGONAL)
                    {
                        MessageBox.Show("Das Koordinatensystem wurde als [ nicht orthogonal ] erkannt!\r\n\nDie Benutzung dieses Koordinatensystems könnte zu fehlerhaften Ergebnissen führen!", "Hinweis!");
                    }
                    else if (ortho == VACoordSys.VACoordSys_Orthogonal.LEFT_HANDED)
                    {
                        MessageBox.Show("Das Koordinatensystem wurde als [ Links-System ] erkannt! Normalerweise werden Rechts-Systeme verwendet.\r\n\nDie Benutzung dieses Koordinatensystems könnte zu fehlerhaften Ergebnissen führen!", "Hinweis!");
                    }
                    else if (ortho == VACoordSys.VACoordSys_Orthogonal.RIGHT_HANDED)
                    {
                        MessageBox.Show("Das Koordinatensystem wurde erfolgreich als orthogonales Rechts-System erkannt!", "Hinweis!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    // The worker sets an error rc only in its catch, where excStr gets the
                    // exception message, so this branch shows rc alone when that message was
                    // empty.
                    if (mcObjPassed.excStr.Length == 0)
                    {
                        MessageBox.Show("Setzen mit Berechnung kehrt mit Fehlercode zurück!\r\n[ rc = " + mcObjPassed.rc.ToString() + "]", "Fehler aufgetreten!");
                    }
                    else
                    {
                        MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + mcObjPassed.excStr + "]\r\nrc=[" + mcObjPassed.rc.ToString() + "]", "Fehler");
                    }
                }
            }
            catch (Exception excp)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + excp.Message + "]", "Fehler");
            }
        }
        /// <summary>
        /// Runs on a pool thread and touches no controls; it only writes the carrier and posts the
        /// result back.
        /// </summary>
        private void symbolicActionWorker(object obj_para)
        {
            MCSymbolicObjPassed objPassed = (MCSymbolicObjPassed)obj_para;
            string errStr = string.Empty;
            try
            {
                VACoordSys_UserDefined vaCs = objPassed.vaCs;
                // A draft skips calculation and the orthogonality test and finishes with NO_ERROR
                // at once.
                if (!vaCs.isDraft)
                {
                    vaCs.calcAndAssignValues();
                    objPassed.ortho = vaCs.isOrthogonal();
                }
                objPassed.rc = VACoordSys.VACoordSysError.NO_ERROR;
            }
            catch (Exception exc)
            {
                // A cancellation maps to RC_CANCELED cast into the error enum, any other exception
                // to EXCEPTION_ERROR, and the message is kept for display.
                objPassed.rc = MCTask.isOperationCanceledException(exc) ? (VACoordSys.VACoordSysError)MCCancelException.RC_CANCELED : VACoordSys.VACoordSysError.EXCEPTION_ERROR;
                objPassed.excStr = exc.Message;
            }
            // Posted after both the success and the catch path, so the UI thread gets the result
            // and re-enables the dialog either way.
            this.Dispatcher.BeginInvoke(new showSymbolicActionWorkerResultDelegate(showSymbolicActionWorkerResult), new object[] { objPassed });
        }

        /// <summary>
        /// Attach all VAelements (exc. CoordSys) with new CoordSys Elements
        /// </summary>
        /// <param name="pOVAL">VAL list higher order</param>
        /// <param name="maxSizeMinusOne">Max List item for display - current halt condition</param>
        /// <returns>If rc is false, no reference could identified - an error message has to be output.</returns>
        private bool attachAllVAElementsToNewCoordSys(List<VAElement> pOVAL, int maxSizeMinusOne)
        {
            // Collects the elements whose attachToNewCoordSys call fails.
            List<VAElement> errList = new List<VAElement>();

            foreach (VAElement vaEl in pOVAL)
            {
                // Every element in the list is asked to attach to the new coordinate systems,
                // until the failure limit below is reached.
                if (!vaEl.attachToNewCoordSys())
                {
                    errList.Add(vaEl);
                }
                // Stops after maxSizeMinusOne + 1 failures; with 5, the sixth failure ends the
                // loop and the remaining elements are not attempted.
                if (errList.Count > maxSizeMinusOne)
                {
                    break; // no further assigning
                }
            }

            if (errList.Count > 0)
            {
                // some errors have been found
                string strErr = "Die Koordinatensysteme von den folgenden Elementen konnten nicht zugeordnet werden!:\r\n\r\n";
                // Lists at most maxSizeMinusOne names; with six collected failures and the limit 5
                // it shows five names, then "...".
                for (int i = 0; i < Math.Min(errList.Count, maxSizeMinusOne); i++)
                {
                    strErr = strErr + "\t" + errList[i].name + "\r\n";
                }
                if (errList.Count > maxSizeMinusOne)
                {
                    strErr = strErr + "\t...\r\n";
                }
                strErr = strErr + "Prüfen Sie die Definitionen und weisen dann den Daten evtl. das Koordinatensystem erneut zu.";
                // The German text asks to check the definitions and assign the coordinate system
                // again; the message box is the only place the names are shown.
                MessageBox.Show("Bitte überprüfen Sie die Daten!\r\n\r\n" + strErr, "Fehler");

                errList.Clear();

                return false;
            }
            return true;
        }

        /// <summary>
        /// Button: Continue with this settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // no cancellation and continue operation
                }

                // The caller's lists and the global list are emptied and refilled with getCopy
                // results, so the dialog keeps editing its own working objects after Apply; here
                // the caller lists must not be null.
                pOrgFctList.Clear();
                pOrgMatList.Clear();
                pOrgScalarList.Clear();
                pOrgVAList.Clear();
                MCVarious.vaCoordSys_List.Clear();

                foreach (MCFct tmpL in localFctList)
                {
                    MCFct tmpF = tmpL.getCopy();
                    pOrgFctList.Add(tmpF);
                }
                foreach (MCMat tmpL in localMatList)
                {
                    MCMat tmpM = tmpL.getCopy();
                    pOrgMatList.Add(tmpM);
                }
                foreach (MCScalar tmpL in localScalarList)
                {
                    MCScalar tmpS = tmpL.getCopy();
                    pOrgScalarList.Add(tmpS);
                }
                foreach (VACoordSys tmpVaCs in localCoordSysList)
                {
                    VACoordSys tmpVaNewCoordSys = tmpVaCs.getCopy() as VACoordSys;
                    MCVarious.vaCoordSys_List.Add(tmpVaNewCoordSys);
                    // Only user-defined systems also go into pOrgVAList; the other types live only
                    // in the global list.
                    if (tmpVaCs.getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED)
                    {
                        pOrgVAList.Add(tmpVaNewCoordSys); // MCVarious.vaCoordSys_List <--> pOrgVAList are to be defined together
                    }
                }
                // Coordinate systems in localVAList are skipped, since pOrgVAList has just
                // received them from localCoordSysList.
                foreach (VAElement tmpL in localVAList)
                {
                    if (!tmpL.isCoordSys())
                    {
                        VAElement tmpVaEl = tmpL.getCopy();
                        pOrgVAList.Add(tmpVaEl);
                    }
                }

                // Makes Window_Closing report DialogResult true later, even when the dialog is
                // closed with Cancel.
                dialogDataChanged = true;

                // Runs after the global list is refilled, so the elements attach to the systems
                // that are now stored there.
                attachAllVAElementsToNewCoordSys(pOrgVAList, Const_Max_ReferenceListCount);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                    "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Button: Cancel Processing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // no cancellation and continue operation
                }

                // Only the working lists are emptied; the caller's lists keep whatever the last
                // Apply wrote.
                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();
                localCoordSysList.Clear();

                // Close raises Window_Closing, which asks about a running task again and may keep
                // the window open.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                    "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Button: Finish with these settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // no cancellation and continue operation
                }

                // Unlike Apply, the working objects themselves move into the caller's lists
                // without getCopy, and the working lists are then cleared, since the dialog
                // closes.
                pOrgFctList.Clear();
                pOrgMatList.Clear();
                pOrgScalarList.Clear();
                pOrgVAList.Clear();
                MCVarious.vaCoordSys_List.Clear();

                foreach (MCFct tmpL in localFctList)
                {
                    pOrgFctList.Add(tmpL);
                }
                foreach (MCMat tmpL in localMatList)
                {
                    pOrgMatList.Add(tmpL);
                }
                foreach (MCScalar tmpL in localScalarList)
                {
                    pOrgScalarList.Add(tmpL);
                }
                foreach (VACoordSys tmpVaCs in localCoordSysList)
                {
                    MCVarious.vaCoordSys_List.Add(tmpVaCs);
                    if (tmpVaCs.getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED)
                    {
                        pOrgVAList.Add(tmpVaCs); // MCVarious.vaCoordSys_List <--> pOrgVAList are to be defined together
                    }
                }
                foreach (VAElement tmpL in localVAList)
                {
                    if (!tmpL.isCoordSys())
                    {
                        pOrgVAList.Add(tmpL);
                    }
                }

                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();
                localCoordSysList.Clear();

                // Attaching uses the refilled caller list, with the global list already holding
                // the new systems.
                attachAllVAElementsToNewCoordSys(pOrgVAList, Const_Max_ReferenceListCount);

                // Setting DialogResult on the modal window also closes it, and Window_Closing
                // runs.
                this.DialogResult = true; // Notify caller, something has changed
                this.Close();
            }
            catch
            {
                // A bare catch: the exception text is not shown, only a request to check the
                // inputs.
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        /// <summary>
        /// Used "F1 = Help", escape = close dialogue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 opens the help file at the keyword index entry for coordinate systems; Escape
            // runs the Cancel handler, which does not read its event arguments.
            if (e.Key == System.Windows.Input.Key.F1)
            {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Koordinatensysteme");
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                buttonCancel_Click(sender, null);
            }
        }

        /// <summary>
        /// Cancel processing while questionForCancellation is true. Notify caller, something has changed
        /// </summary>
        /// <param name="sender">(Ignored)</param>
        /// <param name="e">Cancel Event handling</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Setting e.Cancel keeps the window open while the user keeps the running
                // calculation.
                if (questionForCancellation())
                {
                    e.Cancel = true; // no cancellation and continue operation
                    return;
                }
                // True only after Apply; the caller then learns that its lists were rewritten.
                if (dialogDataChanged)
                {
                    this.DialogResult = true; // Notify caller, something has changed
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                    "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
    }
}
