/*
 * Implements a dialog that computes the inverse of a square matrix and stores it under a chosen
 * name. Edits are made on getCopy results held in working lists and are written into the caller's
 * list objects only on OK. The computation runs on a Task: buttonAction_Click packs the input into
 * an MCObjPassed, actionWorker fills in the result code and the inverse on a worker thread, and
 * showActionWorkerResult stores the result on the UI thread through the Dispatcher. Every user
 * action and the window closing first pass through questionForCancellation, and while the task
 * runs the controls are disabled and a wait cursor is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace SelvaVel
{
  /// <summary>
  /// Interaction logic for MCWindowOpMatrixInverse.xaml
  /// </summary>
  public partial class MCWindowOpMatrixInverse : Window
  {
    /// <summary>
    /// Carries input and output between the UI thread and actionWorker: the source matrix, the
    /// target that receives the inverse, the symbolic flag, and the result code with an error text.
    /// rc stays UNDEF until the worker sets it.
    /// </summary>
    class MCObjPassed
    {
      public MCMat mcMat_Passed;
      public MCMat mcMat_Inv;
      public bool symbolic;

      public MCMat.MCMatError rc;
      public string excStr;

      public MCObjPassed()
      {
        mcMat_Passed = null;
        mcMat_Inv = null;
        symbolic = false;
        rc = MCMat.MCMatError.UNDEF;
        excStr = string.Empty;
      }
    }

    List<MCScalar> pOrgScalarList;
    List<MCMat> pOrgMatList;
    List<MCFct> pOrgFctList;

    List<MCScalar> localScalarList;
    List<MCMat> localMatList;
    List<MCFct> localFctList;

    MCMat mcMat;
    /// <summary>
    /// Task of the running or last computation; it is null until the first start and is passed to
    /// MCTask.questionForCancellation by every guarded action.
    /// </summary>
    Task actionWorker_Task;
    /// <summary>
    /// Cursor at construction time, restored by dialogIsEnabled(true) after the wait cursor.
    /// </summary>
    Cursor orgCursor;
    /// <summary>
    /// Used with Dispatcher.Invoke to run showActionWorkerResult on the UI thread.
    /// </summary>
    private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);

    public MCWindowOpMatrixInverse(List<MCScalar> pOSL, 
                                    List<MCMat> pOML, List<MCFct> pOFL)
    {
      InitializeComponent();

      Uri uri = new Uri("pack://application:,,,/MCAna_Icon09.png",
                        UriKind.RelativeOrAbsolute);
      this.Icon = BitmapFrame.Create(uri);


      actionWorker_Task = null;
      orgCursor = this.Cursor;
      // Stays hidden until a computation has succeeded and its result has been stored.
      buttonViewInverse.Visibility = Visibility.Hidden;

      pOrgFctList = pOFL;
      pOrgMatList = pOML;
      pOrgScalarList = pOSL;

      localScalarList = new List<MCScalar>();
      localMatList = new List<MCMat>();
      localFctList = new List<MCFct>();

      if (pOrgScalarList != null)
      {
        foreach (MCScalar sc in pOrgScalarList)
        { localScalarList.Add(sc.getCopy()); }
      }
      if (pOrgMatList != null)
      {
        foreach (MCMat ma in pOrgMatList)
        { localMatList.Add(ma.getCopy()); }
      }
      if (pOrgFctList != null)
      {
        foreach (MCFct fc in pOrgFctList)
        { localFctList.Add(fc.getCopy()); }
      }
      textBoxInvName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      textBoxInvName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // The combo box is filled here, after loading, not in the constructor; selecting index 0
        // sets mcMat and the proposed inverse name through the selection handler.
        updateComboBoxMatrix();
        comboBoxMatrix.SelectedIndex = 0;
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                        "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private void updateComboBoxMatrix()
    {
      // Rebuilding and reselecting raise comboBoxMatrix_SelectionChanged, which overwrites
      // textBoxInvName with name + "_Inv"; saving and restoring the text keeps the name the user
      // typed.
      string invStr = textBoxInvName.Text;
      string selectedItem = comboBoxMatrix.SelectedItem?.ToString() ?? string.Empty;
      comboBoxMatrix.Items.Clear();
      foreach (MCMat mat in localMatList)
      {
        // Only matrices for which isQuadratic returns true are offered, so a non-square matrix
        // cannot be chosen as input.
        if (mat.isQuadratic() == true)
        { comboBoxMatrix.Items.Add(mat.name); }
      }
      comboBoxMatrix.SelectedItem = selectedItem;
      textBoxInvName.Text = invStr;
    }


    private void comboBoxMatrix_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // A true result from the check ends the handler before the definition dialog can change
        // the working lists.
        if (questionForCancellation() == true) { return; }
        string matrix;
        matrix = (comboBoxMatrix.SelectedItem != null) ? comboBoxMatrix.SelectedItem.ToString()
                                                       : string.Empty;
        MCWindowDefMatrix pwm = new MCWindowDefMatrix(localScalarList,
                                                      localMatList, localFctList,
                                                      matrix);
        if (pwm.ShowDialog() == true) { updateComboBoxMatrix(); }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                        "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private void comboBoxMatrix_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      { 
        if (comboBoxMatrix.SelectedItem == null) { return; }
        string name = comboBoxMatrix.SelectedItem.ToString();
        // Find returns null for an unknown name; mcMat then becomes null, and the label and
        // proposed name stay unchanged.
        mcMat = localMatList.Find(x => string.Compare(x.name, name) == 0);

        if (mcMat != null)
        {
          string symStr = MCExpression.limitedOnEPSL(mcMat.name, 4);
          // A single underscore in WPF label content marks an access key and is not displayed;
          // doubling it shows it literally, e.g. M_1 becomes M__1 and appears as Inv( M_1 ) =.
          symStr = symStr.Replace("_", "__");
          labelInv.Content = "Inv( " + symStr + " ) =";
          // Proposes a target name, e.g. A gives A_Inv; the user may overwrite it.
          textBoxInvName.Text = mcMat.name + "_Inv";
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                        "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private bool validationCheck(MCMat cp)
    {
      string errStr = string.Empty;
      bool rc = true;

      // A name that fails isValidName, with keywords forbidden, shows errStr and returns false, so
      // no computation starts.
      if (MCExpression.isValidName(cp.name, ref errStr, null,
                (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
      {
        MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + errStr, "Fehler");
        rc = false;
      }
      return rc;
    }

    private MCMat getDataItem()
    {
      // Holds only the prepared target name from the inverse name box.
      return new MCMat()
      {
        name = MCExpression.getPreparedNameString(textBoxInvName.Text)
      };
    }

    private void buttonViewMatrix_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation() == true) { return; }
        if (comboBoxMatrix.SelectedItem != null)
        {
          // Views the input matrix chosen in the combo box.
          string name = comboBoxMatrix.SelectedItem.ToString();
          MCMat mcMatView = localMatList.Find(x => string.Compare(x.name, name) == 0);
          if (mcMatView != null)
          {
            MCWindowDefMatrixData pwmd = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList,
                                                                   mcMatView);
            pwmd.ShowDialog();
            pwmd.Dispose();
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                        "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }


    private void buttonViewInverse_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation() == true) { return; }
        // Views the matrix named in the inverse name box, which is where a successful run stores
        // its result; an empty box or an unknown name opens nothing.
        if (textBoxInvName.Text.Length > 0)
        {
          string name = MCExpression.getPreparedNameString(textBoxInvName.Text);
          MCMat mcMatView = localMatList.Find(x => string.Compare(x.name, name) == 0);
          if (mcMatView != null)
          {
            MCWindowDefMatrixData pwmd = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList,
                                                                   mcMatView);
            pwmd.ShowDialog();
            pwmd.Dispose();
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                        "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    /// <summary>
    /// Disabling blocks a new input choice or mode change while the task runs; enabling restores
    /// orgCursor. MCTask.resetCtsAndToken runs on both calls.
    /// </summary>
    private void dialogIsEnabled(bool isEn)
    {
      comboBoxMatrix.IsEnabled = isEn;
      checkBoxSymbolic.IsEnabled = isEn;
      this.Cursor = (isEn == true) ? this.orgCursor : Cursors.Wait;
      MCTask.resetCtsAndToken();
    }


    private bool questionForCancellation()
    {
      return MCTask.questionForCancellation(actionWorker_Task, string.Empty);
    }
    private void buttonAction_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation() == true) { return; }
        MCOptions mcOptions = MCOptions.getMainOptionElement();
        // Without a selected input matrix nothing happens.
        if (mcMat == null) { return; }
        MCMat pReadItm = getDataItem();
        if (validationCheck(pReadItm) == true)
        {
          MCMat cp;
          // cp is a fresh matrix holding only the target name; it is passed to MCMat.inverse as
          // the target in the worker.
          cp = new MCMat(pReadItm.name);
          // Hidden again so the view button does not point to an earlier result while a new one is
          // being computed.
          buttonViewInverse.Visibility = Visibility.Hidden;

          MCExpressionEval eEP = new MCExpressionEval(localScalarList, localMatList, localFctList);
          // MCVarious.symbolicNumericGegencheck runs with an evaluator over the working lists; a
          // false result ends the action before any task starts.
          if(mcMat != null && 
             MCVarious.symbolicNumericGegencheck(eEP, mcMat) == false) 
          { return; }

          MCObjPassed objPassed = new MCObjPassed();
          objPassed.mcMat_Passed = mcMat;
          objPassed.mcMat_Inv = cp;
          // An undetermined checkbox state counts as numeric, since GetValueOrDefault gives false.
          objPassed.symbolic = checkBoxSymbolic.IsChecked.GetValueOrDefault();

          // Controls are disabled and the token is reset before StartNew, so the task is created
          // with the fresh MCTask.cancellationToken.
          dialogIsEnabled(false);
          actionWorker_Task = Task.Factory.StartNew(() => actionWorker(objPassed),
                                                    MCTask.cancellationToken);
        }
      }
      catch (Exception)
      {
        // An exception before or during the start re-enables the controls so the dialog stays
        // usable.
        dialogIsEnabled(true);
        MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
      }
    }

    private void showActionWorkerResult(MCObjPassed objPassed)
    {
      try
      {
        // Runs on the UI thread after the worker; the controls are re-enabled first, whatever the
        // result.
        dialogIsEnabled(true);
        MCOptions mcOptions = MCOptions.getMainOptionElement();
        MCMat cp = objPassed.mcMat_Inv;
        MCMat.MCMatError rc = objPassed.rc;

        if (rc == MCMat.MCMatError.NONE)
        {
          // A successful inverse is validated against all working lists; if validation fails
          // nothing is stored and the view button stays hidden.
          if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, cp) == true)
          {
            MCMat mcMat = localMatList.Find(x => string.Compare(x.name, cp.name) == 0);
            // An existing matrix with the target name keeps its object and receives the inverse
            // through copyTo; otherwise cp is added. The combo box is then rebuilt so that a new
            // square result is offered as input.
            if (mcMat != null) { cp.copyTo(mcMat); }
            else { localMatList.Add(cp); }
            buttonViewInverse.Visibility = Visibility.Visible;
            updateComboBoxMatrix();
          }
        }
        else if (rc == MCMat.MCMatError.EXCEPTION)
        {
          // EXCEPTION shows the caught message. Every other code, CANCELED included, falls through
          // to the generic error box with excStr.
          MessageBox.Show("Exception aufgetreten!\r\n\nrc = [" + rc.ToString()
                        + "]\r\n[" + objPassed.excStr + "]", "Fehler");
        }
        else
        {
          MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!" +
                          "\r\n\nrc = [" + rc.ToString() + "]\r\n"
                         + objPassed.excStr, "Fehler aufgetreten!");
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
      }
    }
    /// <summary>
    /// Runs on a thread-pool thread; it reads the options and the working lists but touches no
    /// controls, and leaves all UI work to showActionWorkerResult.
    /// </summary>
    private void actionWorker(object obj_para)
    {
      MCObjPassed objPassed = (MCObjPassed)obj_para;
      try
      {
        MCOptions mcOptions = MCOptions.getMainOptionElement();

        MCExpressionSimplify mcEXSy = null;

        // A simplifier over the working lists is built only in symbolic mode; otherwise null is
        // passed to MCMat.inverse.
        if (objPassed.symbolic == true)
        {
          mcEXSy = new MCExpressionSimplify(localScalarList, localMatList, localFctList);
        }

        // The algorithm and the tolerance come from the main option element; mcMat_Inv is the
        // target, and the returned error code goes into rc.
        objPassed.rc = MCMat.inverse(
                   objPassed.mcMat_Passed, objPassed.mcMat_Inv,
                   mcOptions.algInverse, mcOptions.toleranceForInverseCalculation,
                   mcEXSy, 0);

        // A failure code gets a fixed message. On success in symbolic mode, the inverse is also
        // passed to the plausibility check with the same simplifier.
        if (objPassed.rc != MCMat.MCMatError.NONE)
        {
          objPassed.excStr = "Die Inverse konnte nicht berechnet werden!";
        }
        else if (mcEXSy != null)
        {
          MCExpressionPlausibility mcEXPl;
          mcEXPl = new MCExpressionPlausibility(mcEXSy,
            MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
          mcEXPl.checkPlausibility(objPassed.mcMat_Inv);
        }
      }
      catch (Exception ex)
      {
        { objPassed.excStr = ex.Message; }
        // MCTask decides whether the exception is a cancellation, which gives CANCELED; anything
        // else gives EXCEPTION, with the message kept in excStr.
        objPassed.rc = MCTask.isOperationCanceledException(ex) == true ?
                       MCMat.MCMatError.CANCELED : MCMat.MCMatError.EXCEPTION;
      }
      // Invoke blocks the worker until showActionWorkerResult has run on the UI thread, so the
      // task ends only after its result has been handled.
      this.Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult),
                             new object[] { objPassed });
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // While the check returns true the dialog stays open; Close also raises Window_Closing,
        // which asks again.
        if (questionForCancellation() == true) { return; }
        localScalarList.Clear();
        localMatList.Clear();
        localFctList.Clear();
        this.Close();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                        "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }

    }

    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation() == true) { return; }
        // The originals are emptied and refilled with the working items, so the caller sees the
        // result through its own list objects; clearing the working lists afterwards only drops
        // their references.
        pOrgScalarList.Clear();
        pOrgMatList.Clear();
        pOrgFctList.Clear();

        foreach (MCScalar sc in localScalarList)
        { pOrgScalarList.Add(sc); }
        foreach (MCMat mc in localMatList)
        { pOrgMatList.Add(mc); }
        foreach (MCFct fc in localFctList)
        { pOrgFctList.Add(fc); }

        localScalarList.Clear();
        localMatList.Clear();
        localFctList.Clear();

        // DialogResult true makes the caller's ShowDialog return true.
        this.DialogResult = true;
        this.Close();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                        "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        // F1 opens the help file at this dialog's keyword entry; Escape runs the Cancel handler,
        // including its cancellation check.
        System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm",
                                           System.Windows.Forms.HelpNavigator.KeywordIndex,
                                           "Inverse einer Matrix");
      }
      else if (e.Key == Key.Escape)
      { buttonCancel_Click(sender, null); }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      try
      {
        // Setting e.Cancel keeps the window open; this covers closing through the title bar as
        // well as through the buttons.
        if (questionForCancellation() == true) { e.Cancel = true; }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                        "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
  }
}
