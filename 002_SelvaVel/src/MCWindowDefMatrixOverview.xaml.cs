/*
 * Shows the user's matrices and vectors in a filterable grid and lets the user add, view, copy,
 * delete, drag out and drop in matrices, all on private copies of the scalar, matrix, function and
 * VA lists. The constructor deep-copies the caller's lists with getCopy, every edit works on those
 * copies, and buttonOk_Click writes them back into the caller's list objects while Cancel discards
 * them. A value update runs the copies through MCVarious.valueUpdate on a background Task and
 * reports back through the Dispatcher. Before acting, most handlers call questionForCancellation
 * so nothing touches the lists while that task runs. Two converters number and colour the grid
 * rows, the first through the static grid reference that the window sets while it is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SelvaVel
{
    /// <summary>
    /// Produces the row label for a grid row by finding the item's position in the shared static
    /// grid, so the number always matches the currently filtered list.
    /// </summary>
    public class ConvertMCMatItemToIndexOfDataGridRow : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // IndexOf is zero-based, hence the +1: the third row (index 2) gives "3.  ". An
                // item not found gives -1 and so "0.  ".
                int indexRow = MCWindowDefMatrixOverview.st_dataGridMCMats.Items.IndexOf(value) + 1;
                return indexRow.ToString() + ".  ";
            }
            catch
            {
                // Reached when the lookup throws, for example when st_dataGridMCMats is null
                // because no overview window is open or it has already closed.
                return "xx.  ";
            }
        }

        /// <summary>
        /// Only the forward direction is implemented, so the binding that uses this converter has
        /// to be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Colours a row by its origin: built-in rows (INTERNAL) are light steel blue, user-defined and
    /// undefined rows are white.
    /// </summary>
    public class ConvertMCMatItemToColorOfDataGridRow : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null value or an object that is not an MCRowElement makes this line throw,
                // which falls through to the grey brush.
                return ((MCWindowDefMatrixOverview.MCRowElement)value).mcType == MCWindowDefMatrixOverview.MCRowElement.MCType.INTERNAL ?
                        Brushes.LightSteelBlue : Brushes.White;
            }
            catch
            {
                return Brushes.LightGray;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Interaktionslogik für MCWindowDefMatrixOverview.xaml
    /// </summary>
    public partial class MCWindowDefMatrixOverview : Window
    {
        /// <summary>
        /// References to the caller's lists, not copies; they are only changed in buttonOk_Click,
        /// which empties and refills these same list objects.
        /// </summary>
        private List<MCScalar> pOrgScalarList;   //Originallist
        private List<MCMat> pOrgMatList;         //Originallist 
        private List<MCFct> pOrgFctList;         //Originallist
        private List<VAElement> pOrgVAList;      //Originallist

        /// <summary>
        /// Working copies filled in the constructor; child dialogs, drag and drop, delete and the
        /// value update all operate on these.
        /// </summary>
        private List<MCScalar> localScalarList;  //Lokale Liste
        private List<MCMat> localMatList;        //Lokale Liste
        private List<MCFct> localFctList;        //Lokale Liste
        private List<VAElement> localVAList;     //Lokale Liste

        /// <summary>
        /// One display row of the grid; the grid is bound to these rather than to MCMat so built-in
        /// entries such as E(n) can be shown next to user matrices.
        /// </summary>
        public class MCRowElement
        {
            public enum MCType { UNDEF, INTERNAL, USER_DEFINED }

            public string? name { get; set; }
            public string? dim { get; set; }
            public string? type { get; set; }
            public MCType mcType { get; set; }

            public MCRowElement(string na, string sz, string ti, MCType mct = MCType.UNDEF)
            {
                this.name = na; this.dim = sz; this.type = ti;
                this.mcType = mct;
            }
        }
        /// <summary>
        /// Built-in rows placed ahead of the user matrices; created in Window_Loaded, so it stays
        /// null until the window has loaded.
        /// </summary>
        private MCRowElement[]? internalMatsRowElementsArray = null;
        /// <summary>
        /// Number of built-in rows currently at the top of the grid; dataGridMCMats_MouseDown uses
        /// it to keep those rows from being dragged.
        /// </summary>
        private int nrOfInternalMatsShown = 0;

        /// <summary>
        /// Captured before any wait cursor is set so dialogIsEnabled(true) can restore it.
        /// </summary>
        private Cursor orgCursor;

        /// <summary>
        /// The running value-update task, handed to MCTask.questionForCancellation to decide
        /// whether an action must wait or cancel it.
        /// </summary>
        Task? valueUpdateActionWorker_Task = null;

        /// <summary>
        /// Static so the row-number converter, which has no reference to the window, can reach the
        /// grid; it points to the grid of the most recently constructed window and is cleared in
        /// Window_Closing.
        /// </summary>
        public static DataGrid? st_dataGridMCMats = null;

        /// <summary>
        /// Stores the caller's lists and builds independent working copies, so nothing the user
        /// does changes the caller's data until OK.
        /// </summary>
        public MCWindowDefMatrixOverview(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, List<VAElement> pOVAL)
        {
            this.pOrgScalarList = pOSL;    //Originallist
            this.pOrgMatList = pOML;       //Originallist 
            this.pOrgFctList = pOFL;       //Originallist
            this.pOrgVAList = pOVAL;       //Originallist

            this.localScalarList = new List<MCScalar>();   //Lokale Liste
            this.localMatList = new List<MCMat>();         //Lokale Liste
            this.localFctList = new List<MCFct>();         //Lokale Liste
            this.localVAList = new List<VAElement>();      //Lokale Liste

            // Saved before InitializeComponent so the value reflects the window's default cursor.
            this.orgCursor = this.Cursor;

            InitializeComponent();
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute));

            // Published right after InitializeComponent so the grid exists before any binding
            // calls the converter.
            st_dataGridMCMats = this.dataGridMCMats;

            // A null source list leaves the matching local list empty instead of failing.
            if (pOrgFctList != null)
            {
                foreach (MCFct mcFct in pOrgFctList)
                {
                    this.localFctList.Add(mcFct.getCopy());
                }
            }
            if (pOrgMatList != null)
            {
                foreach (MCMat mcMat in pOrgMatList)
                {
                    this.localMatList.Add(mcMat.getCopy());
                }
            }
            if (pOrgScalarList != null)
            {
                foreach (MCScalar mcScalar in pOrgScalarList)
                {
                    this.localScalarList.Add(mcScalar.getCopy());
                }
            }
            if (pOrgVAList != null)
            {
                foreach (VAElement vaElement in pOrgVAList)
                {
                    this.localVAList.Add(vaElement.getCopy());
                }
            }
        }

        /// <summary>
        /// Creates the built-in rows and fills the grid once the window and its controls are ready.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.internalMatsRowElementsArray = new MCRowElement[]
                {
                    new MCRowElement("E(n)", "(n x n)", "reell", MCRowElement.MCType.INTERNAL),
                };
                this.updateWindowDataGrid();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                            "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Rebuilds the grid rows from localMatList according to the five filter checkboxes and
        /// keeps the previous selection if that matrix is still shown.
        /// </summary>
        private void updateWindowDataGrid()
        {
            // Checkbox events can arrive while the XAML is still being loaded and some named
            // controls are not yet assigned; those early calls do nothing.
            if (this.checkBoxMatrices == null || this.checkBoxVectors == null ||
                this.checkBoxReal == null || this.checkBoxComplex == null || this.checkBoxDrafts == null)
            {
                return;
            }

            MCRowElement? gridSelectedItem = null;
            // The selection is remembered by name because ItemsSource is replaced by new row
            // objects below, so the old item object cannot be reselected directly.
            string selectedMatName = ((MCRowElement)this.dataGridMCMats.SelectedItem)?.name ?? String.Empty;

            MCOptions mcOptions = MCOptions.getMainOptionElement();

            List<MCRowElement> listOfMCMats = new List<MCRowElement>();

            // Reset on every rebuild so it is zero whenever the built-in rows are filtered out.
            this.nrOfInternalMatsShown = 0;
            // The built-in rows are real matrices, so they only appear when both the Matrices and
            // Real filters are on.
            if (this.checkBoxMatrices.IsChecked == true && this.checkBoxReal.IsChecked == true)
            {
                if (this.internalMatsRowElementsArray != null)
                {
                    foreach (MCRowElement mcRowElement in this.internalMatsRowElementsArray)
                    {
                        listOfMCMats.Add(mcRowElement);
                    }
                    this.nrOfInternalMatsShown = this.internalMatsRowElementsArray.Length;
                }
            }
            foreach (MCMat mcMat in this.localMatList)
            {
                // Each matrix must pass both the shape filter and the value-type filter; for
                // example a real 3x1 vector with Vectors checked but Real unchecked is skipped at
                // the REAL test.
                if (!mcMat.isVector() && this.checkBoxMatrices.IsChecked == false) continue;
                if (mcMat.isVector() && this.checkBoxVectors.IsChecked == false) continue;

                MCMat.MCMatValueType type = mcMat.getMatrixType();
                if (type == MCMat.MCMatValueType.REAL && this.checkBoxReal.IsChecked == false) continue;
                if (type == MCMat.MCMatValueType.COMPLEX && this.checkBoxComplex.IsChecked == false) continue;
                if (type == MCMat.MCMatValueType.DRAFT && this.checkBoxDrafts.IsChecked == false) continue;

                string typeStr = String.Empty;
                // For 3 rows and 1 column this gives "(3 x 1)", and a 3d vector becomes "(3 x
                // 1)*".
                string dim = "(" + mcMat.rows.ToString() + " x " + mcMat.columns.ToString() + ")";
                if (mcMat.is3dVector) dim += "*";
                // A value type other than the three listed leaves the type column empty.
                switch (type)
                {
                    case MCMat.MCMatValueType.REAL: typeStr = "reell"; break;
                    case MCMat.MCMatValueType.COMPLEX: typeStr = "komplex"; break;
                    case MCMat.MCMatValueType.DRAFT: typeStr = "Entwurf"; break;
                }

                MCRowElement mcRowElement = new MCRowElement(mcMat.name, dim, typeStr, MCRowElement.MCType.USER_DEFINED);

                listOfMCMats.Add(mcRowElement);
                // Only user-defined rows are compared, so a built-in row is never reselected after
                // a rebuild.
                if (String.Compare(selectedMatName, mcRowElement.name) == 0)
                {
                    gridSelectedItem = mcRowElement;
                }
            }
            // Assigning a new list makes the grid regenerate its rows, which also re-runs the
            // numbering and colouring converters.
            this.dataGridMCMats.ItemsSource = listOfMCMats;
            this.dataGridMCMats.SelectedItem = gridSelectedItem;
        }

        /// <summary>
        /// A double-click on a row opens the same data view as the View button.
        /// </summary>
        private void dataGridMCMats_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.buttonView_Click(sender, (MouseButtonEventArgs)e);
        }

        /// <summary>
        /// Shared by all filter checkboxes; any change in filtering rebuilds the grid.
        /// </summary>
        private void checkBoxSelections_Checked(object sender, RoutedEventArgs e)
        {

            try
            {
                if (questionForCancellation()) return;

                this.updateWindowDataGrid();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                            "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                string selectedMatName = ((MCRowElement)this.dataGridMCMats.SelectedItem)?.name ?? String.Empty;
                // The definition dialog receives the local lists and edits them directly; the grid
                // is rebuilt afterwards whatever the dialog's outcome.
                MCWindowDefMatrix mcWindowDefMatrix = new MCWindowDefMatrix(this.localScalarList, this.localMatList,
                                                                            this.localFctList, selectedMatName);
                mcWindowDefMatrix.ShowDialog();

                this.updateWindowDataGrid();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                            "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                deleteSelectedItem();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                            "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Removes the selected matrix from the local list and keeps the selection at the same
        /// position.
        /// </summary>
        private void deleteSelectedItem()
        {
            int selectedRowIndex = this.dataGridMCMats.SelectedIndex;
            if (selectedRowIndex != -1)
            {
                // A probe object carrying only the selected name; List.Remove finds the entry
                // through MCMat's Equals, comparing against this probe.
                MCMat refMat = new MCMat();
                refMat.name = ((MCRowElement)this.dataGridMCMats.SelectedItem)?.name ?? String.Empty;
                this.localMatList.Remove(refMat);
                this.updateWindowDataGrid();

                // The selection stays at the deleted position, clamped to the last row: deleting
                // row index 3 of 4 leaves 3 rows and selects index min(3, 2) = 2. An empty grid
                // gives -1, which clears the selection.
                this.dataGridMCMats.SelectedIndex = Math.Min(selectedRowIndex, this.dataGridMCMats.Items.Count - 1);
                // Moves the grid's current cell to the new selection so keyboard navigation
                // continues from there.
                this.dataGridMCMats.CurrentItem = this.dataGridMCMats.SelectedItem;
            }
        }

        private void buttonView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                // Only names that exist in localMatList open a view, so selecting a built-in row
                // such as E(n) does nothing.
                string selectedMatName = ((MCRowElement)this.dataGridMCMats?.SelectedItem)?.name ?? String.Empty;
                if (selectedMatName.Length > 0)
                {
                    MCMat? mcMat = this.localMatList.Find(x => String.Compare(x.name, selectedMatName) == 0);
                    if (mcMat != null)
                    {
                        MCWindowDefMatrixData mcWindowDefMatrixData = new MCWindowDefMatrixData(this.localScalarList,
                                                                                                this.localMatList,
                                                                                                this.localFctList, mcMat);
                        mcWindowDefMatrixData.ShowDialog();

                        this.updateWindowDataGrid();
                        // Disposed only after the grid has been rebuilt from the data the dialog
                        // may have changed.
                        mcWindowDefMatrixData.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                            "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        private void buttonCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                string selectedMatName = ((MCRowElement)this.dataGridMCMats?.SelectedItem)?.name ?? String.Empty;
                if (selectedMatName.Length > 0)
                {
                    MCMat? mcMat = this.localMatList.Find(x => String.Compare(x.name, selectedMatName) == 0);
                    if (mcMat != null)
                    {
                        // The selected matrix is the source for MCWindowOpMatrixEquals, which
                        // works on the local lists; the grid is rebuilt afterwards to show any new
                        // matrix.
                        MCWindowOpMatrixEquals mcWindowOpMatrixEquals = new MCWindowOpMatrixEquals(this.localScalarList,
                                                                                                   this.localMatList,
                                                                                                   this.localFctList, mcMat);
                        mcWindowOpMatrixEquals.ShowDialog();

                        this.updateWindowDataGrid();
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                            "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        private void dataGridMCMats_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // This handler is wired to both KeyDown and PreviewKeyDown. IsRepeat keeps a held
                // key from deleting row after row, and Handled keeps the KeyDown that follows the
                // PreviewKeyDown from deleting a second row.
                if (e.Key == Key.Delete && !e.IsRepeat)
                {
                    if (questionForCancellation()) return;

                    this.deleteSelectedItem();
                    e.Handled = true;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + ex.Message, "Exception!",
                                                MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Only switches between the wait cursor and the saved cursor; the controls stay enabled,
        /// and each call also resets MCTask's cancellation source so the next task starts with a
        /// fresh token.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {
            this.Cursor = isEn ? orgCursor : Cursors.Wait;
            MCTask.resetCtsAndToken();
        }

        /// <summary>
        /// Returns true when the requested action must be dropped because the value update is still
        /// running; each handler that calls it returns immediately in that case.
        /// </summary>
        private bool questionForCancellation()
        {
            string abbrechFrage =
                "Angewählter Vorgang nicht möglich! Werte-Update der Skalare und Matrizen dauert noch an!" +
                "\r\n\r\nSoll das Update abgebrochen werden?";

            return MCTask.questionForCancellation(this.valueUpdateActionWorker_Task, abbrechFrage);
        }

        /// <summary>
        /// Starts the value update on a background task over the local lists so the window stays
        /// responsive; the result is shown by showValueUpdateActionWorkerResult on the UI thread.
        /// </summary>
        private void buttonValueUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                // The passed object carries references to the local lists themselves, so the
                // update writes its results straight into the working copies.
                MCVarious.MCValueUpdateObjPassed mcObjPassed = new MCVarious.MCValueUpdateObjPassed();
                mcObjPassed.mcScalarList = this.localScalarList;
                mcObjPassed.mcMatList = this.localMatList;
                mcObjPassed.mcFctList = this.localFctList;
                mcObjPassed.mcVAElementList = this.localVAList;

                // Switched to the wait cursor before the task starts;
                // showValueUpdateActionWorkerResult switches it back.
                this.dialogIsEnabled(false);
                this.valueUpdateActionWorker_Task = Task.Factory.StartNew(() =>
                {
                    this.valueUpdateActionWorker(mcObjPassed);
                }, MCTask.cancellationToken);
            }
            catch
            {
                // Restores the cursor if creating or starting the task throws.
                this.dialogIsEnabled(true);
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        /// <summary>
        /// Delegate type used to marshal the worker's result back to the UI thread via
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void showUpdateActionWorkerResultDelegate(MCVarious.MCValueUpdateObjPassed objPassed);

        /// <summary>
        /// Runs on the UI thread after the worker has finished and reports the outcome according to
        /// the return code in objPassed.
        /// </summary>
        private void showValueUpdateActionWorkerResult(MCVarious.MCValueUpdateObjPassed objPassed)
        {
            try
            {
                // The cursor is restored first so it is back to normal even if showing a message
                // fails.
                this.dialogIsEnabled(true);

                MCVarious.MCValueUpdateObjPassed.RCCode rc = objPassed.rc;

                if (rc == MCVarious.MCValueUpdateObjPassed.RCCode.EXCEPTION)
                {
                    System.Windows.MessageBox.Show("Exception im Werte-Update aufgetreten!\r\n" +
                                "rc=[" + rc.ToString() + "]\r\n" +
                                objPassed.excStr, "Fehler");
                }
                else
                {
                    // On success excStr holds the message text for the user, shown as information
                    // rather than as an error.
                    if (rc == MCVarious.MCValueUpdateObjPassed.RCCode.NO_ERROR)
                    {
                        System.Windows.MessageBox.Show(objPassed.excStr, "Nachricht:",
                                                        MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // A cancellation is reported without the exception text; any other code
                        // shows the text as a warning.
                        if (rc == MCVarious.MCValueUpdateObjPassed.RCCode.CANCELLED_BY_USER)
                        {
                            System.Windows.MessageBox.Show("Fehler im Werte-Update aufgetreten!\r\n\n" +
                                    "rc=[" + rc.ToString() + "]\r\n", "Fehler",
                                        MessageBoxButton.OKCancel);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Fehler im Werte-Update aufgetreten!\r\n" +
                                        "rc=[" + rc.ToString() + "]\r\n" +
                                        objPassed.excStr, "Fehler",
                                            MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                        }
                    }
                }
                // Rebuilt after every outcome because the update may have changed matrix types or
                // sizes in the local lists.
                this.updateWindowDataGrid();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannte unerwartete Exception!\r\n\n" + ex.Message,
                                                "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Runs on the thread-pool thread; every exception is caught so the result is always passed
        /// back to the UI thread.
        /// </summary>
        private void valueUpdateActionWorker(object obj_para) //Para --> MCValueUpdateObjPassed type
        {
            MCVarious.MCValueUpdateObjPassed objPassed = (MCVarious.MCValueUpdateObjPassed)obj_para;
            try
            {
                MCVarious.valueUpdate(objPassed);
            }
            catch (Exception ex)
            {
                objPassed.excStr = "Unerwartete Exception:\r\n\n" + ex.Message;
                // A cancellation raised through the shared token is reported as CANCELLED_BY_USER,
                // every other exception as EXCEPTION.
                objPassed.rc = MCTask.isOperationCanceledException(ex) ? MCVarious.MCValueUpdateObjPassed.RCCode.CANCELLED_BY_USER :
                                                                         MCVarious.MCValueUpdateObjPassed.RCCode.EXCEPTION;
            }

            // Invoke waits until the UI thread has shown the result, so the worker only ends after
            // the dialog has reacted.
            this.Dispatcher.Invoke(new showUpdateActionWorkerResultDelegate(showValueUpdateActionWorkerResult), objPassed);
        }

        /// <summary>
        /// Attached to the row headers (sender is a DataGridRowHeader); a left press starts
        /// dragging that row's matrix out as a one-matrix model.
        /// </summary>
        private void dataGridMCMats_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a press of the left button that is still held starts a drag.
                if (e.ChangedButton != MouseButton.Left) return;
                if (e.LeftButton != MouseButtonState.Pressed) return;

                if (questionForCancellation()) return;

                int indexOfRow = this.dataGridMCMats.Items.IndexOf((MCRowElement)((DataGridRowHeader)sender).DataContext);
                // Built-in rows sit at the top, so indices below nrOfInternalMatsShown cannot be
                // dragged: with E(n) shown the count is 1, so index 0 is refused and index 1 and
                // up are allowed.
                if (indexOfRow < this.nrOfInternalMatsShown || indexOfRow >= this.dataGridMCMats.Items.Count) return;

                this.dataGridMCMats.SelectedItem = (MCRowElement)((DataGridRowHeader)sender).DataContext;

                string matName = ((MCRowElement)((DataGridRowHeader)sender).DataContext).name;
                MCMat? mcMat = this.localMatList.Find(x => String.Compare(x.name, matName) == 0);
                if (mcMat != null)
                {
                    // The matrix is wrapped in an MCAnaModel because MainWindow.dragMCAnaModel
                    // drags whole models.
                    MCAnaModel mcAnaModel = new MCAnaModel();
                    mcAnaModel.mcMatList.Add(mcMat);
                    MainWindow.dragMCAnaModel((DataGridRowHeader)sender, mcAnaModel);

                    // Marked handled so the grid does not also process the press after the drag.
                    e.Handled = true;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                            "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Defaults to no drop effect and refuses drops while the value update runs; otherwise
        /// MainWindow.dragOver sets the effect.
        /// </summary>
        private void dataGridMCMats_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;

                if (questionForCancellation()) { e.Handled = true; return; }

                MainWindow.dragOver(this, e);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + ex.Message, "Exception!",
                                               MessageBoxButton.OKCancel,  MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Loads the first dropped file as a model and merges each of its valid matrices into the
        /// local lists.
        /// </summary>
        private void dataGridMCMats_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Only file drops are used; of several dropped files only the first is loaded.
                string[]? sa = (string[])e.Data.GetData(DataFormats.FileDrop, true);

                MCAnaModel? mcAnaModel = null;
                if (sa != null && sa.Length > 0 && MainWindow.dragAndDrop_FileLoad(sa[0], out mcAnaModel) == true)
                {
                    int nrOfSelections = 0;
                    // A model without matrices is refused with a hint and nothing is merged.
                    if (!mcAnaModel.hasMatrices())
                    {
                        MessageBox.Show("Hierher können nur Vektoren und Matrizen gezogen werden!", 
                                        "Hinweis", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                        return;
                    }

                    foreach (MCMat mcMat in mcAnaModel.mcMatList)
                    {
                        // Each matrix is checked against the local lists; matrices that fail are
                        // skipped without affecting the others.
                        if (MCVarious.validationCheck(this.localScalarList, this.localMatList, this.localFctList, mcMat))
                        {
                            MCMat? refMat = this.localMatList.Find(x => String.Compare(x.name, mcMat.name) == 0);
                            if (refMat != null)
                            {
                                // An existing matrix with the same name is overwritten in place,
                                // so the list keeps the same object and its position.
                                mcMat.copyTo(refMat);
                            }
                            else
                            {
                                this.localMatList.Add(mcMat);
                            }
                            // Any scalar or function with the matrix's name is removed (found
                            // through those types' Equals) so the name refers only to the matrix.
                            this.localScalarList.Remove(new MCScalar(mcMat.name, MCScalar.MCScalarType.INTERMEDIATE,
                                                                     MCScalar.MCScalarValueType.REAL));
                            this.localFctList.Remove(new MCFct(mcMat.name));
                            nrOfSelections++;
                        }
                    }

                    // The grid is only rebuilt when at least one matrix was accepted.
                    if (nrOfSelections > 0)
                    {
                        this.updateWindowDataGrid();
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\r\n" +
                            "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Discards all local changes; the caller's lists were never touched, and DialogResult is
        /// left unset.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                this.localScalarList.Clear();
                this.localMatList.Clear();
                this.localFctList.Clear();
                this.localVAList.Clear();

                this.Close();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                            "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Writes the working copies back into the caller's list objects, so references the caller
        /// holds to those lists see the new contents.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                // Each original list is emptied first and then refilled with the local items, so
                // it ends up identical to its local copy.
                this.pOrgMatList.Clear();
                foreach (MCMat mcMat in this.localMatList)
                {
                    this.pOrgMatList.Add(mcMat);
                }
                this.pOrgScalarList.Clear();
                foreach (MCScalar mcScalar in this.localScalarList)
                {
                    this.pOrgScalarList.Add(mcScalar);
                }
                this.pOrgFctList.Clear();
                foreach (MCFct mcFct in this.localFctList)
                {
                    this.pOrgFctList.Add(mcFct);
                }
                this.pOrgVAList.Clear();
                foreach (VAElement vaElement in this.localVAList)
                {
                    this.pOrgVAList.Add(vaElement);
                }
                // Only the local list objects are emptied; the items remain in the caller's lists.
                this.localScalarList.Clear();
                this.localMatList.Clear();
                this.localFctList.Clear();
                this.localVAList.Clear();

                // Lets the caller of ShowDialog see that the changes were accepted.
                this.DialogResult = true;
                this.Close();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                            "Message: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// F1 opens the help file at the keyword "Matrizen-Übersicht"; Escape acts like Cancel.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex,
                                                   "Matrizen-Übersicht");
            }
            else if (e.Key == Key.Escape)
            {
                // The event arguments are not used by buttonCancel_Click, so null is passed.
                this.buttonCancel_Click(sender, null);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clears the shared grid reference when this window closes; the row-number converter
            // then falls back to "xx.  ".
            MCWindowDefMatrixOverview.st_dataGridMCMats = null;
        }
    }
}
