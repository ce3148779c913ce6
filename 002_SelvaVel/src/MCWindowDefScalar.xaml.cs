/*
 * Lets the user define or edit one scalar by name, value expression, constant or variable type,
 * and substitute flag. The constructor copies the caller's scalars and preloads the fields when
 * selectedName matches one of them. OK reads the inputs on the UI thread, disables the dialog and
 * starts actionWorker as a task. The worker evaluates the expression and posts an MCObjPassed back
 * through the Dispatcher to showActionWorkerResult, which validates the scalar, writes it into the
 * caller's lists and closes. dialogDataChanged becomes DialogResult when the window closes.
 */
namespace SelvaVel {
  using System;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Media.Imaging;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  /// <summary>
  /// Interaction logic
  /// </summary>

  public partial class MCWindowDefScalar : Window {
    /// <summary>
    /// The caller's list; it changes only through placeMCScalarInList after a successful
    /// validation. The matrix and function lists are passed along for validation and placement.
    /// </summary>
    private List<MCScalar> pOrgScalarList;
    private List<MCMat> pOrgMatList;
    private List<MCFct> pOrgFctList;
    /// <summary>
    /// Holds one getCopy result per caller scalar, so the expression evaluation and name lookups
    /// read this list instead of pOrgScalarList.
    /// </summary>
    private List<MCScalar> localScalarList;

    /// <summary>
    /// Null until the first OK click. It is handed to the MCTask helpers both to ask about
    /// cancelling and to wait for completion.
    /// </summary>
    private Task actionWorker_Task;
    private Cursor orgCursor;
    /// <summary>
    /// True only while Window_Closing runs, so showActionWorkerResult does not call Close while a
    /// close is already under way. It is volatile because the flag is shared across threads.
    /// </summary>
    private volatile bool closeInProgress;
    /// <summary>
    /// Becomes true only after a scalar has been placed. Window_Closing copies it into
    /// DialogResult.
    /// </summary>
    private bool dialogDataChanged;

    public MCWindowDefScalar(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, string selectedName) {
      InitializeComponent();
      Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
      this.Icon = BitmapFrame.Create(iconUri);

      this.actionWorker_Task = null;
      this.orgCursor = this.Cursor;
      this.closeInProgress = false;
      this.dialogDataChanged = false;

      this.pOrgScalarList = pOSL;
      this.pOrgMatList = pOML;
      this.pOrgFctList = pOFL;

      this.localScalarList = new List<MCScalar>();
      if (this.pOrgScalarList != null) {
        foreach (MCScalar scalar in this.pOrgScalarList) {
          this.localScalarList.Add(scalar.getCopy());
        }
      }

      /* among others fill combox with greek symbols */
      this.textBoxName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
      this.textBoxName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      this.textBoxValue.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
      this.textBoxValue.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

      this.radioButtonConst.IsChecked = true;
      this.checkBoxSubstitute.IsChecked = false;

      // selectedName must not be null. The comparison is case-sensitive and the first match wins.
      // With no match, the fields keep the constant, non-substituted defaults.
      if (selectedName.Length > 0) { // exists a scalar with selectedName
        MCScalar mcScalar = this.localScalarList.Find(x => string.Compare(x.name, selectedName) == 0);
        if (mcScalar != null) {
          this.fillData(mcScalar);
        }
      }

      this.textBoxName.textBox.Focus();
    }

    private void fillData(MCScalar mcScalar) {
      this.textBoxName.Text = mcScalar.name;
      this.textBoxValue.Text = mcScalar.getStringValue(MCOptions.MCPrecision.HIGH);
      // Any other scalar type leaves the radio button at the constant default set in the
      // constructor.
      if (mcScalar.scalarType == MCScalar.MCScalarType.CONSTANT) {
        this.radioButtonConst.IsChecked = true;
      } else if (mcScalar.scalarType == MCScalar.MCScalarType.VARIABLE) {
        this.radioButtonVar.IsChecked = true;
      }
      this.checkBoxSubstitute.IsChecked = mcScalar.substituteFlag;
    }

    private void dialogIsEnabled(bool isEn) {
      this.textBoxName.IsEnabled = isEn;
      this.textBoxValue.IsEnabled = isEn;
      this.groupBoxScalarType.IsEnabled = isEn;
      this.groupBoxSubstitute.IsEnabled = isEn;

      // This runs both when a task starts and when its result arrives, so MCTask.resetCtsAndToken
      // is called before each new task and again after each result.
      this.Cursor = isEn ? this.orgCursor : Cursors.Wait;
      MCTask.resetCtsAndToken();
    }

    private bool questionForCancellation() {
      return MCTask.questionForCancellation(this.actionWorker_Task, string.Empty);
    }

    /// <summary>
    /// Inputs are copied into MCObjPassed here because the worker thread must not touch WPF
    /// controls. If preparing the name or value throws, the dialog is re-enabled and the user is
    /// asked to check the input.
    /// </summary>
    private void buttonOk_Click(object sender, RoutedEventArgs e) {
      try {
        if (this.questionForCancellation()) {
          return;
        }
        MCObjPassed objPassed = new MCObjPassed();
        objPassed.name = MCExpression.getPreparedNameString(this.textBoxName.Text);
        objPassed.fctStr = MCExpression.prepareForProcessing(this.textBoxValue.Text);
        objPassed.scalarType = this.radioButtonVar.IsChecked.GetValueOrDefault() ? MCScalar.MCScalarType.VARIABLE : MCScalar.MCScalarType.CONSTANT;
        objPassed.substituteFlag = this.checkBoxSubstitute.IsChecked.GetValueOrDefault();
        this.dialogIsEnabled(false);
        // The token is read after dialogIsEnabled(false) has reset it, so each run gets its own
        // token.
        this.actionWorker_Task = Task.Factory.StartNew(() => { this.actionWorker(objPassed); }, MCTask.cancellationToken);
      } catch (Exception) {
        this.dialogIsEnabled(true);
        MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
        return;
      }
    }

    /// <summary>
    /// Carries the inputs to the worker and the result or error back. rc starts as UNDEF, and the
    /// worker replaces it.
    /// </summary>
    private class MCObjPassed {
      public string name;
      public string fctStr;
      public MCScalar.MCScalarType scalarType;
      public bool substituteFlag;
      public MCScalar mcScalar;
      /// <summary>
      /// NO_SCALAR is the only failure that is not an exception. The negative codes cover
      /// undefined, exception and cancellation.
      /// </summary>
      public enum RCCode {
        NO_ERROR = 0,
        NO_SCALAR = 1,
        UNDEF = -1,
        EXCEPTION = -2,
        CANCELLED_BY_USER = -3
      }
      public MCObjPassed.RCCode rc;
      public string excStr;

      public MCObjPassed() {
        this.name = string.Empty;
        this.fctStr = string.Empty;
        this.scalarType = MCScalar.MCScalarType.CONSTANT;
        this.substituteFlag = false;
        this.mcScalar = null;
        this.rc = MCObjPassed.RCCode.UNDEF;
        this.excStr = string.Empty;
      }
    }
    private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);

    private void showActionWorkerResult(MCObjPassed mcObjPassed) {
      try {
        // The code waits for the task before reading the results. If the wait fails, the dialog is
        // re-enabled and nothing else happens.
        bool ok = MCTask.waitForTask(this.actionWorker_Task, MCTask.MCCancelWaitErrorMsg.TIMING_ERROR_MSG);
        this.dialogIsEnabled(true);
        if (!ok) {
          return;
        }
        if (mcObjPassed.rc == MCObjPassed.RCCode.EXCEPTION) {
          MessageBox.Show("Exception aufgetreten!\r\n" + "\n" + "rc = [" + mcObjPassed.rc.ToString()
              + "]\r\n" + "[" + mcObjPassed.excStr + "]", "Fehler");
          return;
        }
        // This branch also covers NO_SCALAR and CANCELLED_BY_USER, showing the rc name with
        // excStr.
        if (mcObjPassed.rc != MCObjPassed.RCCode.NO_ERROR) {
          MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n" + "\n" + "rc = [" + mcObjPassed.rc.ToString()
              + "]\r\n" + mcObjPassed.excStr, "Fehler aufgetreten!");
          return;
        }
        MCScalar mcScalar = mcObjPassed.mcScalar;
        // If validation fails, nothing is stored and the dialog stays open for correction.
        if (MCVarious.validationCheck(this.localScalarList, this.pOrgMatList, this.pOrgFctList, mcScalar)) {
          MCVarious.placeMCScalarInList(this.pOrgScalarList, this.pOrgMatList, this.pOrgFctList, mcScalar);
          this.dialogDataChanged = true;
          if (! this.closeInProgress) {
            this.localScalarList.Clear();
            this.Close();
          }
        }
      } catch (Exception ex) {
        MessageBox.Show("Exception aufgetreten!\r\n" + "\r\n" + "[" + ex.Message + "]", "Fehler");
      }
    }

    /// <summary>
    /// Runs on a pool thread. Only the local scalars are visible to the evaluator, since the matrix
    /// and function arguments are null.
    /// </summary>
    private void actionWorker(object obj_para) {
      MCObjPassed objPassed = (MCObjPassed)obj_para;
      try {
        objPassed.rc = MCObjPassed.RCCode.NO_ERROR;
        MCExpressionEval mcExpressionEval = new MCExpressionEval(this.localScalarList, null, null);
        MCSymTab symTab = mcExpressionEval.eval(objPassed.fctStr, 0);
        // Only a scalar result is accepted. For example, an expression that evaluates to any other
        // id yields NO_SCALAR with that id in excStr.
        switch (symTab.id) {
          case MCSymTab.MCExprId.MCScalar:
            // The evaluated scalar is copied, and then the user's name, the prepared expression
            // text, the type and the flag are written over it.
            MCScalar mcScalar = symTab.mcScalar.getCopy();
            mcScalar.name = objPassed.name;
            mcScalar.str_value = objPassed.fctStr;
            mcScalar.scalarType = objPassed.scalarType;
            mcScalar.substituteFlag = objPassed.substituteFlag;
            objPassed.mcScalar = mcScalar;
            break;
          default:
            objPassed.excStr = "Das Berechnungsergebnis ist kein Skalar (id=[" + symTab.id.ToString()
                + "]) und konnte nicht zugewiesen werden!";
            objPassed.rc = MCObjPassed.RCCode.NO_SCALAR;
            break;
        }
      } catch (Exception exception) {
        objPassed.excStr = exception.Message;
        // A cancellation is reported separately from other exceptions, so the result handler can
        // tell the two apart.
        objPassed.rc = MCTask.isOperationCanceledException(exception)
            ? MCObjPassed.RCCode.CANCELLED_BY_USER : MCObjPassed.RCCode.EXCEPTION;
      }
      // The result is posted to the UI thread asynchronously on every path, including failures.
      this.Dispatcher.BeginInvoke(new showActionWorkerResultDelegate(this.showActionWorkerResult), objPassed);
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e) {
      try {
        if (this.questionForCancellation()) {
          return;
        }
        // The local copies are discarded, and the caller's lists are left untouched. Close still
        // passes through Window_Closing, which sets DialogResult.
        this.localScalarList.Clear();
        this.Close();
      } catch (Exception ex) {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" + "\n"
            + "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,MessageBoxImage.Warning);
      }
    }

    private void textBoxName_KeyDown(object sender, KeyEventArgs e) {
      // Only a plain Return moves the focus. Return with Shift or Ctrl is left to the control.
      if ((e.Key == Key.Return) && (Keyboard.Modifiers == ModifierKeys.None)) {
        this.textBoxValue.textBox.Focus();
      }
    }

    private void textBoxValue_KeyDown(object sender, KeyEventArgs e) {
      if ((e.Key == Key.Return) && (Keyboard.Modifiers == ModifierKeys.None)) {
        // A plain Return in the value field submits, exactly like OK.
        this.buttonOk_Click(this, null);
      }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e) {
      if (e.Key == Key.F1) { // Help
        System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm",
            System.Windows.Forms.HelpNavigator.KeywordIndex, "Skalare definieren");
        return;
      }
      if (e.Key == Key.Escape) { // Escape
        // Escape follows the same path as Cancel, including the cancellation question.
        this.buttonCancel_Click(sender, null);
        return;
      }
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
      try {
        this.closeInProgress = true;
        // A true answer keeps the window open. Otherwise DialogResult reports whether a scalar was
        // stored.
        if (this.questionForCancellation()) {
          e.Cancel = true;
        } else {
          this.DialogResult = this.dialogDataChanged;
        }
        this.closeInProgress = false;
      } catch (Exception ex) {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" + "\n"
            + "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
  }
}
