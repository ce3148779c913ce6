/*
 * Implements a dialog that assigns an existing matrix to a new or existing name. The constructor
 * fills private working lists from the caller's scalar, matrix and function lists with the results
 * of getCopy, and every edit goes to these working lists, including edits made in the
 * matrix-definition dialog opened by double-click. Selecting in the combo box sets mcMatA. The
 * action button builds a matrix from mcMatA under the entered name and stores it in the working
 * list. Only OK writes the working contents back into the caller's list objects; Cancel or Escape
 * discards them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelvaVel
{
  /// <summary>
  /// Interaction logic for MCWindowOpMatrixEquals.xaml
  /// </summary>
  public partial class MCWindowOpMatrixEquals : Window
  {
    /// <summary>
    /// Caller's lists, kept by reference so buttonOk_Click can replace their contents in place;
    /// they are not touched before then.
    /// </summary>
    List<MCScalar> pOrgScalarList;
    List<MCMat> pOrgMatList;
    List<MCFct> pOrgFctList;

    /// <summary>
    /// Working lists handed to sub-dialogs and validation; they are separate List instances, so
    /// adding or removing entries never changes the caller's lists before OK.
    /// </summary>
    List<MCScalar> localScalarList;
    List<MCMat> localMatList;
    List<MCFct> localFctList;

    /// <summary>
    /// Source matrix of the assignment, looked up from the combo box selection; while it is null
    /// buttonAction_Click does nothing.
    /// </summary>
    MCMat mcMatA;

    public MCWindowOpMatrixEquals(List<MCScalar> pOSL,
                                  List<MCMat> pOML, List<MCFct> pOFL,
                                  MCMat selectedMat=null)
    {
      InitializeComponent();

      Uri uri = new Uri("pack://application:,,,/MCAna_Icon09.png",
                        UriKind.RelativeOrAbsolute);
      this.Icon = BitmapFrame.Create(uri);

      pOrgFctList = pOFL;
      pOrgMatList = pOML;
      pOrgScalarList = pOSL;

      localScalarList = new List<MCScalar>();
      localMatList = new List<MCMat>();
      localFctList = new List<MCFct>();

      mcMatA = null;

      // Each original list may be null; its working list then just stays empty.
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
      textBoxName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
      textBoxName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);

      updateComboBoxMatrix();
      // Setting the selection raises comboBoxMatrix_SelectionChanged, which sets mcMatA; without a
      // preselected matrix the first entry is chosen, and with an empty list mcMatA stays null.
      if (selectedMat != null)
      { comboBoxMatrix.SelectedItem = selectedMat.name; }
      else
      {
        if (localMatList.Count > 0)
        { comboBoxMatrix.SelectedIndex = 0; }
      }
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void updateComboBoxMatrix()
    {
      // Items are plain name strings, so the selection is remembered by name and restored after
      // the rebuild; a matching string reselects that entry, and the selection handler then looks
      // mcMatA up again in the current list.
      string selectedItem = comboBoxMatrix.SelectedItem?.ToString() ?? string.Empty;
      comboBoxMatrix.Items.Clear();
      foreach (MCMat mat in localMatList)
      {
        comboBoxMatrix.Items.Add(mat.name);
      }
      comboBoxMatrix.SelectedItem = selectedItem;
    }


    private void comboBoxMatrix_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        string matrix;
        matrix = (comboBoxMatrix.SelectedItem != null) ? comboBoxMatrix.SelectedItem.ToString()
                                                       : string.Empty;
        // The definition dialog receives the working lists and the selected name and may change
        // them; the combo box is rebuilt only if the dialog returns true.
        MCWindowDefMatrix pwm = new MCWindowDefMatrix(localScalarList,
                                                      localMatList, localFctList,
                                                      matrix);
        if (pwm.ShowDialog() == true)
        { updateComboBoxMatrix(); }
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
        // Names are compared case-sensitively by string.Compare; Find yields null when no matrix
        // has this name, which makes buttonAction_Click return at once.
        mcMatA = localMatList.Find(x => string.Compare(x.name, name) == 0);
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" +
                        "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!",
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private bool validationCheck(MCMat mcMat)
    {
      string errStr = string.Empty;
      bool rc = true;

      // Only KEYWORDS is passed as the forbidden-name set; isValidName fills errStr, which is
      // shown to the user before false is returned.
      if (MCExpression.isValidName(mcMat.name, ref errStr, null,
                (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
      {
        MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + errStr, "Fehler");
        rc = false;
      }
      return rc;
    }

    private MCMat getDataItem()
    {
      // The returned matrix carries only the prepared name from the text box; it is used for
      // validation and lookup, not as data.
      return new MCMat()
      {
        name = MCExpression.getPreparedNameString(textBoxName.Text)
      };
    }

    private void buttonViewMatrix_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        MCMat tmpMatItem = getDataItem();
        if (validationCheck(tmpMatItem))
        {
          // Shows the matrix whose name is typed in the name box, not the combo selection; nothing
          // opens if no matrix has that name yet.
          MCMat mcMatView = localMatList.Find(x => string.Compare(x.name, tmpMatItem.name) == 0);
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

    private void buttonAction_Click(object sender, RoutedEventArgs e)
    {
      if (mcMatA == null) { return; }

      Cursor currCursor = this.Cursor;
      this.Cursor = Cursors.Wait;
      try
      {
        MCMat pReadItm = getDataItem();
        if (validationCheck(pReadItm) == true)
        {
          // Builds the assigned matrix from mcMatA and renames it; for example, with A selected
          // and B typed, cp is a matrix built from A and named B.
          MCMat cp = new MCMat(mcMatA);
          cp.name = pReadItm.name;
          // MCVarious.validationCheck tests cp against all three working lists before it is
          // stored.
          if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, cp) == true)
          {
            MCMat mcMat = localMatList.Find(x => string.Compare(x.name, cp.name) == 0);
            // An existing matrix with the same name keeps its object and receives cp's contents
            // through copyTo, so references to it remain valid; otherwise cp is appended and its
            // name is added to the combo box without a full rebuild.
            if (mcMat != null) { cp.copyTo(mcMat); }
            else
            {
              localMatList.Add(cp);
              comboBoxMatrix.Items.Add(cp.name);
            }
          }
        }
      }
      catch (Exception)
      {
        MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
      }
      // Restored outside the try block so the wait cursor is reset even after a caught exception.
      this.Cursor = currCursor;
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        mcMatA = null;
        // Only the working lists are cleared. DialogResult is not set, so ShowDialog reports no
        // success and the caller's lists keep their old contents.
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
        // The caller's lists are emptied and refilled with the working items, so the caller sees
        // the result through the same list objects it passed in.
        pOrgScalarList.Clear();
        pOrgMatList.Clear();
        pOrgFctList.Clear();

        foreach (MCScalar sc in localScalarList)
        { pOrgScalarList.Add(sc); }
        foreach (MCMat mc in localMatList)
        { pOrgMatList.Add(mc); }
        foreach (MCFct fc in localFctList)
        { pOrgFctList.Add(fc); }

        // Clearing the working lists afterwards only drops their references; the items stay in the
        // caller's lists.
        localScalarList.Clear();
        localMatList.Clear();
        localFctList.Clear();

        // DialogResult true makes the caller's ShowDialog return true.
        this.DialogResult = true;

        mcMatA = null;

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
        // F1 opens the help file at the keyword index entry for this dialog; Escape behaves like
        // the Cancel button.
        System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm",
                                           System.Windows.Forms.HelpNavigator.KeywordIndex,
                                           "Zuweisen einer Matrix");
      }
      else if (e.Key == Key.Escape)
      { buttonCancel_Click(sender, null); }
    }
  }
}
