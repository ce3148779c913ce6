/*
 * Runs an LU (P, L, R) factorization of a chosen square matrix as a modal WPF dialog, with the
 * math done on a background task. The constructor fills private working lists from the caller's
 * scalar, matrix and function lists, and every edit in the dialog goes to those working lists. The
 * Action button validates the inputs into an MCObjPassed, starts actionWorker on a task, and the
 * worker hands the same object back to showActionWorkerResult on the UI thread. The worker fills
 * in result objects, and on success any newly named ones are added to the working lists. Only OK
 * writes the working lists back into the caller's list objects; Cancel, Escape and closing discard
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using Expression = SelvaVel.MCExpression;


namespace SelvaVel
{
  /// <summary>
  /// Interaktionslogik für MCWindowOpMatrixLU.xaml
  /// </summary>
  public partial class MCWindowOpMatrixLU : Window
  {
    /// <summary>
    /// References to the caller's lists; nothing changes them until buttonOk_Click, which clears
    /// them and refills them in place, so the caller's own list objects receive the result.
    /// </summary>
    List<MCScalar> pOrgScalarList    = null;
    List<MCMat>    pOrgMatList       = null;
    List<MCFct>    pOrgFctList       = null;
    /// <summary>
    /// Working lists, filled from getCopy of each original entry; the combo box, the sub-dialogs
    /// and the factorization read and extend only these.
    /// </summary>
    List<MCScalar> localScalarList   = null;
    List<MCMat>    localMatList      = null;
    List<MCFct>    localFctList      = null;
    Task           actionWorker_Task = null;       // Task für Berechnung im Hintergrund
    Cursor         orgCursor         = null;       // Ursprünglicher Cursor des Dialoges
    /// <summary>
    /// Carries inputs and outputs between the UI thread and the worker task; the worker writes rc
    /// and excStr into the same instance that showActionWorkerResult later reads.
    /// </summary>
    private class  MCObjPassed
    {
      public MCMat mcMatP;
      public MCMat mcMatA;
      public MCMat mcMatL;
      public MCMat mcMatR;
      public MCScalar detP;
      public MCScalar detA;
      public MCScalar detL;
      public MCScalar detR;
      public MCMat.MCMatError rc;
      public string excStr;
      public MCObjPassed()
      {
        mcMatP    = null;
        mcMatA    = null;
        mcMatL    = null;
        mcMatR    = null;
        detP      = null;
        detA      = null;
        detL      = null;
        detR      = null;
        // UNDEF marks a result the worker has not written yet.
        rc        = MCMat.MCMatError.UNDEF;
        excStr    = string.Empty;
      }
    }


    /// <summary>
    /// A null argument list is tolerated here and simply yields an empty working list.
    /// </summary>
    public MCWindowOpMatrixLU(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
    {
      InitializeComponent();

      // Dialog-Icon festlegen
      Uri IconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
      this.Icon   = BitmapFrame.Create(IconUri);

      // Initialisierungen für Worker- bzw. Command-Thread
      actionWorker_Task = null;

      // Ursprünglichen Cursor speichern
      orgCursor = this.Cursor;

      // Buttons zur View-Anzeige sind noch nicht sichtbar
      buttonViewMatrixP.Visibility = Visibility.Hidden;
      // The P/L/R view buttons stay hidden until a factorization has succeeded, because those
      // matrices may not exist in the working list before then.
      buttonViewMatrixL.Visibility = Visibility.Hidden;
      buttonViewMatrixR.Visibility = Visibility.Hidden;

      // Die "Org-Listen" dürfen hier nicht verändert werden! Nur Zeiger werden gesetzt!
      this.pOrgFctList    = pOFL;
      this.pOrgMatList    = pOML;
      this.pOrgScalarList = pOSL;

      // Genutzte Listen erzeugen
      localScalarList = new List<MCScalar>();
      localMatList    = new List<MCMat>();
      localFctList    = new List<MCFct>();

      // Listen kopieren
      if (this.pOrgScalarList != null)
      {
        foreach (MCScalar mcScaItem in this.pOrgScalarList)
        {
          this.localScalarList.Add(mcScaItem.getCopy());
        }
      }

      if (pOrgMatList != null)
      {
        foreach (MCMat mcMatItem in this.pOrgMatList)
        {
          this.localMatList.Add(mcMatItem.getCopy());
        }
      }

      if (pOrgFctList != null)
      {
        foreach (MCFct mcFctItem in this.pOrgFctList)
        {
          this.localFctList.Add(mcFctItem.getCopy());
        }
      }

      // Eingabefelder für Matrizen etc.mit Griechischen Buchstaben belegen
      this.textBoxMatrixP.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      this.textBoxMatrixP.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
      this.textBoxMatrixL.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      this.textBoxMatrixL.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
      this.textBoxMatrixR.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      this.textBoxMatrixR.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
      this.textBoxDetA_Name.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
      this.textBoxDetA_Name.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      // Default output names; getDataItem reuses an existing matrix of that name, or otherwise
      // creates a new one.
      this.textBoxMatrixP.Text = "P";
      this.textBoxMatrixL.Text = "L";
      this.textBoxMatrixR.Text = "R";
    }


    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Selecting index 0 raises SelectionChanged, which prefills the determinant name as "det_"
        // plus the matrix name.
        updateComboBoxMatrix();
        comboBoxMatrixA.SelectedIndex = 0;
      }
      catch (Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                        "Message: [" + exc.Message + "]\r\n",
                        "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }    


    #region Update or Fill Controls


    /// <summary>
    /// Rebuilds the choice of matrix A from the working list, keeping only matrices for which
    /// isQuadratic is true, since LU factorization needs a square matrix.
    /// </summary>
    private void updateComboBoxMatrix()
    {
      // Saved first because clearing and reselecting the combo box raises SelectionChanged, which
      // would overwrite a determinant name the user typed.
      string savedSelectedItem = textBoxDetA_Name.Text;
      string localSelectedItem = (comboBoxMatrixA.SelectedItem?.ToString() ?? string.Empty);

      comboBoxMatrixA.Items.Clear();
      foreach (MCMat mcMat in this.localMatList)
      {
        if (mcMat.isQuadratic())
        {
          comboBoxMatrixA.Items.Add(mcMat.name);
        }
      }
      // If the previously selected name no longer belongs to a square matrix, no entry matches and
      // the selection stays empty.
      comboBoxMatrixA.SelectedItem =  localSelectedItem;
      textBoxDetA_Name.Text        = savedSelectedItem;    // SelectionChanged setzt "det_" voran
    }


    #endregion // Update or Fill Controls


    #region Events


    /// <summary>
    /// A double click opens the matrix definition dialog on the working lists for the selected
    /// name; the combo box is refilled only when that dialog returns true, because matrices may
    /// have been added or changed.
    /// </summary>
    private void comboBoxMatrixA_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Every handler starts with this check, so nothing can be edited while the worker task is
        // considered still running.
        if (questionForCancellation()) return;
      
        string comboBoxSelItemString = (comboBoxMatrixA.SelectedItem?.ToString() ?? string.Empty);

        MCWindowDefMatrix win01 = new MCWindowDefMatrix(this.localScalarList, this.localMatList, this.localFctList, comboBoxSelItemString);
        
        if (win01.ShowDialog() == true)
        {
          updateComboBoxMatrix();
        }
      }
      catch (Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                        "Message: [" + exc.Message + "]\r\n",
                        "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }


    /// <summary>
    /// A null selection comes from Items.Clear in updateComboBoxMatrix and must not touch the
    /// determinant name. Example: selecting "A" sets the name to "det_A".
    /// </summary>
    private void comboBoxMatrixA_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (comboBoxMatrixA.SelectedItem == null) return;
        textBoxDetA_Name.Text = "det_" + comboBoxMatrixA.SelectedItem.ToString();
      }
      catch (Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                        "Message: [" + exc.Message + "]\r\n",
                        "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }


    #endregion // Events


    #region Action Procedure


    /// <summary>
    /// Clears rc_str before each check, so a message from an earlier field is not carried over;
    /// true only when isValidName reports NONE.
    /// </summary>
    private bool validationCheck(string name, ref string rc_str)
    {
      rc_str = string.Empty;
      return (MCExpression.isValidName(name, ref rc_str) == MCOptions.MCCheckIdentifierError.NONE);
    }


    /// <summary>
    /// Alle Dialog-Eingabedaten prüfen und in ein Objekt umfüllen, das später in einem Thread verwendet werden kann
    /// </summary>
    /// <param name="mcObjPassed"></param>
    /// <returns>true= Eingaben wurden akzeptiert, false= Eingaben fehlerhaft</returns>
    private bool getDataItem(out MCObjPassed mcObjPassed)
    {
      // Collects one error line per bad field in dataItemStr; a non-empty dataItemStr at the end
      // is what makes the method return false.
      mcObjPassed = new MCObjPassed();
      bool   everythingOk = true;

      string excStr = string.Empty;
      string dataItemStr = string.Empty;

      string name = comboBoxMatrixA.SelectedItem?.ToString() ?? string.Empty;
      if (validationCheck(name, ref excStr))
      {
        // Matrix A is only looked up and never created; a valid name with no matching matrix
        // leaves mcMatA null and is caught by the completeness check below.
        mcObjPassed.mcMatA = this.localMatList.Find((x) => string.Compare(x.name, name) == 0);
      }
      else
      {
        dataItemStr = dataItemStr + "Matrix A: " + excStr;
      }

      name = Expression.getPreparedNameString(textBoxMatrixP.Text);
      if (validationCheck(name, ref excStr))
      {
        mcObjPassed.mcMatP = this.localMatList.Find((x) => string.Compare(x.name, name) == 0);

        if (mcObjPassed.mcMatP == null)
        {
          // A new MCMat is not yet in the working list; showActionWorkerResult adds it only after
          // a successful factorization, so a failed run leaves the list unchanged.
          mcObjPassed.mcMatP = new MCMat(name);
        }
      }
      else
      {
        dataItemStr = dataItemStr + "Matrix P: " + excStr;
      }

      name = Expression.getPreparedNameString(textBoxMatrixL.Text);
      if (validationCheck(name, ref excStr))
      {
        mcObjPassed.mcMatL = this.localMatList.Find((x) => string.Compare(x.name, name) == 0);

        if (mcObjPassed.mcMatL == null)
        {
          mcObjPassed.mcMatL = new MCMat(name);
        }
      }
      else
      {
        dataItemStr = dataItemStr + "Matrix L: " + excStr;
      }

      name = Expression.getPreparedNameString(textBoxMatrixR.Text);
      if (validationCheck(name, ref excStr))
      {
        mcObjPassed.mcMatR = this.localMatList.Find((x) => string.Compare(x.name, name) == 0);

        if (mcObjPassed.mcMatR == null)
        {
          mcObjPassed.mcMatR = new MCMat(name);
        }
      }
      else
      {
        dataItemStr = dataItemStr + "Matrix R: " + excStr;
      }

      // The determinant name is optional. An empty name gives an unnamed MCScalar that receives
      // the value but is never stored; an existing scalar of that name is reused; any other valid
      // name, e.g. "det_A" with no such scalar, creates a new REAL intermediate scalar.
      name = Expression.getPreparedNameString(textBoxDetA_Name.Text);
      if (name.Length > 0 && validationCheck(name, ref excStr))
      {
        mcObjPassed.detA = this.localScalarList.Find((x) => string.Compare(x.name, name) == 0);
        if (mcObjPassed.detA == null)
        {
          mcObjPassed.detA = new MCScalar(name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
        }
      }
      else if (name.Length == 0)
      {
        mcObjPassed.detA = new MCScalar();
      }
      else
      {
        dataItemStr = dataItemStr + "Det. A: " + excStr;
      }

      // Reports an incomplete form whenever any required object is still null, whether the name
      // was invalid or an existing matrix A was not found.
      if (mcObjPassed.mcMatA == null || mcObjPassed.mcMatP == null || 
          mcObjPassed.mcMatL == null || mcObjPassed.mcMatR == null || mcObjPassed.detA == null)
      {
        dataItemStr += "\r\nEs sind nicht alle Eingabefelder vollständig und korrekt ausgefüllt.\r\n";
      }

      // Ausgabedaten besorgen
      mcObjPassed.detP = new MCScalar(0.0);
      mcObjPassed.detL = new MCScalar(0.0);
      mcObjPassed.detR = new MCScalar(0.0);

      // Liegt ein Fehler vor, dann hier abbrechen
      if (dataItemStr.Length > 0)
      {
        MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n" + "\r\n" + dataItemStr, "Fehler");
        everythingOk = false;
      }

      return everythingOk;
    }


    /// <summary>
    /// Shared handler for all four view buttons; the sender decides which name is used, and nothing
    /// opens when the name is empty or no matrix of that name exists in the working list.
    /// </summary>
    private void buttonViewMatrix_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) return;

        // Matrix-Name holen
        string name;

        if (sender == buttonViewMatrixA)
        {
          name = comboBoxMatrixA.SelectedItem?.ToString() ?? string.Empty;
        }
        else if (sender == buttonViewMatrixP)
        {
          name = Expression.getPreparedNameString(textBoxMatrixP.Text);
        }
        else if (sender == buttonViewMatrixL)
        {
          name = Expression.getPreparedNameString(textBoxMatrixL.Text);
        }
        else if (sender == buttonViewMatrixR)
        {
          name = Expression.getPreparedNameString(textBoxMatrixR.Text);
        }
        else
        {
          name = string.Empty;
        }

        if (name.Length > 0)
        {
          // Matrix besorgen
          MCMat mcMat = this.localMatList.Find((x) => string.Compare(x.name, name) == 0);
          if (mcMat != null)
          {
            // gefunden
            MCWindowDefMatrixData win01 = new MCWindowDefMatrixData(this.localScalarList, this.localMatList, this.localFctList, mcMat);
            // Modal, so the data window is closed before Dispose is called.
            _ = win01.ShowDialog();
            win01.Dispose();
          }
        }
      }
      catch (Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                        "Message: [" + exc.Message + "]\r\n",
                        "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }


    /// <summary>
    /// Alle Eingaben des Dialoges ein- bzw. ausschalten.
    /// </summary>
    /// <param name="isEn">Flag, ob Eingabefelder für den Benutzer möglich sein sollen</param>
    private void dialogIsEnabled(bool isEn)
    {
      // Only the combo box is disabled; other buttons stay active and rely on
      // questionForCancellation instead.
      comboBoxMatrixA.IsEnabled = isEn;

      this.Cursor = isEn ? orgCursor : Cursors.Wait;
      // buttonAction_Click calls this before StartNew, which then reads MCTask.cancellationToken,
      // so the new task gets the token set up here.
      MCTask.resetCtsAndToken();
    }


    /// <summary>
    /// Abfragen, ob der Worker-Prozess abgebrochen werden soll.
    /// </summary>
    /// <returns>true= Prozess soll abgebrochen werden, false= nein</returns>
    private bool questionForCancellation()
    {
      bool stop = MCTask.questionForCancellation(actionWorker_Task);
      return stop;
    }


    /// <summary>
    /// Order matters: validation first, then old results are cleared and view buttons hidden, then
    /// the symbolic/numeric cross-check, and only then is the dialog disabled and the task started.
    /// An early return before dialogIsEnabled(false) leaves the dialog fully usable.
    /// </summary>
    private void buttonAction_Click(object sender, RoutedEventArgs e)
    { 
      try
      {
        if (questionForCancellation()) return;

        if (!getDataItem(out MCObjPassed mcObjPassed))
        {
          return;
        }

        // Ausgabefelder der Werte löschen
        labelDetPValue.Content = string.Empty;
        labelDetAValue.Content = string.Empty;
        labelDetLValue.Content = string.Empty;
        labelDetRValue.Content = string.Empty;

        // Buttons zum Anzeigen vorübergehend eliminieren
        buttonViewMatrixP.Visibility = Visibility.Hidden;
        buttonViewMatrixL.Visibility = Visibility.Hidden;
        buttonViewMatrixR.Visibility = Visibility.Hidden;

        // Prüfung der abhängigen, symbolischen Ausdrücke, sofern welche vorhanden sind
        MCExpressionEval exprEval = new MCExpressionEval(this.localScalarList, this.localMatList, this.localFctList);
        if (mcObjPassed.mcMatA != null)
        {
          // A failed cross-check returns after outputs were cleared but before the dialog is
          // disabled, so no worker runs.
          if (!MCVarious.symbolicNumericGegencheck(exprEval, mcObjPassed.mcMatA))
            return;
        }

        dialogIsEnabled(false);

        // Berechnung als Worker-Task ausführen
        actionWorker_Task = Task.Factory.StartNew(() => actionWorker(mcObjPassed), MCTask.cancellationToken);
      }
      catch
      {
        // Re-enables the dialog in case the exception came after dialogIsEnabled(false) had
        // already disabled it.
        dialogIsEnabled(true);
        MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
      }
    }


    /// <summary>
    /// Delegate-Objekt, um nach Worker-Prozess im Thread zu prüfen
    /// </summary>
    /// <param name="objPassed">Übergebenes Objket vom Worker-Prozess</param>
    private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);


    /// <summary>
    /// Dialog nach Worker-Prozess im Thread aktualisieren 
    /// </summary>
    /// <param name="mcObjPassed">Übergebenes Objket vom Worker-Prozess</param>
    private void showActionWorkerResult(MCObjPassed mcObjPassed)
    {
      try
      {
        dialogIsEnabled(true);

        // Optionen-Element besorgen
        MCOptions mcOption = MCOptions.getMainOptionElement();

        // Nachberechnung 
        MCMat.MCMatError resVal = mcObjPassed.rc;
        if (resVal == MCMat.MCMatError.OK)
        {
          // localMatList updaten bzw. aktualisieren
          // ggf. erzeugte neue result.vec-Element übernehmen
          if (this.localMatList.Find((x) => string.Compare(x.name, mcObjPassed.mcMatP.name) == 0) == null)
          {
            this.localMatList.Add(mcObjPassed.mcMatP);
          }

          // ggf. erzeugte neue result.vec-Element übernehmen
          if (this.localMatList.Find((x) => string.Compare(x.name, mcObjPassed.mcMatL.name) == 0) == null)
          {
            this.localMatList.Add(mcObjPassed.mcMatL);
          }

          // ggf. erzeugte neue result.vec-Element übernehmen
          if (this.localMatList.Find((x) => string.Compare(x.name, mcObjPassed.mcMatR.name) == 0) == null)
          {
            this.localMatList.Add(mcObjPassed.mcMatR);
          }

          // ggf. erzeugtes Element zu det_A übernehmen
          if (mcObjPassed.detA.name.Length > 0 && 
              this.localScalarList.Find((x) => string.Compare(x.name, mcObjPassed.detA.name) == 0) == null)
          {
            this.localScalarList.Add(mcObjPassed.detA);
          }

          labelDetPValue.Content = mcObjPassed.detP.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
          labelDetAValue.Content = mcObjPassed.detA.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
          labelDetLValue.Content = mcObjPassed.detL.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
          labelDetRValue.Content = mcObjPassed.detR.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);

          // Buttons zum Anzeigen der Matrix-P/L/R sichtbar machen
          buttonViewMatrixP.Visibility = Visibility.Visible;
          buttonViewMatrixL.Visibility = Visibility.Visible;
          buttonViewMatrixR.Visibility = Visibility.Visible;
        }
        else if(resVal == MCMat.MCMatError.EXCEPTION)
        {
          // Exception
          MessageBox.Show("Exception aufgetreten!\r\n\n" +
                          "rc = [" + resVal.ToString() + "]\r\n[" + 
                          mcObjPassed.excStr + "]",
                          "Fehler");
        }
        else
        {
          MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\n" +
                          "rc = [" + resVal.ToString() + "]\r\n" + 
                          mcObjPassed.excStr,
                          "Fehler aufgetreten!");

          // Ausgabefelder der Werte löschen
          labelDetPValue.Content = string.Empty;
          labelDetAValue.Content = string.Empty;
          labelDetLValue.Content = string.Empty;
          labelDetRValue.Content = string.Empty;

          // Buttons zum Anzeigen der Matrix-P/L/R ausblenden
          buttonViewMatrixP.Visibility = Visibility.Hidden;
          buttonViewMatrixL.Visibility = Visibility.Hidden;
          buttonViewMatrixR.Visibility = Visibility.Hidden;

          // On a singularity the determinant of A is still shown, while the P/L/R results and
          // their view buttons stay hidden.
          if (resVal == MCMat.MCMatError.ERROR_SINGULARITY)
          {
            labelDetAValue.Content = mcObjPassed.detA.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
          }
        }
      }
      catch (Exception exc)
      {
        MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + exc.Message + "]",
                        "Fehler");
      }
    }


    /// <summary>
    /// Worker-Prozess (1 mal für ganze Startaktion)
    /// </summary>
    /// <param name="obj_para">Übergabeparameter, die im calc-Dialog eingagegeben worden sind</param>
    private void actionWorker(object obj_para)
    {
      // Aufruf-Parameter passend machen
      MCObjPassed inMCObjPassed = (MCObjPassed)obj_para;
      try
      {
        // Optionen-Element besorgen
        MCOptions mcOption = MCOptions.getMainOptionElement();

        // Nachberechnung 
        inMCObjPassed.rc = MCMat.LU_Factorization(inMCObjPassed.mcMatP, inMCObjPassed.mcMatA, inMCObjPassed.mcMatL, inMCObjPassed.mcMatR,
                                                  inMCObjPassed.detP, inMCObjPassed.detA, inMCObjPassed.detL, inMCObjPassed.detR,
                                                  mcOption.toleranceForSolver);

        // Any non-OK code gets a generic message here; showActionWorkerResult prints it together
        // with the code.
        if (inMCObjPassed.rc != MCMat.MCMatError.OK)
        {
          inMCObjPassed.excStr = "Die LR-Zerlegung konnte nicht berechnet werden!";
        }
      }
      catch (Exception exc)
      {
        inMCObjPassed.excStr = exc.Message;
        // Cancellation is told apart from other exceptions so that it is reported as USER_CANCELED
        // rather than EXCEPTION.
        if (MCTask.isOperationCanceledException(exc))
        {
          inMCObjPassed.rc = MCMat.MCMatError.USER_CANCELED;
        }
        else
        {
          inMCObjPassed.rc = MCMat.MCMatError.EXCEPTION;
        }
      }

      // Den Dialog wieder mit "Leben" füllen
      this.Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), inMCObjPassed);
    }


    #endregion // Action Procedure


    #region Finish Dialog


    /// <summary>
    /// Clearing the working lists discards every edit; the caller's lists were never touched.
    /// </summary>
    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) return;

        this.localScalarList.Clear();
        this.localMatList.Clear();
        this.localFctList.Clear();

        this.Close();
      }
      catch (Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                        "Message: [" + exc.Message + "]\r\n",
                        "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }


    /// <summary>
    /// Replaces the caller's list contents in place with the working entries, including any new P,
    /// L, R and determinant objects, then empties the working lists and closes with DialogResult
    /// true.
    /// </summary>
    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) return;

        this.pOrgScalarList.Clear();
        this.pOrgMatList.Clear();
        this.pOrgFctList.Clear();

        foreach (MCScalar mcScalar in this.localScalarList)
        {
          this.pOrgScalarList.Add(mcScalar);
        }
        foreach (MCMat mcMat in this.localMatList)
        {
          this.pOrgMatList.Add(mcMat);
        }
        foreach (MCFct mcFct in this.localFctList)
        {
          this.pOrgFctList.Add(mcFct);
        }

        this.localScalarList.Clear();
        this.localMatList.Clear();
        this.localFctList.Clear();

        DialogResult = true;
        this.Close();
      }
      catch (Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                        "Message: [" + exc.Message + "]\r\n",
                        "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }


    #endregion // Finish Dialog


    #region Help System


    /// <summary>
    /// F1 opens the help file at a keyword entry; Escape reuses the Cancel handler, which does not
    /// read its event arguments, so passing null is fine there.
    /// </summary>
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "LR-Zerlegung einer Matrix");
      }
      else if (e.Key == Key.Escape)
      {
        // Eingabedialog schliessen
        buttonCancel_Click(sender, null);
      }
    }


    #endregion // Help System


    #region Win-Events


    /// <summary>
    /// Cancels the close while questionForCancellation reports that the worker should keep running,
    /// so a running task does not lose its dialog.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      try
      {
        // Prüfen, ob Worker-Prozess noch läuft
        if (questionForCancellation()) e.Cancel = true;
      }
      catch (Exception exc)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                        "Message: [" + exc.Message + "]\r\n",
                        "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }


    #endregion // Win-Events
  }
}
