/*
 * Runs a WPF dialog that divides a numerator polynomial P(x) by a denominator Q(x) over the
 * caller's scalars, matrices and functions, working only on copies of those lists until Apply or
 * OK writes them back. The user picks a polynomial variable and may pick a fraction-valued
 * function, whose numerator and denominator then fill the P and Q boxes. The divide button reads
 * the inputs into an MCPbzParameters object and runs MCPolynom.polynomDivision on a background
 * task. The result comes back to the UI thread through Dispatcher.Invoke, where it is shown and
 * can be stored as a function under the target name. Every user action first calls
 * questionForCancellation and backs out when it returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;

// --- interactionlogic for MCWindowOpFctPolDiv ------------------------------------------------- //
namespace SelvaVel
{
  public partial class MCWindowOpFctPolDiv : Window
  {
    // --- local data --------------------------------------------------------------------------- //
    private List<MCScalar> pOrgScalarList;
    /// <summary>
    /// The pOrg lists belong to the caller and are only rewritten by Apply and OK; the local lists
    /// are the working set that nested dialogs and the division operate on.
    /// </summary>
    private List<MCMat> pOrgMatList;
    private List<MCFct> pOrgFctList;
    private List<MCScalar> localScalarList;
    private List<MCMat> localMatList;
    private List<MCFct> localFctList;
    /// <summary>
    /// Set by Apply so that Cancel and closing still report DialogResult true after an earlier
    /// Apply.
    /// </summary>
    private bool dialogDataChanged;
    private MCOptions mcOpt;
    private MCExpressionEval mcExpressionEval;
    private MCExpressionPlausibility mcExpressionPlausibility;
    /// <summary>
    /// Last parameters read by the divide button; the result handler passes this same object to
    /// transferBackAbstractFct, so it must stay assigned while the worker runs.
    /// </summary>
    private MCPbzParameters mcPolDivPara;
    /// <summary>
    /// Null until the first division starts; questionForCancellation inspects it.
    /// </summary>
    private Task polDivActionWorker_Task;
    private Cursor orgCursor;

    // --- methods ------------------------------------------------------------------------------ //

    // --- data access -------------------------------------------------------------------------- //
    public MCWindowOpFctPolDiv(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
    {
      // Must run before any control such as textBoxPx is touched, since it creates them.
      this.InitializeComponent();

      Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
      this.Icon = BitmapFrame.Create(iconUri);

      polDivActionWorker_Task = null;
      orgCursor = Cursor;
      //
      mcOpt = MCOptions.getMainOptionElement();
      //
      pOrgScalarList = pOSL;
      pOrgMatList = pOML;
      pOrgFctList = pOFL;
      //
      localScalarList = new List<MCScalar>();
      localMatList = new List<MCMat>();
      localFctList = new List<MCFct>();
      //
      dialogDataChanged = false;
      //
      mcPolDivPara = null;
      //
      textBoxPx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
      textBoxPx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      //
      textBoxQx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
      textBoxQx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      //
      textBoxTargetPxDivQx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      textBoxTargetPxDivQx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
      textBoxTargetPxDivQx.Text = "PxDivQx";
      //
      comboBoxVariable.Items.Add("<keine Auswahl>");
      comboBoxFct.Items.Add("<keine Auswahl>");
      //
      if(pOrgScalarList != null)
      {
        // Each entry is copied so that edits made in this dialog or its nested dialogs do not
        // reach the caller's objects before Apply or OK.
        foreach(MCScalar sVar in pOrgScalarList)
        {
          localScalarList.Add(sVar.getCopy());
        }
      }
      //
      if(pOrgFctList != null)
      {
        foreach(MCFct sFct in pOrgFctList)
        {
          localFctList.Add(sFct.getCopy());
        }
      }
      //
      if(pOrgMatList != null)
      {
        foreach(MCMat sMat in pOrgMatList)
        {
          localMatList.Add(sMat.getCopy());
        }
      }
      //
      mcExpressionEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
      mcExpressionPlausibility = new MCExpressionPlausibility(mcExpressionEval,
                                                              MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Selecting index 0 afterwards raises SelectionChanged on comboBoxFct, which does nothing
        // for the placeholder.
        fillComboBoxen();
        //
        comboBoxVariable.SelectedIndex = 0;
        comboBoxFct.SelectedIndex = 0;
      }
      catch(Exception exc)
      {
        // The same message pattern appears in most handlers; whether OK or Cancel is pressed, the
        // handler does nothing further.
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" +
                        "\n" +
                        "Message: [" + exc.Message + "]" + "\r\n" +
                        "",
                        "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    /// <summary>
    /// Clearing the items resets the selection and can raise comboBoxFct_SelectionChanged, which
    /// overwrites textBoxPx and textBoxQx, so the texts and the selected names are saved first and
    /// restored afterwards.
    /// </summary>
    private void fillComboBoxen()
    {
      // save user inputs ... -------------------------------
      string pxStr = textBoxPx.Text;
      string qxStr = textBoxQx.Text;
      //
      string varStr = comboBoxVariable.SelectedItem?.ToString() ?? string.Empty;
      string fctStr = comboBoxFct.SelectedItem?.ToString() ?? string.Empty;
      // ----------------------------------------------------
      //
      comboBoxVariable.Items.Clear();
      comboBoxFct.Items.Clear();
      //
      comboBoxVariable.Items.Add("<keine Auswahl>");
      comboBoxFct.Items.Add("<keine Auswahl>");
      //
      foreach(MCScalar sVar in localScalarList)
      {
        // The variable combo lists every scalar plus every function marked IS_ABSTRACT, because
        // getDataItem can turn such a function into a temporary scalar.
        comboBoxVariable.Items.Add(sVar.name);
      }
      //
      foreach(MCFct sFct in localFctList)
      {
        if(sFct.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT)
        {
          comboBoxVariable.Items.Add(sFct.name);
        }
        //
        if(sFct.mcFctAbstract == MCFct.MCFctAbstract.DO_SUBSTITUTE)
        {
          try
          {
            // Only substitutable functions whose term type is FRACTION go into the function combo;
            // any function whose term cannot be analysed is skipped silently by the empty catch.
            MCExpressionPlausibility.MCPlausibilityTerm plbTermType = mcExpressionPlausibility.getTermTypeData(sFct.fctStr);
            //
            if(plbTermType.getTermType() == MCExpressionPlausibility.MCPlausibilityTermType.FRACTION)
            {
              comboBoxFct.Items.Add(sFct.name);
            }
          }
          catch(Exception) { }
        }
      }
      // ----------------------------------------------------
      comboBoxVariable.SelectedItem = varStr;
      comboBoxFct.SelectedItem = fctStr;
      //
      textBoxPx.Text = pxStr;
      textBoxQx.Text = qxStr;
    }

    private void comboBoxFct_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        // The placeholder at index 0 is ignored; the double-click handler also calls this method
        // with a null event argument.
        if((comboBoxFct.SelectedIndex > 0) && (comboBoxFct.SelectedItem != null))
        {
          string fctName = comboBoxFct.SelectedItem.ToString();
          //
          MCFct sFct = localFctList.Find(x => string.Compare(x.name, fctName) == 0);
          //
          if(sFct == null)
          {
            MessageBox.Show("Die ausgewählte Funktion konnte nicht gefunden werden!",
                            "Datenfehler!");
            return;
          }
          //
          MCExpressionPlausibility.MCPlausibilityTerm plbTermType = mcExpressionPlausibility.getTermTypeData(sFct.fctStr);
          //
          if(plbTermType.getTermType() != MCExpressionPlausibility.MCPlausibilityTermType.FRACTION)
          {
            MessageBox.Show("Bei der ausgewählten Funktion handelt es sich nicht um einen einzelnen Bruch mit" +
                            " Zähler und Nenner, mit denen weitergearbeitet werden könnte!",
                            "Datenfehler!");
            return;
          }
          else
          {
            // A leading minus of the whole fraction is stored separately in negative, so it is
            // folded into the numerator; the denominator is taken unchanged.
            string numeratorStr = (plbTermType as MCExpressionPlausibility.MCPlausibilityTermFraction).num;
            if(plbTermType.negative)
            {
              MCExpression.doOperation(out numeratorStr,
                                       MCExpression.MCExprSymbolicOp.MCOP_PRECEDING_MINUS,
                                       numeratorStr);
            }
            textBoxPx.Text = MCExpression.deBraceExpression(numeratorStr);
            //
            string denominatorStr = (plbTermType as MCExpressionPlausibility.MCPlausibilityTermFraction).den;
            textBoxQx.Text = MCExpression.deBraceExpression(denominatorStr);
          }
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" +
                        "\n" +
                        "Message: [" + exc.Message + "]" + "\r\n" +
                        "",
                        "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    /// <summary>
    /// Re-selecting the same entry raises no SelectionChanged, so a double-click re-runs the
    /// handler to reload P and Q from the chosen function.
    /// </summary>
    private void comboBoxFct_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      comboBoxFct_SelectionChanged(sender, null);
    }

    private void comboBoxVariable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if(questionForCancellation())
        {
          return;
        }
        // Opens the function editor when the name belongs to any local function, otherwise the
        // scalar editor; both receive the local lists, so their changes land in the working copies
        // and the combos are rebuilt on success.
        string varStr = comboBoxVariable.Text;
        //
        Window mcDialog = null;
        //
        if(localFctList.Find(x => string.Compare(x.name, varStr) == 0) != null)    // (all) functions
        {
          mcDialog = new MCWindowDefFct(localScalarList, localMatList, localFctList, varStr);
        }
        else                                                                       // scalars
        {
          mcDialog = new MCWindowDefScalar(localScalarList, localMatList, localFctList, varStr);
        }
        //
        if(mcDialog != null)
        {
          if(mcDialog.ShowDialog() == true)
          {
            fillComboBoxen();
          }
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" +
                        "\n" +
                        "Message: [" + exc.Message + "]" + "\r\n" +
                        "",
                        "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    /// <summary>
    /// Fills cp from the controls and returns true only when no error text was collected. cp is
    /// always created, even on failure, so callers can pass it to transferBackAbstractFct. Empty P
    /// or Q texts leave the parameter at its default, which validationCheck then tests.
    /// </summary>
    private bool getDataItem(out MCPbzParameters cp)
    {
      string errMsg = string.Empty;
      //
      cp = new MCPbzParameters();
      //
      string varName = comboBoxVariable.SelectedItem?.ToString() ?? string.Empty;
      //
      //
      MCScalar sVar = localScalarList.Find(x => string.Compare(x.name, varName) == 0);
      // A scalar of that name wins; only otherwise is a function of that name looked up.
      if(sVar == null)           // no scalar is equal varName, so it may be a polynom function
      {
        cp.mcAbFct = localFctList.Find(x => string.Compare(x.name, varName) == 0);
        //
        if(cp.mcAbFct == null)
        {
          errMsg += "- ungültige oder keine Polynom-Variable ausgewählt." + "\r\n";
        }
        else  // --------- variable is a still undefined function --------------
        {
          localFctList.Remove(cp.mcAbFct);   // suppress recursive evaluation bug by violating validationness
          // The function is swapped for an INTERMEDIATE REAL scalar of the same name, and
          // cp.mcAbFct remembers it so transferBackAbstractFct can undo the swap after the
          // division.
          sVar = new MCScalar(varName, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
          localScalarList.Add(sVar);
        }
      }
    
      if(sVar?.isFixValue() == true)
      {
        // A fixed-value scalar is turned into a usable variable in place, so the division treats
        // it as the polynomial variable instead of a constant.
        sVar.setToUsableVariable();
      }
      //
      cp.tx = varName;
      //
      mcExpressionEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
      //
      string tempStr = MCExpression.prepareForProcessing(textBoxPx.Text);
      if(tempStr.Length > 0)
      {
        try
        {
          // The catch turns any failure of the property setter into an unreadable-polynomial
          // message.
          cp.Px = tempStr;
        }
        catch
        {
          errMsg += "- Zähler-Polynom P(x) nicht lesbar!" + "\r\n";
        }
      }
      //
      tempStr = MCExpression.prepareForProcessing(textBoxQx.Text);
      if(tempStr.Length > 0)
      {
        try
        {
          cp.Qx = tempStr;
        }
        catch
        {
          errMsg += "- Nenner-Polynom Q(x) nicht lesbar!" + "\r\n";
        }
      }
      //
      if(errMsg.Length > 0)
      {
        MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + "\r\n" +
                        "Es konnten nicht alle Felder fehlerfrei eingelesen werden! :" + "\r\n" +
                        "\r\n" +
                        errMsg,
                        "Fehler");
      }
      //
      return(errMsg.Length == 0);
    }

    /// <summary>
    /// Collects every missing input into one message and returns false if there is any; an
    /// exception, for example from a null Px or Qx, is also reported and yields false.
    /// </summary>
    private bool validationCheck(MCPbzParameters mcPolDivPara)
    {
      string errMsg = string.Empty;
      bool result = true;
      //
      try
      {
        if(mcPolDivPara.Px.Length == 0)
        {
          errMsg += "- Das Zähler-Polynom P(x) wurde noch nicht eingegeben!" + "\r\n";
        }
        //
        if(mcPolDivPara.Qx.Length == 0)
        {
          errMsg += "- Das Nenner-Polynom Q(x) wurde noch nicht eingegeben!" + "\r\n";
        }
        //
        if(mcPolDivPara.tx == null)
        {
          errMsg += "- Keine gültige Variable für die Zähler- und Nenner-Polynome ausgewählt!" + "\r\n";
        }
        //
        if(errMsg.Length > 0)
        {
          MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + "\r\n" +
                          "\r\n" +
                          errMsg,
                          "Fehler");
          result = false;
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show("Exception aufgetreten!" + "\r\n" +
                        "\r\n" +
                        "[" + exc.Message + "]",
                        "Fehler");
        return(false);
      }
      //
      return(result);
    }

    /// <summary>
    /// Reverses the swap done in getDataItem by re-adding the function and removing the temporary
    /// scalar. List.Remove uses Equals, so removal of the scalar depends on how MCScalar defines
    /// equality for a freshly built instance. Clearing mcAbFct and tx makes a second call do
    /// nothing, which matters because it runs on validation failure, on exceptions and in the
    /// result handler.
    /// </summary>
    private void transferBackAbstractFct(MCPbzParameters mcPolDivPara)
    {
      if(mcPolDivPara?.mcAbFct != null)
      {
        localFctList.Add(mcPolDivPara.mcAbFct);
        //
        localScalarList.Remove(new MCScalar(mcPolDivPara.tx, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
        //
        mcPolDivPara.mcAbFct = null;
        mcPolDivPara.tx = null;
      }
    }

    private void buttonDefFct_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if(questionForCancellation())
        {
          return;
        }
        // With no selection the name is empty, and the editor is opened with that name.
        string fctName = comboBoxFct.SelectedItem?.ToString() ?? string.Empty;
        //
        // --------------
        // ATTENTION: use 'local list' version of MCWindowDefFct constructor
        // --------------
        MCWindowDefFct wdefFct = new MCWindowDefFct(localScalarList, localMatList, localFctList, fctName);
        //
        if(wdefFct?.ShowDialog() == true)
        {
          fillComboBoxen();
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" +
                        "\n" +
                        "Message: [" + exc.Message + "]" + "\r\n" +
                        "",
                        "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    /// <summary>
    /// Disables the combos and shows the wait cursor while a division runs, and resets the shared
    /// cancellation source each time it is called.
    /// </summary>
    private void dialogIsEnabled(bool isEn)
    {
      comboBoxFct.IsEnabled = isEn;
      comboBoxVariable.IsEnabled = isEn;
      //
      Cursor = isEn ? orgCursor : Cursors.Wait;
      //
      MCTask.resetCtsAndToken();
    }

    private bool questionForCancellation()
    {
      string msg = "Angewählter Vorgang nicht möglich! Polynomdivision dauert noch an!\r\n\r\nSoll die Berechnung abgebrochen werden?";
      // Delegates to MCTask with the current worker task; a true result means the caller must
      // abandon its action.
      return(MCTask.questionForCancellation(polDivActionWorker_Task, msg));
    }

    private void buttonPolDiv_Click(object sender, RoutedEventArgs e)
    {
      MCOptions.getMainOptionElement();
      //
      try
      {
        if(questionForCancellation())
        {
          return;
        }
        // On failure the abstract function is restored at once, because no worker will run to
        // restore it.
        if(!getDataItem(out mcPolDivPara) ||
           !validationCheck(mcPolDivPara))
        {
          transferBackAbstractFct(mcPolDivPara);  // transfer back temporarily abstract function!
          return;
        }
        //
        textBoxPxDivQx.Text = string.Empty;
        //
        MCPolDivObjPassed mcObjPassed = new MCPolDivObjPassed();
        // The worker receives a copy of the parameters; the field itself stays with the UI thread
        // for transferBackAbstractFct.
        mcObjPassed.mcPolDivParameters = mcPolDivPara.getCopy();
        //
        dialogIsEnabled(false);
        polDivActionWorker_Task = Task.Factory.StartNew(() => polDivActionWorker(mcObjPassed), MCTask.cancellationToken);
      }
      catch(Exception exc)
      {
        dialogIsEnabled(true);
        transferBackAbstractFct(mcPolDivPara);
        //
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" +
                        "\n" +
                        "Message: [" + exc.Message + "]" + "\r\n" +
                        "",
                        "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    #region polDivActionWorker
    /// <summary>
    /// Carries the parameters into the worker and the return code, exception text and result string
    /// back out; rc starts as UNDEF.
    /// </summary>
    private class MCPolDivObjPassed
    {
      public MCPbzParameters mcPolDivParameters;
      public MCPolynom.MCPolynomOperationError rc;
      public string excStr;

      public MCPolDivObjPassed()
      {
        mcPolDivParameters = null;
        rc = MCPolynom.MCPolynomOperationError.UNDEF;
        excStr = string.Empty;
      }
    }

    /// <summary>
    /// Lets the worker marshal the result handler onto the UI thread through Dispatcher.Invoke.
    /// </summary>
    private delegate void showPolDivActionWorkerResultDelegate(MCPolDivObjPassed objPassed);

    // --- polDivActionWorker
    private void showPolDivActionWorkerResult(MCPolDivObjPassed mcObjPassed)
    {
      // Runs on the UI thread after the worker; it re-enables the dialog and restores the abstract
      // function before anything else, so the refilled combos show it again.
      try
      {
        dialogIsEnabled(true);
        transferBackAbstractFct(mcPolDivPara);
        //
        MCOptions mcOpt = MCOptions.getMainOptionElement();

        // The enum value 0 means success.
        if(mcObjPassed.rc == 0)
        {
          textBoxPxDivQx.Text = mcObjPassed.mcPolDivParameters.resultStr;
          //
          if(textBoxTargetPxDivQx.Text.Length > 0)
          {
            // The result is stored as a function named by the target box only if
            // MCVarious.validationCheck accepts it; an existing function of that name is
            // overwritten in place via copyTo, and any scalar or matrix of that name is removed.
            MCFct polDivResultFct = new MCFct(textBoxTargetPxDivQx.Text, mcObjPassed.mcPolDivParameters.resultStr);
            //
            if(MCVarious.validationCheck(localScalarList, localMatList, localFctList, polDivResultFct))
            {
              MCFct orgFct = localFctList.Find(x => string.Compare(x.name, polDivResultFct.name) == 0);
              //
              if(orgFct == null)
              {
                localFctList.Add(polDivResultFct);
              }
              else
              {
                polDivResultFct.copyTo(orgFct);
              }
              //
              localScalarList.Remove(new MCScalar(polDivResultFct.name,
                                                  MCScalar.MCScalarType.INTERMEDIATE,
                                                  MCScalar.MCScalarValueType.REAL));
              localMatList.Remove(new MCMat(polDivResultFct.name));
              //
              fillComboBoxen();
            }
          }
        }
        else if(mcObjPassed.rc == MCPolynom.MCPolynomOperationError.EXCEPTION)
        {
          MessageBox.Show("Exception aufgetreten!" + "\r\n" +
                          "\r\n" + mcObjPassed.excStr + "\r\n",
                          "Fehler");
        }
        else  // != 0
        {
          string errStr = string.Empty;
          // Codes without a text here, such as CANCELLED or UNDEF, still show the generic message
          // with an empty detail.
          if(mcObjPassed.rc == MCPolynom.MCPolynomOperationError.HAS_NOT_GANZZAHL_POWERS)
          {
            errStr = "Mindestens ein Exponent ist keine ganze Zahl!";
          }
          // --------------
          else if(mcObjPassed.rc == MCPolynom.MCPolynomOperationError.HAS_NEGATIVE_POWER_ELEMENT)
          {
            errStr = "Mindestens ein Exponent ist negativ!";
          }
          // --------------
          else if(mcObjPassed.rc == MCPolynom.MCPolynomOperationError.HAS_COMPLEX_POWERS)
          {
            errStr = "Mindestens ein Exponent ist komplex!";
          }
          // --------------
          else if(mcObjPassed.rc == MCPolynom.MCPolynomOperationError.HAS_COMPLEX_COEFFICIENTS)
          {
            errStr = "Mindestens ein Koeffizient ist komplex!";
          }
          // --------------
          else if(mcObjPassed.rc == MCPolynom.MCPolynomOperationError.NO_POLYNOM_IN_NUMERATOR)
          {
            errStr = "Der Zähler P(x) wurde nicht als Polynom erkannt!";
          }
          // --------------
          else if(mcObjPassed.rc == MCPolynom.MCPolynomOperationError.NO_POLYNOM_IN_DENOMINATOR)
          {
            errStr = "Der Nenner Q(x) wurde nicht als Polynom erkannt!";
          }
          // --------------
          else if(mcObjPassed.rc == MCPolynom.MCPolynomOperationError.ERROR_IN_ZERODETECTION)
          {
            errStr = "Es konnten keine Nullstellen berechnet werden!";
          }
          // --------------
          MessageBox.Show("Polynomdivision kehrt mit Fehlercode rc=[" + mcObjPassed.rc.ToString() + "] zurück!" + "\r\n" +
                          "\r\n" + errStr,
                          "Fehler aufgetreten!");
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show("Exception aufgetreten!" + "\r\n" +
                        "\r\n" +
                        "[" + exc.Message + "]",
                        "Fehler");
      }
    }

    // --- polDivActionWorker
    private void polDivActionWorker(object obj_para)
    {
      // Runs on a pool thread; refreshes both symbol lists from the local lists, which now hold
      // the temporary scalar, then divides. Cancellation and other exceptions become CANCELLED or
      // EXCEPTION, and the result is always handed to showPolDivActionWorkerResult on the UI
      // thread.
      MCPolDivObjPassed mcObjPassed = (MCPolDivObjPassed) obj_para;
      //
      try
      {
        mcExpressionEval.fillSymbolList(localScalarList, localMatList, localFctList);
        mcExpressionPlausibility.fillSymbolList(localScalarList, localMatList, localFctList);
        //
        mcObjPassed.rc = MCPolynom.polynomDivision(mcExpressionPlausibility, mcObjPassed.mcPolDivParameters);
      }
      catch(Exception exc)
      {
        if(MCTask.isOperationCanceledException(exc))
        {
          mcObjPassed.rc = MCPolynom.MCPolynomOperationError.CANCELLED;
        }
        else
        {
          mcObjPassed.rc = MCPolynom.MCPolynomOperationError.EXCEPTION;
        }
        mcObjPassed.excStr = exc.Message;
      }
      // ------
      Dispatcher.Invoke(new showPolDivActionWorkerResultDelegate(showPolDivActionWorkerResult), mcObjPassed);
    }
    #endregion

    private void buttonApply_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if(questionForCancellation())
        {
          return;
        }
        // Clears the caller's lists and fills them with copies, so the dialog keeps editing its
        // own objects afterwards.
        pOrgFctList.Clear();
        pOrgMatList.Clear();
        pOrgScalarList.Clear();
        //
        foreach(MCFct sFct in localFctList)
        {
          pOrgFctList.Add(sFct.getCopy());
        }
        //
        foreach(MCMat sMat in localMatList)
        {
          pOrgMatList.Add(sMat.getCopy());
        }
        //
        foreach(MCScalar sScalar in localScalarList)
        {
          pOrgScalarList.Add(sScalar.getCopy());
        }
        //
        dialogDataChanged = true;
      }
      catch
      {
        MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!",
                        "Fehler");
      }
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if(questionForCancellation())
        {
          return;
        }
        // Discards the working copies; DialogResult is true only if Apply was used before.
        localFctList.Clear();
        localMatList.Clear();
        localScalarList.Clear();
        //
        DialogResult = dialogDataChanged;
        //
        Close();
      }
      catch(Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" +
                        "\n" +
                        "Message: [" + exc.Message + "]" + "\r\n" +
                        "",
                        "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {      
      try
      {
        if(questionForCancellation())
        {
          return;
        }
        // Unlike Apply, the local objects themselves are handed to the caller; clearing the local
        // lists afterwards removes only references and leaves those objects intact.
        pOrgFctList.Clear();
        pOrgMatList.Clear();
        pOrgScalarList.Clear();
        //
        foreach(MCFct sFct in localFctList)
        {
          pOrgFctList.Add(sFct);
        }
        //
        foreach(MCMat sMat in localMatList)
        {
          pOrgMatList.Add(sMat);
        }
        //
        foreach(MCScalar sScalar in localScalarList)
        {
          pOrgScalarList.Add(sScalar);
        }
        //
        localFctList.Clear();
        localMatList.Clear();
        localScalarList.Clear();
        //
        DialogResult = true;
        //
        Close();
      }
      catch
      {
        MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!",
                        "Fehler");
      }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if(e.Key == Key.F1)
      {
        // F1 opens the help file at the polynomial-division keyword; Escape acts like the Cancel
        // button.
        System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm",
                                           System.Windows.Forms.HelpNavigator.KeywordIndex, "Polynomdivision");
      }
      else if(e.Key == Key.Escape)
      {
        buttonCancel_Click(sender, null);
      }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      try
      {
        // Vetoes closing when questionForCancellation returns true, so the window does not close
        // while the worker is still wanted.
        if(questionForCancellation())
        {
          e.Cancel = true;
          return;
        }
        if(dialogDataChanged)
        {
          DialogResult = true;
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" +
                        "\n" +
                        "Message: [" + exc.Message + "]" + "\r\n" +
                        "",
                        "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
  }
}
