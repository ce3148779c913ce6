/*
 * Dialog that computes the length of a 3D vector chosen from the matrix list and stores it as a
 * named scalar. The constructor fills local lists with getCopy results of the caller's scalars,
 * matrices and functions. Every sub-dialog and result works on those local lists. OK replaces the
 * caller's list contents with them, and Cancel discards them. The calculation runs on a Task in
 * actionWorker, carrying input and output in an MCObjPassed. It returns to the UI thread through
 * the Dispatcher into showActionWorkerResult. Each handler first calls questionForCancellation
 * with the running task and stops when it returns true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Threading.Tasks;


namespace SelvaVel
{
  public partial class MCWindowOp3DVectorLen : Window
  {
    /// <summary>
    /// Caller's lists; left as they are until buttonOk_Click replaces their contents.
    /// </summary>
    private List<MCScalar> pOrgScalarList;
    private List<MCMat> pOrgMatList;
    private List<MCFct> pOrgFctList;
    /// <summary>
    /// Working lists that the sub-dialogs and the calculation receive.
    /// </summary>
    private List<MCScalar> localScalarList;
    private List<MCMat> localMatList;
    private List<MCFct> localFctList;
    /// <summary>
    /// Vector matched to the combo box selection, or null when none matches; buttonAction_Click
    /// does nothing while it is null.
    /// </summary>
    private MCMat mcMat;

    //-------------------------------------------------------------------------
    private Task actionWorker_Task;
    /// <summary>
    /// Restored by dialogIsEnabled(true) after the wait cursor.
    /// </summary>
    private Cursor orgCursor;
    //-------------------------------------------------------------------------

    public MCWindowOp3DVectorLen(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
    {
      this.InitializeComponent();
      Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
      this.Icon = BitmapFrame.Create(iconUri);

      //----------------------------------------------------------------------
      actionWorker_Task = null;
      orgCursor = this.Cursor;
      //----------------------------------------------------------------------

      this.buttonViewResult.Visibility = Visibility.Hidden;

      this.pOrgScalarList = pOSL;
      this.pOrgMatList = pOML;
      this.pOrgFctList = pOFL;
      this.localScalarList = new List<MCScalar>();
      this.localMatList = new List<MCMat>();
      this.localFctList = new List<MCFct>();
      this.textBoxLenName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
      this.textBoxLenName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      this.textBoxLenName.Text = "len";
      // The local lists hold getCopy results rather than the caller's items; a null caller list
      // just leaves its local list empty.
      if (this.pOrgScalarList != null) foreach (MCScalar s in this.pOrgScalarList) this.localScalarList.Add(s.getCopy());
      if (this.pOrgMatList != null) foreach (MCMat m in this.pOrgMatList) this.localMatList.Add(m.getCopy());
      if (this.pOrgFctList != null) foreach (MCFct f in this.pOrgFctList) this.localFctList.Add(f.getCopy());

      // Result widgets stay hidden until a calculation succeeds in showActionWorkerResult.
      this.buttonViewResult.Visibility = Visibility.Hidden;
      this.labelEqual.Visibility = Visibility.Hidden;
      this.labelLenValue.Visibility = Visibility.Hidden;
      this.labelLenValue.Content = string.Empty;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Filling the box before selecting index 0 makes the first listed 3D vector the initial
        // choice. The selection triggers comboBoxVector_SelectionChanged, which sets mcMat, the
        // label and the default result name.
        this.updateComboBoxVector();
        this.comboBoxVector.SelectedIndex = 0;
      }
      catch (Exception exc)
      {
        // Errors are only reported; the dialog stays open.
        MessageBoxResult rc = MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                              "Message: [" + exc.Message + "]" + "\r\n", "Exception!",
                                              MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
      return;
    }

    private void updateComboBoxVector()
    {
      // The selection is kept as a name string because Items.Clear drops it. Assigning the same
      // string afterwards reselects the vector if it is still a 3D vector; otherwise nothing is
      // selected.
      string selectedItem = this.comboBoxVector.SelectedItem?.ToString() ?? string.Empty;
      this.comboBoxVector.Items.Clear();
      foreach (MCMat m in this.localMatList)
      {
        // Only matrices whose is3dVector is true are offered.
        if (m.is3dVector) this.comboBoxVector.Items.Add(m.name);
      }
      this.comboBoxVector.SelectedItem = selectedItem;
      return;
    }

    private void comboBoxVector_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if (questionForCancellation()) return;

        string dataName = this.comboBoxVector.SelectedItem?.ToString() ?? string.Empty;
        // The matrix dialog gets the local lists, not the caller's, plus the selected name as its
        // starting entry.
        MCWindowDefMatrix mCWindowDefMatrix = new MCWindowDefMatrix(this.localScalarList, this.localMatList,
                                                                    this.localFctList, dataName);
        if (mCWindowDefMatrix.ShowDialog() == true)
        {
          // Rebuilding the combo box fires SelectionChanged, which overwrites the name box with
          // "len_" plus the vector name, so the typed result name is saved here and written back
          // afterwards.
          string nameVector = this.textBoxLenName.Text;
          this.updateComboBoxVector();
          this.textBoxLenName.Text = nameVector;
        }
      }
      catch (Exception exc)
      {
        MessageBoxResult rc = MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                              "Message: [" + exc.Message + "]" + "\r\n", "Exception!",
                                              MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
      return;
    }

    private void comboBoxVector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        // Cleared first so an empty selection or a failed lookup leaves no stale vector for
        // buttonAction_Click.
        this.mcMat = null;
        if (this.comboBoxVector.SelectedItem == null) return;
        string name = this.comboBoxVector.SelectedItem.ToString();
        this.mcMat = this.localMatList.Find(x => string.Compare(x.name, name) == 0);
        if (this.mcMat != null)
        {
          string na = MCExpression.limitedOnEPSL(this.mcMat.name, 4);
          // A single underscore in WPF label content marks an access key and is not displayed;
          // doubling it shows a name such as "v_1" as typed.
          na = na.Replace("_", "__");
          this.labelLen.Content = "Len( " + na + " )";
          // Default result name, e.g. vector "a" gives "len_a"; the user may change it.
          this.textBoxLenName.Text="len_" + this.mcMat.name;

          // Any result on display belongs to the previous vector, so it is hidden.
          this.buttonViewResult.Visibility = Visibility.Hidden;
          this.labelEqual.Visibility = Visibility.Hidden;
          this.labelLenValue.Visibility = Visibility.Hidden;
          this.labelLenValue.Content = string.Empty;
        }
      }
      catch (Exception exc)
      {
        MessageBoxResult rc = MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                              "Message: [" + exc.Message + "]" + "\r\n", "Exception!",
                                              MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
      return;
    }

    /// <summary>
    /// Checks only the result name, with keywords forbidden. On failure it shows the text that
    /// isValidName wrote into str and returns false.
    /// </summary>
    private bool validationCheck(MCScalar cp)
    {
      string str = string.Empty;
      bool rc = true;

      if (MCExpression.isValidName(cp.name, ref str, null, (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
      {
        MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + "\r\n\r\n" + str, "Fehler");
        rc = false;
      }

      return rc;
    }

    /// <summary>
    /// Builds a scalar carrying only the prepared name from the name box; it serves as the name
    /// source for validation and lookups.
    /// </summary>
    private MCScalar getDataItem()
    {
      MCScalar dataItem = new MCScalar();

      dataItem.name = MCExpression.getPreparedNameString(this.textBoxLenName.Text);

      return dataItem;
    }

    private void buttonViewVector_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) return;

        string name = this.comboBoxVector.SelectedItem?.ToString() ?? string.Empty;
        // Nothing happens when no matrix has the displayed name.
        MCMat mCMat = this.localMatList.Find(x => string.Compare(x.name, name) == 0); if (mCMat == null) return;
        MCWindowDefMatrixData winDefMatData = new MCWindowDefMatrixData(this.localScalarList, this.localMatList,
                                                                        this.localFctList, mCMat);
        winDefMatData.ShowDialog();
        winDefMatData.Dispose();
      }
      catch (Exception exc)
      {
        MessageBoxResult rc = MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                              "Message: [" + exc.Message + "]" + "\r\n", "Exception!",
                                              MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
      return;
    }

    private void buttonViewResult_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) return;

        MCScalar dataItem = this.getDataItem();
        if (this.validationCheck(dataItem) == false) return;

        // The scalar is looked up by the current text of the name box. If the name was edited
        // after the calculation, the lookup may fail and the click then does nothing.
        MCScalar mCScalar = this.localScalarList.Find(x => string.Compare(x.name, dataItem.name) == 0);
        if (mCScalar == null) return;

        MCOptions.getMainOptionElement();
        // Shows the scalar's string value at display precision in a result window titled with its
        // name.
        MCWindowDefFctResultFunction mCWinDefFctResFunc = new MCWindowDefFctResultFunction(mCScalar.getStringValue(MCOptions.MCPrecision.DISPLAY));
        mCWinDefFctResFunc.Title = "Länge " + mCScalar.name;
        mCWinDefFctResFunc.ShowDialog();
      }
      catch (Exception exc)
      {
        MessageBoxResult rc = MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                              "Message: [" + exc.Message + "]" + "\r\n", "Exception!",
                                              MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
      return;
    }

    //-------------------------------------------------------------------------
    private void dialogIsEnabled(bool isEn)
    {
      // Only the vector choice and the symbolic switch are locked during a run; the buttons stay
      // clickable and rely on questionForCancellation.
      this.comboBoxVector.IsEnabled = isEn;
      this.checkBoxSymbolic.IsEnabled = isEn;

      this.Cursor = (isEn) ? this.orgCursor : Cursors.Wait;
      // Called on both transitions; buttonAction_Click calls this before it passes
      // MCTask.cancellationToken to the new task.
      MCTask.resetCtsAndToken();
      return;
    }
    //-------------------------------------------------------------------------
    private bool questionForCancellation()
    {
      // True means the calling handler must stop; Window_Closing turns it into e.Cancel.
      return MCTask.questionForCancellation(this.actionWorker_Task, string.Empty);
    }
    //-------------------------------------------------------------------------
    private void buttonAction_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) return;
        MCScalar tmpScalar = new MCScalar();

        MCOptions.getMainOptionElement();

        // Without a matched vector the click does nothing.
        if (this.mcMat == null) return;
        MCScalar tmpDataItem = this.getDataItem();
        if (this.validationCheck(tmpDataItem) == true)
        {
          string name = tmpDataItem.name;

          // The old result is hidden before a new run.
          this.buttonViewResult.Visibility = Visibility.Hidden;
          this.labelEqual.Visibility = Visibility.Hidden;
          this.labelLenValue.Visibility = Visibility.Hidden;
          this.labelLenValue.Content = string.Empty;

          MCExpressionEval mCExprEval = new MCExpressionEval(this.localScalarList, this.localMatList, this.localFctList);
          // When this check fails, the dialog stays enabled and no task starts.
          if (this.mcMat != null)
            if (MCVarious.symbolicNumericGegencheck(mCExprEval, this.mcMat) == false)
              return;  // Eine Fehlermeldung wird NICHT angezeigt

          //-------------------------------------------------------------------
          MCObjPassed objPassed = new MCObjPassed();
          // The worker gets the vector reference, name and flag as they are now, so later changes
          // to the selection, name box or check box do not reach a running calculation.
          objPassed.mcMat_Passed = this.mcMat;
          objPassed.name = name;
          // A null (indeterminate) check state counts as a numeric run.
          objPassed.symbolicChecked = (bool)(this.checkBoxSymbolic.IsChecked ?? false);

          // Disabling comes before StartNew so the wait cursor and the token reset are in place
          // when the task begins.
          this.dialogIsEnabled(false);

          // This task is what questionForCancellation inspects in every handler.
          this.actionWorker_Task = Task.Factory.StartNew(() => this.actionWorker(objPassed), MCTask.cancellationToken);
          //-------------------------------------------------------------------
        }
      }
      catch
      {
        // Any failure before or at task start re-enables the dialog and restores the cursor.
        this.dialogIsEnabled(true);
        MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
      }
      return;
    }

    //-------------------------------------------------------------------------
    private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);
    /// <summary>
    /// Carries the worker's inputs (vector, name, symbolic flag) and outputs (length scalar, error
    /// code, exception text) between the UI thread and the task. rc starts as UNDEF and excStr
    /// starts empty.
    /// </summary>
    private class MCObjPassed
    {
      public MCMat mcMat_Passed;
      public string name;
      public bool symbolicChecked;

      public MCScalar mcScalar_Len;

      public MCMat.MCMatError rc;
      public string excStr;

      public MCObjPassed()
      {
        this.mcMat_Passed = null;
        this.name = string.Empty;
        this.symbolicChecked = false;
        this.mcScalar_Len = null;
        this.rc = MCMat.MCMatError.UNDEF;
        this.excStr = string.Empty;
        return;
      }
    }
    //-------------------------------------------------------------------------
    private void showActionWorkerResult(MCObjPassed objPassed)
    {
      try
      {
        // Runs on the UI thread through Dispatcher.Invoke. Re-enabling first unlocks the dialog
        // whatever the outcome below.
        this.dialogIsEnabled(true);

        MCOptions.getMainOptionElement();

        MCScalar mcScalar_Len = objPassed.mcScalar_Len;
        MCMat.MCMatError rc = objPassed.rc;

        switch (rc)
        {
          case MCMat.MCMatError.NONE:
            {
              // A valid result whose name already exists is copied into that scalar via copyTo;
              // otherwise it is added. A repeated run with the same name therefore replaces the
              // earlier value instead of adding a duplicate.
              if (MCVarious.validationCheck(this.localScalarList, this.localMatList, this.localFctList, mcScalar_Len) == true)
              {
                MCScalar mCScalar = this.localScalarList.Find(x => string.Compare(x.name, mcScalar_Len.name) == 0);
                if (mCScalar != null)
                  mcScalar_Len.copyTo(mCScalar);
                else
                  this.localScalarList.Add(mcScalar_Len);

                // The view button and "=" label appear only for a symbolic result, while the value
                // label is shown in both cases.
                if (objPassed.symbolicChecked == true)
                {
                  this.buttonViewResult.Visibility = Visibility.Visible;
                  this.labelEqual.Visibility = Visibility.Visible;
                }
                else
                {
                  this.buttonViewResult.Visibility = Visibility.Hidden;
                  this.labelEqual.Visibility = Visibility.Hidden;
                }
                this.labelLenValue.Visibility = Visibility.Visible;
                this.labelLenValue.Content = mcScalar_Len.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
              }
              break;
            }
          case MCMat.MCMatError.EXCEPTION:
            {
              MessageBox.Show("Exception aufgetreten!" + "\r\n\n" +
                              "rc = [" + rc.ToString() + "]" + "\r\n" +
                              "[" + objPassed.excStr + "]", "Fehler");
              break;
            }
          // Covers CANCELLED and every other error code. A scalar with the result's name is
          // removed from the local list, including one that existed before this run.
          default:
            {
              MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!" + "\r\n\n" +
                              "rc = [" + rc.ToString() + "]" + "\r\n" +
                              objPassed.excStr, "Fehler aufgetreten!");
              if (mcScalar_Len != null)
              {
                MCScalar mCScalar = localScalarList.Find(x => string.Compare(x.name, mcScalar_Len.name) == 0);
                if (mCScalar != null) this.localScalarList.Remove(mCScalar);
              }
              break;
            }
        }
      }
      catch (Exception exc)
      {
        MessageBox.Show("Exception aufgetreten!" + "\r\n\r\n" +
                        "[" + exc.Message + "]", "Fehler");
      }
      return;
    }
    //-------------------------------------------------------------------------
    private void actionWorker(object obj_para)
    {
      MCObjPassed objPassed = (MCObjPassed)obj_para;
      try
      {
        string name = objPassed.name;
        MCMat vector = objPassed.mcMat_Passed;
        // The simplifier exists only for a symbolic run; length3D receives null otherwise.
        MCExpressionSimplify mcExprSim = (objPassed.symbolicChecked == true) ? new MCExpressionSimplify(this.localScalarList, this.localMatList, this.localFctList) : null;
        // The result scalar is created as INTERMEDIATE and REAL with the chosen name, and length3D
        // fills it through ref.
        objPassed.mcScalar_Len = new MCScalar(name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);

        objPassed.rc = MCMat.length3D(vector, ref objPassed.mcScalar_Len, mcExprSim, 0);
        // Only a successful symbolic run passes its value string through the plausibility check,
        // whose return replaces str_value.
        if (objPassed.rc == MCMat.MCMatError.NONE && mcExprSim != null && objPassed.mcScalar_Len != null)
        {
          MCExpressionPlausibility mCExprPlb = new MCExpressionPlausibility((MCExpression)mcExprSim, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
          objPassed.mcScalar_Len.str_value = mCExprPlb.checkPlausibility(objPassed.mcScalar_Len.str_value);
        }
      }
      catch (Exception exc)
      {
        objPassed.excStr = exc.Message;
        // Cancellation is reported as CANCELLED and anything else as EXCEPTION, with the message
        // kept for display.
        objPassed.rc = (MCTask.isOperationCanceledException(exc) == true) ? MCMat.MCMatError.CANCELLED : MCMat.MCMatError.EXCEPTION;
      }

      // Invoke blocks this thread until showActionWorkerResult has finished on the UI thread; it
      // is reached after both success and failure.
      this.Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), objPassed);
      return;
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) return;

        // Only the local lists are cleared, so the caller's lists remain as they were.
        this.localScalarList.Clear();
        this.localMatList.Clear();
        this.localFctList.Clear();
        this.Close();
      }
      catch (Exception exc)
      {
        MessageBoxResult rc = MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                              "Message: [" + exc.Message + "]" + "\r\n", "Exception!",
                                              MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
      return;
    }

    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) return;

        // The caller's list objects are kept and only their contents replaced, so references the
        // caller holds see the new items.
        this.pOrgScalarList.Clear();
        this.pOrgMatList.Clear();
        this.pOrgFctList.Clear();
        foreach (MCScalar s in this.localScalarList) this.pOrgScalarList.Add(s);
        foreach (MCMat m in this.localMatList) this.pOrgMatList.Add(m);
        foreach (MCFct f in this.localFctList) this.pOrgFctList.Add(f);
        this.localScalarList.Clear();
        this.localMatList.Clear();
        this.localFctList.Clear();
        // True tells the ShowDialog caller to accept the lists; Window_Closing still runs its
        // check before the window closes.
        this.DialogResult = true;
        this.Close();
      }
      catch (Exception exc)
      {
        MessageBoxResult rc = MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                              "Message: [" + exc.Message + "]" + "\r\n", "Exception!",
                                              MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
      return;
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        // F1 opens the help file's keyword index at the vector length entry.
        System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Länge eines Vektors");
      }
      else if (e.Key == Key.Escape)
      {
        // Escape takes the Cancel path, discarding the local lists.
        this.buttonCancel_Click(sender, null);
      }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      try
      {
        // Closing is blocked while questionForCancellation returns true.
        if (questionForCancellation()) e.Cancel = true;
      }
      catch (Exception exc)
      {
        MessageBoxResult rc = MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                              "Message: [" + exc.Message + "]" + "\r\n", "Exception!",
                                              MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
      return;
    }
  }
}
