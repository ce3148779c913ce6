/*
 * Shows an editable overview of scalars in a WPF dialog. The constructor copies the caller's
 * scalar, matrix, function and VA lists into local lists, and every edit, drop import and value
 * update works on those local lists. buttonOk_Click then refills the caller's list objects from
 * them, while Cancel or Escape discards them. updateWindowDataGrid rebuilds the grid from a fixed
 * set of internal rows plus the local scalars, filtered by the type check boxes. A value update
 * runs as a background Task whose result returns to the UI thread through Dispatcher.Invoke, and
 * most handlers first call questionForCancellation and stop when it returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace SelvaVel
{
  public partial class MCWindowDefScalarOverview : Window
  {

    /// <summary>
    /// The caller's lists, kept so buttonOk_Click can clear and refill these same objects; a null
    /// list here is skipped when copying.
    /// </summary>
    private List<MCScalar> pOrgScalarList;
    private List<MCMat>    pOrgMatList;
    private List<MCFct>    pOrgFctList;
    private List<VAElement> pOrgVAList;

    /// <summary>
    /// Working lists that every handler edits; the caller's lists only see these contents after OK.
    /// </summary>
    private List<MCScalar> localScalarList; 
    private List<MCMat>    localMatList;
    private List<MCFct>    localFctList;
    private List<VAElement> localVAList;
    
    /// <summary>
    /// Read-only rows for built-in names, built in Window_Loaded and always placed first in the
    /// grid.
    /// </summary>
    private MCRowElement[] internalScalarRowElementsArray;
    /// <summary>
    /// Count of internal rows at the top of the current grid, either zero or the full array length;
    /// drag start uses it to refuse those rows.
    /// </summary>
    private int nrOfInternalScalarsShown;

    /// <summary>
    /// Captured before InitializeComponent so dialogIsEnabled(true) can restore it after the wait
    /// cursor.
    /// </summary>
    private Cursor orgCursor;
    /// <summary>
    /// Set when a value update starts; questionForCancellation passes it on, so handlers can see
    /// whether an update is still running.
    /// </summary>
    private Task valueUpdateActionWorker_Task;

    /// <summary>
    /// Static handle to the grid so the value converters at the end, which have no window
    /// reference, can look up row positions.
    /// </summary>
    public static DataGrid st_dataGridMCScalars;



    public MCWindowDefScalarOverview(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, List<VAElement> pOVAL)
    {
      pOrgScalarList = pOSL;
      pOrgMatList    = pOML;
      pOrgFctList    = pOFL;
      pOrgVAList     = pOVAL;

      localScalarList = new List<MCScalar>();
      localMatList    = new List<MCMat>();
      localFctList    = new List<MCFct>();
      localVAList     = new List<VAElement>();

      valueUpdateActionWorker_Task = null;

      orgCursor = Cursor;
      //  WPF (InitializeComponent)  --------------
      InitializeComponent();
      Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
      Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
      //  WPF (InitializeComponent) - End --------



      st_dataGridMCScalars = dataGridMCScalars;


      {
        if (pOrgFctList != null)
        {
          foreach (MCFct fct in pOrgFctList)
          {
            // Each element goes through getCopy into the local lists; the dialog edits only the
            // local lists until OK writes them back.
            localFctList.Add(fct.getCopy());
          }
        }
        if (pOrgMatList != null)
        {
          foreach (MCMat mat in pOrgMatList)
          {
            localMatList.Add(mat.getCopy());
          }
        }
        if (pOrgScalarList != null)
        {
          foreach (MCScalar scalar in pOrgScalarList)
          {
            localScalarList.Add(scalar.getCopy());
          }
        }
        if (pOrgVAList != null)
        {
          foreach (VAElement vaEle in pOrgVAList)
          {
            localVAList.Add(vaEle.getCopy());
          }
        }
      }
    }
    // Ende Konstruktor
    // ----------------



    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Yields the format "G24", which allows up to 24 significant digits for pi and e.
        string strFormat = "G" + 24.ToString();
        internalScalarRowElementsArray = new MCRowElement[]
          {
            new MCRowElement("pi, π",               MCExpression.getValueString(Math.PI,strFormat),            string.Empty, MCRowElement.MCType.INTERNAL),
            new MCRowElement("e",                   MCExpression.getValueString(Math.E,strFormat),             string.Empty, MCRowElement.MCType.INTERNAL),
            new MCRowElement("i, j",               "i * i = -1",                                                string.Empty, MCRowElement.MCType.INTERNAL),
            new MCRowElement("inf, "+MCExpression.mcInf_SysStr,   double.PositiveInfinity.ToString(),           string.Empty, MCRowElement.MCType.INTERNAL),
            new MCRowElement("Ceu",                 MCExpression.getValueString(0.5772156649015329,strFormat), string.Empty, MCRowElement.MCType.INTERNAL)
          };

        // Runs here rather than in the constructor because the internal row array only exists from
        // this point.
        updateWindowDataGrid();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
    // Ende Window_Loaded
    // ------------------


    private void updateWindowDataGrid()
    {
      // Checked handlers can fire while the XAML is still loading, before every named check box is
      // assigned, so the rebuild is skipped until all five exist.
      if (checkBoxConst == null || checkBoxVar == null || checkBoxInter == null || checkBoxRawNr == null || checkBoxDrafts == null)
      { return; }


      MCRowElement dgRowSelectedItem = null;
      {
        // The selection is remembered by name, because ItemsSource is replaced below and the old
        // row objects disappear.
        string selectedName = ((MCRowElement)dataGridMCScalars.SelectedItem)?.name ?? string.Empty;
        

        MCOptions.getMainOptionElement();
        List<MCRowElement> mclist = new List<MCRowElement>();
        nrOfInternalScalarsShown = 0;


        // The internal rows follow the constants box. With it unchecked, both they and CONSTANT
        // scalars are hidden and nrOfInternalScalarsShown stays 0.
        if (checkBoxConst.IsChecked == true && internalScalarRowElementsArray != null)
        {
          foreach (MCRowElement stuff in internalScalarRowElementsArray)
          {
            mclist.Add(stuff);
          }
          nrOfInternalScalarsShown = internalScalarRowElementsArray.Length;
        }

        foreach (MCScalar scalar in localScalarList)
        {
          // A type is hidden only when its box is explicitly false, so an indeterminate (null) box
          // still shows that type.
          if (scalar.scalarType == MCScalar.MCScalarType.CONSTANT && checkBoxConst.IsChecked == false) { continue; }
          if (scalar.scalarType == MCScalar.MCScalarType.VARIABLE && checkBoxVar.IsChecked == false) { continue; }
          if (scalar.scalarType == MCScalar.MCScalarType.INTERMEDIATE && checkBoxInter.IsChecked == false) { continue; }
          if (scalar.scalarType == MCScalar.MCScalarType.RAW_NUMBER && checkBoxRawNr.IsChecked == false) { continue; }
          if (scalar.scalarType == MCScalar.MCScalarType.DRAFT && checkBoxDrafts.IsChecked == false) { continue; }

          // The symbolic text is bounded by maxSymbolicStrLength, and the rows are tagged
          // USER_DEFINED so the colour converter leaves them white.
          MCRowElement mcElem = new MCRowElement(scalar.name, scalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false), MCExpression.limitedOnEPSL(scalar.str_value, maxSymbolicStrLength), MCRowElement.MCType.USER_DEFINED);

          mclist.Add(mcElem);
          // Only user-defined rows can be reselected; a previously selected internal row ends up
          // unselected.
          if (string.Compare(selectedName, mcElem.name) == 0)
          {            
            dgRowSelectedItem = mcElem;
          }
        }

        dataGridMCScalars.ItemsSource = mclist;
      }
      // Null when no match was found, which clears the selection.
      dataGridMCScalars.SelectedItem = dgRowSelectedItem;
    }

    
    private void dataGridMCScalars_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // A double-click opens the same editing dialog as the Add button, prefilled with the clicked
      // row's name.
      buttonAdd_Click(sender, e);
    }

    private void checkBoxScalarType_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) { return; }

        updateWindowDataGrid();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }
    private void buttonAdd_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) { return; }

        string scalarName = ((MCRowElement)dataGridMCScalars.SelectedItem)?.name ?? string.Empty;

        // An empty name is passed when no row is selected. The dialog gets the local lists, so its
        // changes stay local until OK.
        MCWindowDefScalar win = new MCWindowDefScalar(localScalarList, localMatList, localFctList, scalarName);
        win.ShowDialog();

        // Refreshed after the modal dialog closes, so the grid matches the lists as they now
        // stand.
        updateWindowDataGrid();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private void buttonDelete_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) { return; }

        deleteSelectedItem();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private void deleteSelectedItem()
    {
      int index = dataGridMCScalars.SelectedIndex;

      if (index != -1)
      {
        // The probe object carries only the name, so Remove finds an entry only if MCScalar
        // equality matches on the name.
        MCScalar mcScalar = new MCScalar();
        mcScalar.name = ((MCRowElement)dataGridMCScalars.SelectedItem)?.name ?? string.Empty;          
        localScalarList.Remove(mcScalar);

        updateWindowDataGrid();

        // Keeps the cursor at the same position, clamped to the new last row. Deleting index 3 of
        // 4 rows gives min(3, 2) = 2, and on an empty grid -1 clears the selection.
        dataGridMCScalars.SelectedIndex = Math.Min(index, dataGridMCScalars.Items.Count - 1);
        // Keeps the current-cell item in step with the new selection so keyboard navigation
        // continues from it.
        dataGridMCScalars.CurrentItem = dataGridMCScalars.SelectedItem;
      }
    }

    private void dataGridMCScalars_KeyDown(object sender, KeyEventArgs e)
    {
      try
      { 
        // This handler is wired to both KeyDown and PreviewKeyDown. Skipping repeats stops a held
        // key from deleting row after row, and marking the press handled keeps the KeyDown that
        // follows the PreviewKeyDown from deleting a second row.
        if (e.Key == Key.Delete && !e.IsRepeat) 
        {
          if (questionForCancellation()) { return; }

          deleteSelectedItem(); 
          e.Handled = true;
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + ex.Message, "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private void dialogIsEnabled(bool isEn)
    { 
      // False shows the wait cursor while an update runs, and true restores the saved cursor. The
      // token reset happens on both transitions.
      this.Cursor = isEn ? orgCursor : Cursors.Wait;

      MCTask.resetCtsAndToken();
    }

    /// <summary>
    /// Callers treat true as "do not proceed", which blocks edits while
    /// valueUpdateActionWorker_Task is still busy.
    /// </summary>
    private bool questionForCancellation()
    {
      string strLi = "Angewählter Vorgang nicht möglich! Werte-Update der Skalare und Matrizen dauert noch an!\r\n" +
                     "\r\n" +
                     "Soll das Update abgebrochen werden?";

      return MCTask.questionForCancellation(valueUpdateActionWorker_Task, strLi);
    }

    
    private void buttonValueUpdate_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) { return; }

        // Bundles the four local lists, so the background update works on the same objects the
        // grid shows.
        MCVarious.MCValueUpdateObjPassed mcObjPassed = new MCVarious.MCValueUpdateObjPassed();
        mcObjPassed.mcScalarList = localScalarList;
        mcObjPassed.mcMatList    = localMatList;
        mcObjPassed.mcFctList    = localFctList;
        mcObjPassed.mcVAElementList = localVAList;

        // Switched to the wait state before the Task starts; showValueUpdateActionWorkerResult
        // switches back.
        dialogIsEnabled(false);

        // The Task is stored before the handler returns, so later clicks reach
        // questionForCancellation with it. It receives MCTask's current cancellation token.
        valueUpdateActionWorker_Task = Task.Factory.StartNew(() => valueUpdateActionWorker(mcObjPassed), MCTask.cancellationToken);
      }
      catch { dialogIsEnabled(true); MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler"); }
    }

    /// <summary>
    /// Signature used with Dispatcher.Invoke to hand the result object back to the UI thread.
    /// </summary>
    private delegate void showUpdateActionWorkerResultDelegate(MCVarious.MCValueUpdateObjPassed objPassed);
    private void showValueUpdateActionWorkerResult(MCVarious.MCValueUpdateObjPassed mcObjPassed)
    {
      try
      {
        // Runs on the UI thread through Dispatcher.Invoke, and restores the cursor before any
        // message box appears.
        dialogIsEnabled(true);

        MCVarious.MCValueUpdateObjPassed.RCCode rc = mcObjPassed.rc;

        if (rc == MCVarious.MCValueUpdateObjPassed.RCCode.EXCEPTION)
        {
          MessageBox.Show("Exception im Werte-Update aufgetreten!\r\nrc=[" + rc.ToString() + "]\r\n" + mcObjPassed.excStr,
                          "Fehler");
        }
        else if (rc == 0)
        {
          // An rc equal to zero carries a message in excStr that is shown as plain information.
          MessageBox.Show(mcObjPassed.excStr, "Nachricht:", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else if (rc == MCVarious.MCValueUpdateObjPassed.RCCode.CANCELLED_BY_USER)
        {
          MessageBox.Show("Fehler im Werte-Update aufgetreten!\r\n\nrc=[" + rc.ToString() + "]\r\n",
                          "Fehler", MessageBoxButton.OKCancel);
        }
        else
        {
          MessageBox.Show("Fehler im Werte-Update aufgetreten!\r\nrc=[" + rc.ToString() + "]\r\n" + mcObjPassed.excStr,
                          "Fehler", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
        }

        // The grid is rebuilt in every branch, so any values the update did write appear even
        // after an error.
        updateWindowDataGrid();
      }
      catch (Exception ex) { MessageBox.Show("Unbekannte unerwartete Exception!\r\n\n" + ex.Message, "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
    }

    private void valueUpdateActionWorker(object obj_para)
    {
      MCVarious.MCValueUpdateObjPassed mcObjPassed = (MCVarious.MCValueUpdateObjPassed)obj_para;

      try
      {
        // Runs on a pool thread. Any exception is turned into rc and excStr instead of escaping
        // the Task.
        MCVarious.valueUpdate(mcObjPassed);
      }
      catch(Exception ex)
      {
        mcObjPassed.excStr = "Unerwartete Exception:\r\n\n" + ex.Message;
        // Exceptions that MCTask recognises as cancellation are reported as CANCELLED_BY_USER, and
        // all others as EXCEPTION.
        mcObjPassed.rc = MCTask.isOperationCanceledException(ex) ? MCVarious.MCValueUpdateObjPassed.RCCode.CANCELLED_BY_USER :
                                                                   MCVarious.MCValueUpdateObjPassed.RCCode.EXCEPTION;
      }

      // Blocks the worker until the UI thread has shown the result, so the Task is not finished
      // while the dialog still reports it.
      Dispatcher.Invoke(new showUpdateActionWorkerResultDelegate(showValueUpdateActionWorkerResult), mcObjPassed);
    }


    private void dataGridMCScalars_MouseDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Only a fresh left-button press starts a drag.
        if (e.ChangedButton != MouseButton.Left) { return; }
        if (e.LeftButton != MouseButtonState.Pressed) { return; }
        if (questionForCancellation()) { return; }

        {
          // The sender is a row header whose DataContext is the row's MCRowElement; its position
          // in Items determines whether it is internal.
          int idx = dataGridMCScalars.Items.IndexOf(((DataGridRowHeader)sender).DataContext);

          // Internal rows sit at the top, so with 5 shown, indices 0 to 4 are refused. An item not
          // found gives -1 and is refused as well.
          if (idx < nrOfInternalScalarsShown || idx >= dataGridMCScalars.Items.Count) { return; }     // internals should not be moved
          dataGridMCScalars.SelectedItem = ((DataGridRowHeader)sender).DataContext;
        }

        string scalarName = ((MCRowElement)((DataGridRowHeader)sender).DataContext).name;

        // The scalar object itself from the local list is placed in the drag model, looked up by
        // exact name.
        MCScalar mcScalar = localScalarList.Find(x => string.Compare(x.name, scalarName) == 0);
        if (mcScalar == null)
        {
          return;
        }

        MCAnaModel anaModel = new MCAnaModel();
        anaModel.mcScalarList.Add(mcScalar);

        MainWindow.dragMCAnaModel((DataGridRowHeader)sender, anaModel);

        // Marks the press handled, so the row-header press that started the drag is not passed on
        // to other handlers.
        e.Handled = true;
      }
      catch (Exception ex)
      { 
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }


    /// <summary>
    /// Limit passed with each scalar's symbolic string to MCExpression.limitedOnEPSL for the grid's
    /// text column.
    /// </summary>
    private const int maxSymbolicStrLength = 32;

    private void dataGridMCScalars_DragOver(object sender, DragEventArgs e)
    {
      try
      {
        // Starts from no effect, so an early return while an update is running refuses the drop.
        e.Effects = DragDropEffects.None;

        if (questionForCancellation()) { e.Handled = true; return; }

        MainWindow.dragOver(this, e);
      }
      catch (Exception ex) { MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + ex.Message, "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
    }

    private void dataGridMCScalars_Drop(object sender, DragEventArgs e)
    {
      try
      {
        // Only file drops are handled. Other data yields null here and the drop is ignored.
        string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop, true);
        if (fileNames == null || fileNames.Length == 0) { return; }

        MCAnaModel anaModel;
        // Only the first dropped file is loaded; any further files are ignored.
        if (MainWindow.dragAndDrop_FileLoad(fileNames[0], out anaModel) == false) { return; }

        int nrOfSuccesses = 0;

        if (anaModel.hasConstants() == false)
        {
          MessageBox.Show("Hierher können nur Skalare gezogen werden!", "Hinweis",
                          MessageBoxButton.OKCancel, MessageBoxImage.Warning);
          return;
        }

        foreach (MCScalar mcScalar in anaModel.mcScalarList)
        {
          // Each scalar is checked on its own against the current local lists, so some can be
          // accepted while others are skipped.
          if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcScalar))
          {
            // A same-named scalar is overwritten in place through copyTo, which keeps one entry
            // per name; otherwise the dropped object is appended.
            MCScalar target = localScalarList.Find(x => string.Compare(x.name, mcScalar.name) == 0);
            if (target != null)
            { 
              mcScalar.copyTo(target); 
            }
            else
            {
              localScalarList.Add(mcScalar);
            }

            // Matrices and functions with the scalar's name are removed through name-only probe
            // objects, so the name then belongs to the scalar.
            localMatList.Remove(new MCMat(mcScalar.name));
            localFctList.Remove(new MCFct(mcScalar.name));

            ++nrOfSuccesses;
          }
        }

        // The grid is rebuilt only if at least one scalar was accepted.
        if (nrOfSuccesses > 0)
        { updateWindowDataGrid(); }
      }
      catch (Exception ex)
      { 
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\r\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
}

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) { return; }

        // Only the local lists are cleared; the caller's lists keep their original contents.
        localScalarList.Clear();
        localMatList.Clear();
        localFctList.Clear();
        localVAList.Clear();
        this.Close();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (questionForCancellation()) { return; }

        // write back to ctrlArrays
        pOrgScalarList.Clear();
        foreach (MCScalar scalar in localScalarList)
        {
          pOrgScalarList.Add(scalar);
        }
        pOrgMatList.Clear();
        foreach (MCMat mat in localMatList)
        {
          pOrgMatList.Add(mat);
        }
        pOrgFctList.Clear();
        foreach (MCFct fct in localFctList)
        {
          pOrgFctList.Add(fct);
        }
        pOrgVAList.Clear();
        foreach (VAElement vaEle in localVAList)
        {
          pOrgVAList.Add(vaEle);
        }
              
        localScalarList.Clear();
        localMatList.Clear();
        localFctList.Clear();
        localVAList.Clear();

        // Setting DialogResult to true tells a ShowDialog caller that the write-back happened.
        DialogResult = true;
        this.Close();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
      }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        // Opens the help file at the keyword index entry for this dialog.
        System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Skalare definieren");
      }
      else if (e.Key == Key.Escape)
      {
        // Escape goes through the cancel path, including the running-update check. Null is passed
        // as the event args, which buttonCancel_Click does not use.
        buttonCancel_Click(sender, null);
      }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // After this the index converter's lookup throws and it falls back to "xx.  ".
      st_dataGridMCScalars = null; // only for garbage collection
    }



    /// <summary>
    /// One grid row: name, displayed value text, symbolic text, and whether it is an internal row
    /// or a user-defined one.
    /// </summary>
    public class MCRowElement
    {
      public string name { get; set; }
      public string num { get; set; }
      public string str { get; set; }
      public MCType mcType { get; set; }

      public enum MCType { UNDEF, INTERNAL, USER_DEFINED }

      /// <summary>
      /// mcType defaults to UNDEF, but every row built in this window passes INTERNAL or
      /// USER_DEFINED.
      /// </summary>
      public MCRowElement(string na, string nu, string s, MCType mct = MCType.UNDEF) { name = na; num = nu; str = s; mcType = mct; }
    }

  }



  public class ConvertMCScalarItemToIndexOfDataGridRow : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try             
      { 
        // Turns the row's zero-based position into a one-based label: the first item gives "1.  ",
        // and an item not found (-1) gives "0.  ".
        int dRow = (MCWindowDefScalarOverview.st_dataGridMCScalars.Items.IndexOf(value) + 1);

        return dRow.ToString() + ".  ";
      }  
      catch { return "xx.  "; }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // One-way converter; binding back to the source is not supported.
      throw new NotSupportedException();
    }
  }

  public class ConvertMCScalarItemToColorOfDataGridRow : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {        
        // Internal rows are tinted light steel blue and all others are white. A null or
        // non-MCRowElement value throws and falls to the light gray catch branch.
        if (((MCWindowDefScalarOverview.MCRowElement)value).mcType == MCWindowDefScalarOverview.MCRowElement.MCType.INTERNAL) return Brushes.LightSteelBlue;

        return Brushes.White;
      }
      catch { return Brushes.LightGray; }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // One-way converter; binding back to the source is not supported.
      throw new NotSupportedException();
    }
  }
}
