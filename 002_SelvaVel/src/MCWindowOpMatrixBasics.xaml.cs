/*
 * Provides a WPF dialog that combines a matrix A with a second operand B and stores the result
 * under a name typed by the user. The operation is one of matrix product, scalar times matrix, sum
 * or difference. The constructor copies the caller's scalar, matrix and function lists into local
 * lists, and all work happens on these copies. buttonOk_Click writes the local contents back into
 * the caller's lists, while buttonCancel_Click discards them. Changing A or the operation rebuilds
 * the B combo box so that it offers only compatible operands. buttonAction_Click packs the inputs
 * into an MCObjPassed, runs actionWorker on a background task, and showActionWorkerResult merges
 * the outcome on the UI thread.
 */
using System.Windows;
using SelvaVel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;



namespace SelvaVel
{
  public partial class MCWindowOpMatrixBasics : Window
  {
    /// <summary>
    /// References to the caller's lists. They are read in the constructor to make copies and are
    /// emptied and refilled only in buttonOk_Click.
    /// </summary>
    private List<MCScalar>        pOrgScalarList        = null;
    private List<MCMat>           pOrgMatList           = null;
    private List<MCFct>           pOrgFctList           = null;

    /// <summary>
    /// Working copies that every child dialog and the calculation receive, so any edit stays local
    /// until OK is pressed.
    /// </summary>
    private List<MCScalar>        localScalarList       = null;
    private List<MCMat>           localMatList          = null;
    private List<MCFct>           localFctList          = null;

    /// <summary>
    /// Matrix currently chosen in combo box A, resolved by name from localMatList. While it is
    /// null, updateData and buttonAction_Click do nothing.
    /// </summary>
    private MCMat                 mcMatA                = null;
    /// <summary>
    /// Last background calculation, or null before the first one. Handed to
    /// MCTask.questionForCancellation so that handlers can tell whether a calculation is still
    /// running.
    /// </summary>
    private Task                  actionWorker_Task     = null;
    private Cursor                orgCursor             = null;                        // Damit man das alte Cursorbild wieder herstellen kann



    /// <summary>
    /// Any of the three list arguments may be null; the matching local list then simply stays
    /// empty. buttonOk_Click, however, clears and refills all three caller lists.
    /// </summary>
    public MCWindowOpMatrixBasics(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
    {
      InitializeComponent();
      // -------------------------------------------------------------------------------------

      Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);

      // The window icon is loaded from an application resource through a pack URI.
      this.Icon = BitmapFrame.Create(iconUri);
      actionWorker_Task = null;
      orgCursor = Cursor;                         // Damit man das alte Cursorbild wieder herstellen kann

      pOrgFctList      = pOFL;
      pOrgMatList      = pOML;
      pOrgScalarList   = pOSL;

      localScalarList    = new List<MCScalar>();                // This is new fundamental list => initialized.
      localMatList       = new List<MCMat>();                   // This is new fundamental list => initialized.
      localFctList       = new List<MCFct>();                   // This is new fundamental list => initialized.

      mcMatA          = null;

      // Each element is duplicated with getCopy rather than shared, so editing a scalar, matrix or
      // function here leaves the caller's object untouched.
      if(pOrgScalarList != null) foreach(MCScalar scal1 in pOrgScalarList)  { localScalarList.Add(scal1.getCopy()); }
      if(pOrgMatList    != null) foreach(MCMat    mat1  in pOrgMatList   )  { localMatList.Add(mat1.getCopy());    }
      if(pOrgFctList    != null) foreach(MCFct    fct1  in pOrgFctList   )  { localFctList.Add(fct1.getCopy());    }

      // ------------------------------------------------------------------------------------
      textBoxResultName.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      textBoxResultName.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);

      // Default name for the result matrix.
      textBoxResultName.Text = "AB";
      // The order of these four items must match the MCBasicOpIndex values 0 to 3, because every
      // handler compares comboBoxOp.SelectedIndex against that enum: A*B=0, κ*A=1, A+B=2, A-B=3.
      comboBoxOp.Items.Add("A*B");
      comboBoxOp.Items.Add("κ*A");
      comboBoxOp.Items.Add("A+B");
      comboBoxOp.Items.Add("A-B");

      // Stays hidden until a calculation succeeds. showActionWorkerResult shows it and
      // buttonAction_Click hides it again.
      buttonViewOpResult.Visibility = Visibility.Hidden;
    }
    // ***********************************************************************************
    //                                                                              event: Window_Loaded



    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Combo A must be filled before index 0 can be selected. Selecting the operation first
        // runs updateData, which returns early because mcMatA is still null. Selecting A then sets
        // mcMatA and fills B.
        updateComboBoxMatrixA();
        comboBoxOp.SelectedIndex = (int)MCBasicOpIndex.multiplication;
        comboBoxMatrixA.SelectedIndex    = 0;

      }
      catch   (Exception exp)  { System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                                                               "Message: [" + exp.Message + "]\r\n", "Exception!",
                                                               MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
    }

    // ***********************************************************************************
    //                                                                 Method: updateComboBoxA
    /// <summary>
    ///   Das Ziel dieser MEthode ist nach der Anlage/Änderung (nicht nach der Auswahl) eines
    ///   neuen Vektors/Matrix die Combobox A  zu aktualisieren.
    /// </summary>

    private void updateComboBoxMatrixA()
    {
      // The selected name is saved because Items.Clear drops the selection. It is an empty string
      // when nothing was selected.
      string       currentItem = comboBoxMatrixA.SelectedItem?.ToString() ?? string.Empty;


      // The item list is rebuilt from localMatList in list order, so newly defined matrices show
      // up at their list position.
      comboBoxMatrixA.Items.Clear();
      foreach (MCMat mcMat1 in localMatList)
      {
        comboBoxMatrixA.Items.Add(mcMat1.name);
      }

      // Damit versucht man das selektierte Item zu reaktivieren (mit Versagen)
      comboBoxMatrixA.SelectedItem = currentItem;
    }
    // ***********************************************************************************
    //                                                           Method: comboBoxes_MouseDoubleClick

    private void comboBoxes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if (questionForCancellation() == true) return;          // Abbruchanfrage wird gestellt, wenn läuft und antwortet mu negativ!

        // sender is whichever combo box was double-clicked, and the name of its selection is
        // handed to the child dialog. The name is an empty string when nothing is selected.
        string       selectedMatName = ((System.Windows.Controls.ComboBox)sender).SelectedItem?.ToString() ?? string.Empty;
        Window       mcMatWindow     = null;

        // Only combo box B in scalar mode holds scalar names, so only that case opens the scalar
        // dialog. Both dialogs receive the local lists and can add to or change them.
        if((sender == comboBoxMatrixB) && (comboBoxOp.SelectedIndex == (int)MCBasicOpIndex.scalarMultiplication))
          mcMatWindow = new MCWindowDefScalar(localScalarList, localMatList, localFctList, selectedMatName);
        else
          mcMatWindow = new MCWindowDefMatrix(localScalarList, localMatList, localFctList, selectedMatName);

        // After a dialog closes with OK, combo A is rebuilt and its selection handler is called
        // directly with null arguments, which it does not use. This refreshes mcMatA and the B
        // list from the possibly changed matrices.
        if (mcMatWindow != null)
        {
          // Open Window: Ok erlaubt und leere Liste nicht erlaubt!
          if (mcMatWindow.ShowDialog() == true) { updateComboBoxMatrixA(); comboBoxMatrixA_SelectionChanged(null, null); }
        }
      }
      catch (Exception exp)
      {
        System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                                       "Message: [" + exp.Message + "]\r\n", "Exception!",
                                       System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
    // ***********************************************************************************
    //                                                       Method comboBoxMatrixA_SelectionChanged

    private void comboBoxMatrixA_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Last update: 21 Sep 2020

      try
      {
        // Clearing the items in updateComboBoxMatrixA raises a selection change with no selected
        // item; that case is ignored here.
        if (comboBoxMatrixA.SelectedItem == null) return;
        // foundMatrix is set with null if not found
        string              matName    = comboBoxMatrixA.SelectedItem.ToString();
        // string.Compare gives a case-sensitive match and Find returns the first hit or null. A
        // null here makes updateData return without touching B.
        mcMatA = localMatList.Find(x => string.Compare(x.name, matName) == 0);
        // The B list depends on A's dimensions, so it is rebuilt whenever A changes.
        updateData();
      }
      catch (Exception exp)
      {
        System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                                       "Message: [" + exp.Message + "]\r\n", "Exception!",
                                       System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
    // ***********************************************************************************
    //                                                         Method: comboBoxOp_SelectionChanged

    private void comboBoxOp_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Last update: 21 Sep 2020

      try
      {
        // In scalar mode, B lists scalars (κ) instead of matrices, so the label follows the
        // operation.
        if(comboBoxOp.SelectedIndex == (int)MCBasicOpIndex.scalarMultiplication) labelMatrixB.Content = "κ:";
        else  labelMatrixB.Content = "B:";
        // Changing the operation changes which operands qualify as B.
        updateData();
      }
      catch (Exception exp)
      {
        System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                                       "Message: [" + exp.Message + "]\r\n", "Exception!",
                                       System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    // ***********************************************************************************
    //                                                       Method updateData

    private void updateData()
    {
      // Last update: 21 Sep 2020

      int          foundMatrixCurrentIndex = -1;
      // foundMatrixResultIndex counts the items added, so right after each Add it equals that
      // item's index. foundMatrixCurrentIndex records the index at which the previously selected
      // name reappears. Example: A is 2x3 with multiplication, the list holds M1 2x3, M2 3x2 and C
      // 3x4, and B was "C". M2 gets index 0 and C gets index 1, so B is reselected at 1.
      int          foundMatrixResultIndex  = -1;

      // There is nothing to filter against without A. SelectedIndex is still -1 while the
      // constructor adds the items.
      if (mcMatA == null) return;
      if(comboBoxOp.SelectedIndex == -1) return;                        // not initialized for the items

      // The B name is saved before clearing so it can be reselected if it is still compatible.
      string       currentItem_Forget_it   = comboBoxMatrixB.SelectedItem?.ToString() ?? string.Empty;
      comboBoxMatrixB.Items.Clear();

      // No case matches when SelectedIndex is -1 or above 3, and B is left empty.
      switch (comboBoxOp.SelectedIndex)
      {
        case (int)MCBasicOpIndex.multiplication:

        foreach (MCMat mcMat1 in localMatList)
        {
          // A*B requires B's row count to equal A's column count. For a 2x3 A, only matrices with
          // 3 rows are offered.
          if (mcMat1.rows == mcMatA.columns)
          { comboBoxMatrixB.Items.Add(mcMat1.name); foundMatrixResultIndex++;
            if (string.Compare(currentItem_Forget_it, mcMat1.name) == 0) foundMatrixCurrentIndex = foundMatrixResultIndex;
          }
        }
        break;

        case (int)MCBasicOpIndex.scalarMultiplication:

          // Every scalar qualifies, so no dimension filter is applied.
          foreach(MCScalar scalar1 in localScalarList) {
            comboBoxMatrixB.Items.Add(scalar1.name);
            foundMatrixResultIndex++;
            if (string.Compare(currentItem_Forget_it, scalar1.name) == 0) foundMatrixCurrentIndex = foundMatrixResultIndex;
          }
        break;

        // Addition falls through to subtraction. Both require B to have exactly A's rows and
        // columns.
        case (int)MCBasicOpIndex.addition:

        case (int)MCBasicOpIndex.subtraction:

        foreach (MCMat mcMat1 in localMatList)
        {
          if (mcMat1.rows == mcMatA.rows && mcMat1.columns == mcMatA.columns)
          {
            comboBoxMatrixB.Items.Add(mcMat1.name); foundMatrixResultIndex++;
            if (string.Compare(currentItem_Forget_it, mcMat1.name) == 0) foundMatrixCurrentIndex = foundMatrixResultIndex;
          }
        }
        break;
      }

      // If the old B is no longer compatible, B stays unselected, and buttonAction_Click will
      // refuse to run until one is chosen.
      if (foundMatrixCurrentIndex != -1)
      {
        comboBoxMatrixB.SelectedIndex = foundMatrixCurrentIndex;
      }
    }
    // ***********************************************************************************
    //                                                               Method: validationCheck
    private bool validationCheck(MCMat mcMat)
    {
      // Last update: 11 Sep 2020

      string        errorStr       = string.Empty;
      bool          retVal         = true;


      // Only the name is validated. Any result other than NONE shows errorStr and returns false.
      if(MCExpression.isValidName(mcMat.name, ref errorStr) != MCOptions.MCCheckIdentifierError.NONE)
      { System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + "\r\n" + errorStr, "Fehler"); retVal= false; }

      return retVal;
    }
    // ***********************************************************************************
    //                                                                  Method: getDataItem

    private MCMat getDataItem()
    {
      // Last update: 11 Sep 2020

      MCMat          mcMat = null;
      // The typed name is normalised by getPreparedNameString. The MCMat built here carries only
      // that name and serves for validation and lookup, not as the calculation target.
      string         checkedMatNameResult = MCExpression.getPreparedNameString(textBoxResultName.Text);

      mcMat           = new MCMat() { name = checkedMatNameResult };

      return mcMat;
    }
    // ***********************************************************************************
    //                                                           Method: buttonViewMatrixA_Click
    private void buttonViewMatrixA_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Every button handler starts with this check because dialogIsEnabled disables only the
        // combo boxes and the check box, not the buttons.
        if (questionForCancellation() == true) return;          // Abbruchanfrage wird gestellt, wenn läuft und antwortet mu negativ!
        if (comboBoxMatrixA.SelectedItem != null)
        {
          string matToUpdateOrCreate = comboBoxMatrixA.SelectedItem.ToString();
          // The matrix is looked up again by name instead of using mcMatA, so the dialog edits the
          // object stored in localMatList.
          MCMat  mcMat1              = localMatList.Find(x => string.Compare(x.name, matToUpdateOrCreate) == 0);
          if (mcMat1 != null)
          {
            MCWindowDefMatrixData dlg  = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, mcMat1);
            dlg.ShowDialog();
            // The data dialog is disposed explicitly right after its modal run.
            dlg.Dispose();
          }
        }
      }
      catch (Exception exp)
      {
        System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                                       "Message: [" + exp.Message + "]\r\n", "Exception!",
                                       System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
    // ***********************************************************************************
    //                                                           Method: buttonViewMatrixB_Click

    private void buttonViewMatrixB_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // In scalar mode the scalar dialog opens even when no scalar is selected; it then receives
        // an empty name.
        if (questionForCancellation() == true) return;          // Abbruchanfrage wird gestellt, wenn läuft und antwortet mu negativ!
        else if (comboBoxOp.SelectedIndex == (int)MCBasicOpIndex.scalarMultiplication)
        {
          // You should say, which scalar you are. Also it is correct! If not: MCWindowDefScalar will detect it!
          string  scalarName = (comboBoxMatrixB.SelectedItem == null) ? string.Empty : comboBoxMatrixB.SelectedItem.ToString();
          MCWindowDefScalar dlg = new MCWindowDefScalar(localScalarList, localMatList, localFctList, scalarName);
          dlg.ShowDialog();
          // Scalars may have been added or renamed in the dialog, so the B list is rebuilt.
          updateData(); 
        }
        else
        {
          // In matrix mode, nothing happens unless a B matrix is selected and still found by name.
          if (comboBoxMatrixB.SelectedItem != null)
          {
            string matToUpdateOrCreate = comboBoxMatrixB.SelectedItem.ToString();
            MCMat  mcMat1              = localMatList.Find(x => string.Compare(x.name, matToUpdateOrCreate) == 0);
            if (mcMat1 != null)
            {
              MCWindowDefMatrixData dlg  = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, mcMat1);
              dlg.ShowDialog();
              dlg.Dispose();
            }
          }
        }
      }
      catch (Exception exp)
      {
        System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                                       "Message: [" + exp.Message + "]\r\n", "Exception!",
                                       System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    // ***********************************************************************************
    //                                                           Method: buttonViewOpResult_Click

    private void buttonViewOpResult_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation() == true) return;          // Abbruchanfrage wird gestellt, wenn läuft und antwortet mu negativ!
        // The matrix shown is the one whose name is currently in the result text box, not
        // necessarily the last computed result. If no matrix has that name, nothing opens.
        MCMat          tmpMatItem = getDataItem();

        // An invalid name shows the validation message and stops before the lookup.
        if (!validationCheck(tmpMatItem)) return;

        MCMat          mcMat1     = localMatList.Find(x => string.Compare(x.name, tmpMatItem.name) == 0);
        if (mcMat1 != null)
        {
          MCWindowDefMatrixData dlg  = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, mcMat1);
          dlg.ShowDialog();
          dlg.Dispose();
        }
      }
      catch (Exception exp)
      {
        System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                                       "Message: [" + exp.Message + "]\r\n", "Exception!",
                                       System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
    // ***********************************************************************************
    //                                                                Method: dialogIsEnabled
    private void dialogIsEnabled(bool isEn)
    {
      // Only the input combo boxes and the check box are disabled. The buttons stay active, which
      // is why their handlers each call questionForCancellation.
      comboBoxMatrixA.IsEnabled     = isEn;
      comboBoxMatrixB.IsEnabled     = isEn;
      comboBoxOp.IsEnabled          = isEn;
      checkBoxSymbolic.IsEnabled    = isEn;
      // Shows a wait cursor while busy and restores the cursor saved in the constructor
      // afterwards.
      Cursor                        = (isEn == true) ? orgCursor : Cursors.Wait;        // Beispiel für eine Ternärer

      // Called on both transitions. When disabling, it runs before buttonAction_Click reads
      // MCTask.cancellationToken for the new task. When enabling, it runs as the result is shown.
      MCTask.resetCtsAndToken();
    }
    // ***********************************************************************************
    //                                                                Method: questionForCancellation
    /// <summary>
    /// Diese "Frage" wird überall reingepackt, wo der User ungewollt reintappen könnte, wo eine Abbruchanfrage gestartet ist.
    /// </summary>
    private bool questionForCancellation()
    {
      // Last update: 07 Oct 2020

      return MCTask.questionForCancellation(actionWorker_Task);
    }

    // ***********************************************************************************
    //                                                       Method: buttonAction_Click

    private void buttonAction_Click(object sender, RoutedEventArgs e)
    {
      // Last update: 21 Sep 2020

      // **************************************
      string       matBName = string.Empty;

      // Exactly one of mcMatB and mcScalarB is looked up, depending on whether the operation is
      // scalar multiplication.
      MCMat        tmpMatItem             = null;
      MCMat        mcMatAB                = null;
      MCMat        mcMatB                 = null;
      MCScalar     mcScalarB              = null;

      try
      {
        if (questionForCancellation() == true) return;          // Abbruchanfrage wird gestellt, wenn läuft und antwortet mu negativ!

        // All four inputs are required: a result name, a B selection, an operation and a resolved
        // A.
        if (textBoxResultName.Text.Length == 0 || comboBoxMatrixB.SelectedItem == null || comboBoxOp.SelectedItem == null
            || mcMatA == null)
        {
          System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
          return;
        }
        else if (comboBoxOp.SelectedIndex != (int)MCBasicOpIndex.scalarMultiplication)
        {
          matBName  = comboBoxMatrixB.SelectedItem.ToString();
  
          // Find returns null if the name no longer exists, and the check further down then
          // returns silently.
          mcMatB = localMatList.Find(x => string.Compare(x.name, matBName) == 0);

        }
        else
        {
          matBName  = comboBoxMatrixB.SelectedItem.ToString();
          mcScalarB = localScalarList.Find(x => string.Compare(x.name, matBName) == 0);

        }


        tmpMatItem = getDataItem();

        // A failed name check has already shown its message. mcMatAB stays null and the method
        // returns below. Otherwise the result is a fresh MCMat not yet in localMatList.
        if (validationCheck(tmpMatItem) == true) mcMatAB = new MCMat(tmpMatItem.name);
        else                                     mcMatAB = null;

        // Ends quietly when any operand could not be resolved, without starting a task.
        if (mcMatAB == null || mcMatA == null || (mcMatB == null && mcScalarB == null)) return;

        // Hidden now so that a stale result cannot be viewed if this run fails.
        buttonViewOpResult.Visibility = Visibility.Hidden;                  // Since nothing is calculated yet

        // The evaluator is built over the local lists. Each operand present must pass
        // MCVarious.symbolicNumericGegencheck, and any false ends the click before the task is
        // created.
        MCExpressionEval  eval = new MCExpressionEval(localScalarList, localMatList, localFctList);

        if (mcMatA != null && !MCVarious.symbolicNumericGegencheck(eval, mcMatA)) return;
        if (mcMatB != null && !MCVarious.symbolicNumericGegencheck(eval, mcMatB)) return;
        if (mcScalarB != null && !MCVarious.symbolicNumericGegencheck(eval, mcScalarB)) return;

        // The worker gets all its inputs from this object, including the operation index and the
        // symbolic flag, so it never reads WPF controls from the background thread.
        MCObjPassed         mcObjPassed = new MCObjPassed();

        mcObjPassed.mcMatA_Passed  = mcMatA;
        mcObjPassed.mcMatAB        = mcMatAB;
        mcObjPassed.mcMatB         = mcMatB;
        mcObjPassed.mcScalarB      = mcScalarB;
        mcObjPassed.symbolicChecked = checkBoxSymbolic.IsChecked.GetValueOrDefault();
        // We need also the index of the method
        mcObjPassed.selectedIndex    =  comboBoxOp.SelectedIndex;

        // Disabling comes only after every control value has been copied. This call also runs
        // resetCtsAndToken before the token is passed to StartNew.
        dialogIsEnabled(false);                     // Hinter den PArametern!
        // ****************************************

        actionWorker_Task = Task.Factory.StartNew(() => actionWorker(mcObjPassed), MCTask.cancellationToken);
      }
      catch (Exception)
      {
        // Any exception, including one from starting the task, re-enables the controls and cursor
        // before the error message appears.
        dialogIsEnabled(true);                      // Hinter den PArametern!
        System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
      }
    }
    // *****************************************************
    //                                               class:  MCObjPassed
    // Sicherlich gibt es noch andere Möglichkeiten, aber wie um alles in der Welt ohne ein
    // Struct soll man den Kontext des BackGround Job's auf der Light reference der Methode/des Callbacks wieder auffinden?

    private class MCObjPassed
    {
      /// <summary>
      /// Inputs copied from the UI by buttonAction_Click. mcMatAB is the fresh result object the
      /// worker writes into.
      /// </summary>
      public                                int                                         selectedIndex;
      public                                MCMat                                       mcMatA_Passed;
      public                                MCMat                                       mcMatAB;
      public                                MCMat                                       mcMatB;
      public                                MCScalar                                    mcScalarB;
      public                                bool                                        symbolicChecked;


      /// <summary>
      /// Outputs filled by actionWorker on the background thread and read by showActionWorkerResult
      /// after the Dispatcher hand-off.
      /// </summary>
      public                                MCMat.MCMatError                            rc;
      public                                string                                      excStr;


      public MCObjPassed()
      {
        mcMatA_Passed             = null;
        mcMatAB                   = null;
        mcMatB                    = null;
        mcScalarB                 = null;
        symbolicChecked           = false;
        selectedIndex             = -1;


        // UNDEF until the worker assigns a result code.
        rc                        = MCMat.MCMatError.UNDEF;
        excStr                    = string.Empty;
      }
    }     // end class MCObjPassed

    // ***********************************************************************************
    //                                                      MCBasicOpIndex (enum)

    private enum MCBasicOpIndex
    {
      /// <summary>
      /// These values double as positions in comboBoxOp, so the item order in the constructor must
      /// stay in step.
      /// </summary>
      multiplication                      = 0,
      scalarMultiplication                = 1,
      addition                            = 2,
      subtraction                         = 3
    }

    // ***********************************************************************************
    //                                                   delegate: showActionWorkerResultDelegate
    private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);


    // ***********************************************************************************
    //                                                       Method: showActionWorkerResult

    private void showActionWorkerResult(MCObjPassed mcObjPassed)
    {
      // Last update: 20 Sep 2020

      try
      {
        // Re-enabling comes first so that the dialog becomes usable again whatever the outcome,
        // even if a later step throws.
        dialogIsEnabled(true);                          // Hinter den Parametern!

        // Only an OK result is merged. Before the merge, MCVarious.validationCheck checks the
        // result against all three local lists.
        if (mcObjPassed.rc == MCMat.MCMatError.OK)
        {
          // mcMatAB is the matrix the worker filled, not yet part of localMatList.
          MCMat                 mcMatAB          = mcObjPassed.mcMatAB;

          // Nun alle MCExpressionList-List (alle 3 Listen sind im Expression Object Model miteinander verpappt!)
          if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcMatAB))
          {
            // Erst einmal nachfragen, ob diese Matrix schon existiert.

            MCMat               mcMat_inList = localMatList.Find(x => string.Compare(x.name, mcMatAB.name) == 0);

            // Wenn gefunden: kopieren auf vorhanden
            if (mcMat_inList != null)
            {
              // An existing matrix with the same name is overwritten in place, so every holder of
              // that object sees the new values. Example: naming the result "A" when the A combo
              // shows "A" copies into the very object mcMatA refers to.
              mcMatAB.copyTo(mcMat_inList);
            }
            // Wenn nich gefunden: einfügen in Liste und Combobox
            else
            {
              // A new name is appended to both the list and combo A, keeping their order in step.
              // combo A is not rebuilt here.
              localMatList.Add(mcMatAB);
              comboBoxMatrixA.Items.Add(mcMatAB.name);
            }

            // The new or changed matrix may now qualify as B, so the B list is rebuilt.
            updateData();
            buttonViewOpResult.Visibility = Visibility.Visible;
          }
        }
        else if (mcObjPassed.rc == MCMat.MCMatError.EXCEPTION)
        {
          // For an exception code, the message carries the text stored in excStr by the worker.
          System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\nrc = [" + mcObjPassed.rc.ToString() + "]\r\n" +
                                         "[" + mcObjPassed.excStr + "]", "Fehler");
        }
        else
        {
          // Any other code is shown together with the generic text set by the worker.
          System.Windows.MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = [" + mcObjPassed.rc.ToString() + "]\r\n" +
                                         mcObjPassed.excStr, "Fehler aufgetreten!");
        }
      }
      catch(Exception exp)
      {
        System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\r\n" +
                                       "[" + exp.Message + "]", "Fehler");
      }
    }

    // ***********************************************************************************
    //                                                       Method: actionWorker

    private void actionWorker(object obj_para)
    {
      // Last update: 01 Sep 2020

      MCObjPassed          mcMatSinus         = (MCObjPassed) obj_para;

      // Runs on a thread-pool thread. Apart from the passed object, only the local lists are used,
      // and only when the simplifier is built.
      MCMat                mcMatA             = mcMatSinus.mcMatA_Passed; // Matrix A
      MCMat                mcMatAB            = mcMatSinus.mcMatAB;       // Result
      MCMat                mcMatB             = mcMatSinus.mcMatB;        // Matrix B
      MCScalar             mcScalarB          = mcMatSinus.mcScalarB;     // Scalar B
      bool                 symbolicChecked    = mcMatSinus.symbolicChecked;

      int                  selectedIndex      = mcMatSinus.selectedIndex;

      MCMat.MCMatError     rc                 = MCMat.MCMatError.UNDEF;


      // *******************************************
      // Vorbereitungen für die Berechnung MCMat
      MCExpressionSimplify                 mcSimA            = null;


      try
      {
        // The simplifier exists only in symbolic mode. Otherwise null is passed to the MCMat
        // operations.
        if (symbolicChecked == true)
        {
          mcSimA = new MCExpressionSimplify(localScalarList, localMatList, localFctList);
        }


        // Each case needs its matching operand. A missing one, or an index outside 0 to 3, yields
        // ERROR_UNKNOWN_METHOD.
        switch(selectedIndex)
        {
          case (int)MCBasicOpIndex.multiplication:

          if (mcMatB != null)
          {
            // This is the matrix multiplication
            rc = MCMat.matProduct(mcMatA, mcMatB, mcMatAB, mcSimA);
          }
          else
          { rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD; }

          break;
          // ***********************************
          case (int)MCBasicOpIndex.scalarMultiplication:

          if (mcScalarB != null)
          {
            // This is the scalar multiplication
            rc = MCMat.scalarProduct(mcMatA, mcScalarB, mcMatAB, mcSimA);
          }
          else
          { rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD; }

          break;
          // ***********************************
          case (int)MCBasicOpIndex.addition:

          if (mcMatB != null)
          {
            // This is the matrix addition
            rc = MCMat.add(mcMatA, mcMatB, mcMatAB, mcSimA);
          }
          else
          { rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD; }

          break;
          // ***********************************
          case (int)MCBasicOpIndex.subtraction:

          if (mcMatB != null)
          {
            // This is the matrix subtraction
            rc = MCMat.minus(mcMatA, mcMatB, mcMatAB, mcSimA);
          }
          else
          { rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD; }
          break;

          // ***********************************
          default:

          // Reached only for an operation index that none of the MCBasicOpIndex cases matches.
          rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD;

          break;
        }   // end switch
        // *********************************
      
        mcMatSinus.rc = rc;

        // The plausibility check runs only after a successful symbolic calculation, on the filled
        // result matrix.
        if (rc == MCMat.MCMatError.OK && mcSimA != null && mcMatAB != null)
        {
          // Das Kernstück
          new MCExpressionPlausibility(mcSimA, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL).checkPlausibility(mcMatAB);
        }

        // Any non-OK code gets this generic text so that the UI has something to show.
        if (rc != MCMat.MCMatError.OK)
        {
          mcMatSinus.excStr = "Die Operation konnte nicht durchgeführt werden!";
        }
      }
      catch (Exception exp)               { mcMatSinus.excStr = exp.Message; mcMatSinus.rc = (MCMat.MCMatError) ((MCTask.isOperationCanceledException(exp)) ? -3 : -2); }

      // Runs on every path after the try/catch, including exceptions. Dispatcher.Invoke moves
      // showActionWorkerResult onto the UI thread and blocks the worker until it returns, so the
      // controls are always re-enabled.
      this.Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), mcMatSinus);
    }

    // ***********************************************************************************
    //                                                       Method: buttonCancel_Click

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      // Last update: 21 Sep 2020

      try
      {
        // The caller's lists are untouched, so discarding the local copies loses every change made
        // here. DialogResult is not set, so the caller's ShowDialog returns false.
        if (questionForCancellation() == true) return;          // Abbruchanfrage wird gestellt, wenn läuft und antwortet mu negativ!
        mcMatA = null;

        localScalarList.Clear();
        localMatList.Clear();
        localFctList.Clear();

        // Close raises Window_Closing, which repeats the running-task check.
        Close();

      }
      catch (Exception exp)
      {
        System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                                       "Message: [" + exp.Message + "]\r\n", "Exception!",
                                       System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }


    // ***********************************************************************************
    //                                                       Method: buttonOk_Click

    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      // Last update: 11 Sep 2020

      try
      {
        // The caller's list objects are kept but their contents are replaced with the local
        // objects, which are the constructor's copies plus anything added here.
        if (questionForCancellation() == true) return;          // Abbruchanfrage wird gestellt, wenn läuft und antwortet mu negativ!


        // ******************************************************
        pOrgScalarList.Clear();
        pOrgMatList.Clear();
        pOrgFctList.Clear();

        foreach (MCScalar scalar1 in localScalarList)
        { pOrgScalarList.Add(scalar1); }

        foreach (MCMat mat1 in localMatList)
        { pOrgMatList.Add(mat1); }

        foreach (MCFct fct1 in localFctList)
        { pOrgFctList.Add(fct1); }

        // Only the local list containers are emptied. The objects themselves stay reachable
        // through the caller's lists.
        localScalarList.Clear();
        localMatList.Clear();
        localFctList.Clear();


        // Setting DialogResult makes the caller's ShowDialog return true.
        DialogResult = true;                        // Doch explizit mit dem Rückgabeschlüssel o.k.

        mcMatA = null;

        Close();

      }
      catch (Exception exp)
      {
        System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                                       "Message: [" + exp.Message + "]\r\n", "Exception!",
                                       System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
    // ***********************************************************************************
    //                                                          Method: Window_KeyDown

    private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      // Last update: 19 Nov 19

      if (e.Key == Key.F1)
      {
        // F1 opens the compiled help file through WinForms help with the keyword index entry for
        // this dialog.
        System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Matrixoperationen");
      }
      else if (e.Key == Key.Escape)
      {
        // Escape takes the same path as the Cancel button. The null event arguments are not used
        // there.
        buttonCancel_Click(sender, null);
      }
    }
    // ***********************************************************************************
    //               Method: Window_Closing
    /// <summary>
    /// Set "cancel" if you don't want the dialog window close.
    ///
    /// Es ist das X oben rechts
    /// </summary>

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Last update: 20 Sep 2020

      try
      {
        // Covers the title-bar close and every Close call. Closing is vetoed when
        // questionForCancellation returns true.
        if (questionForCancellation() == true) e.Cancel = true;          // Abbruchanfrage wird gestellt, wenn läuft und antwortet mu negativ!
      }
      catch (Exception exp)
      {
        System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                                       "Message: [" + exp.Message + "]\r\n", "Exception!",
                                       System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
  }
}
