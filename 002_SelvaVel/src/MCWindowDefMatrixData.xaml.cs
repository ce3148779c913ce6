/*
 * A dialog shows each element of a matrix as editable text in a DataGrid and writes the edited
 * texts back into that matrix. Window_Loaded fills a one-table DataSet from the matrix through
 * getDataSet, and toggling the symbolic box rebuilds it. Apply and OK hand the dialog state to
 * actionWorker on a background task, which reads every cell from the table and either evaluates it
 * or keeps it as draft text. The worker then posts its result to showActionWorkerResult on the UI
 * thread. A static grid reference, set on load and cleared on closing, lets
 * ConvertItemToIndexOfDataGridRow number the rows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Globalization;

namespace SelvaVel
{
	/// <summary>
	/// Interaction logic for MCWindowDefMatrixData.xaml
	/// </summary>
	public partial class MCWindowDefMatrixData : Window, IDisposable
	{
		/// <summary>
		/// These three lists go to MCExpressionEval, so cell expressions are evaluated against the
		/// existing scalars, matrices and functions.
		/// </summary>
		private List<MCScalar> pOrgScalarList;
		private List<MCMat> pOrgMatList;
		private List<MCFct> pOrgFctList;

		/// <summary>
		/// Holds the single table bound to the grid; actionWorker reads the edited cell texts from
		/// it, not from the grid.
		/// </summary>
		private DataSet ds = null;
		private DataColumn[] col;
		private DataRow[] rw;
		/// <summary>
		/// The matrix edited in place: actionWorker replaces its elements directly.
		/// </summary>
		private MCMat refMat;
		/// <summary>
		/// Becomes the dialog result on Cancel and on closing.
		/// </summary>
		private bool dialogDataChanged;

		public static DataGrid st_dataGridMatrixVariable;

		private bool disposed = false;
		private Task actionWorker_Task = null;
		private Cursor orgCursor;
		/// <summary>
		/// Characters per line before renderCellText looks for an operator to break after.
		/// </summary>
		private const int Const_MaxCellWidth = 60;
		/// <summary>
		/// Set while Window_Closing runs, so showActionWorkerResult does not call Close again
		/// during a close.
		/// </summary>
		private volatile bool closeInProgress = false;

		/// <summary>
		/// Carries the dialog state to actionWorker and its error code and message back to
		/// showActionWorkerResult.
		/// </summary>
		private class MCObjPassed
		{
			public enum MCSender
			{
				UNDEF = -1,
				BUTTON_APPLY = 1,
				BUTTON_OK = 2
			} ;

			public MCSender mcSender;
			public MCMat mcMat_Passed;
			public bool draftChecked;
			public MCMat.MCMatError rc;
			public string excStr;

			public MCObjPassed()
			{
				mcSender = MCSender.UNDEF;
				mcMat_Passed = null;
				draftChecked = false;
				rc = MCMat.MCMatError.UNDEF;
				excStr = string.Empty;
			}
		}

		public void Dispose()
		{
			if (!disposed)
			{
				Dispose(true);
				GC.SuppressFinalize(this);
				disposed = true;
			}
		}

		/// <summary>
		/// Returns early if the table was never built, for example when the window closes before
		/// Window_Loaded.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (rw == null || col == null || (ds == null || ds.Tables == null))
					return;

				for (int n = rw.Length - 1; n >= 0; n--)
					rw[n] = null;
				for (int n = col.Length - 1; n >= 0; n--)
					col[n] = null;

				ds.Tables.Clear();
				ds.Dispose();
				ds = null;
			}
		}

		/// <summary>
		/// Dispose(false) does no work, because only the disposing branch releases anything.
		/// </summary>
		~MCWindowDefMatrixData()
		{
			Dispose(false);
		}

		public MCWindowDefMatrixData(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, MCMat A)
		{
			InitializeComponent();

			Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
			this.Icon = BitmapFrame.Create(iconUri);

			actionWorker_Task = null;
			this.orgCursor = this.Cursor;
			this.closeInProgress = false;
			this.ds = null;

			refMat = A;
			pOrgScalarList = pOSL;
			pOrgMatList = pOML;
			pOrgFctList = pOFL;
			dialogDataChanged = false;

			if (refMat.is3dVector)
				this.Title = "Inhalt des 3D-Vektors " + refMat.name + " :";
			else if (refMat.isVector())
				this.Title = "Inhalt des Vektors " + refMat.name + " :";
			else
				this.Title = "Inhalt der Matrix " + refMat.name + " :";

			this.checkBoxDraft.IsChecked = false;
			this.checkBoxSymbolic.IsChecked = true;
			// Draft mode is preset from the matrix's current value type.
			this.checkBoxDraft.IsChecked = (refMat.getMatrixType() == MCMat.MCMatValueType.DRAFT);

			textBoxGreekSymbol.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
			textBoxGreekSymbol.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// The grid is published before binding, so the row-header converter can find it
				// when rows are generated.
				st_dataGridMatrixVariable = this.dataGridMatrix;
				this.ds = getDataSet();
				this.dataGridMatrix.DataContext = ds.Tables[0];
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		private void checkBoxSymbolic_Changed(object sender, RoutedEventArgs e)
		{
			try
			{
				// The null check skips the rebuild before Window_Loaded has built the table. A
				// rebuild reads from refMat, so any unapplied grid edits are discarded.
				if (this.ds != null)
				{
					this.ds.Tables.Clear();
					this.ds = getDataSet();
					this.dataGridMatrix.DataContext = ds.Tables[0];
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		private bool isOperatorForNewline(char op)
		{
			switch (op)
			{
				case '*':
				case '/':
				case '+':
				case '-':
				case ')':
					return true;
			}
			return false;
		}

		private string renderCellText(string str_value)
		{
			string out_str = string.Empty;

			int n;
			int a = 0;

			n = Const_MaxCellWidth;
			while (n >= a && n < str_value.Length)
			{
				if (isOperatorForNewline(str_value[n]))
				{
					out_str += str_value.Substring(a, n + 1 - a) + "\r\n";
					a = n + 1;
					n += Const_MaxCellWidth;
				}
				else
					n--;
			}
			if (a < str_value.Length)
				out_str += str_value.Substring(a);

			return out_str;
		}

		/// <summary>
		/// Builds one string column per matrix column and one row per matrix row. Each cell holds
		/// the element's display string, symbolic or not, wrapped by renderCellText. Replaces col,
		/// rw and ds.
		/// </summary>
		private DataSet getDataSet()
		{
			DataTable dtTable = new DataTable(refMat.name);
			this.col = new DataColumn[refMat.columns];
			this.rw = new DataRow[refMat.rows];

			int r;
			int c;
			string tmpText;

			for (c = 0; c < refMat.columns; c++)
				this.col[c] = dtTable.Columns.Add("Sp(" + (c + 1).ToString() + ")", typeof(string));

			for (r = 0; r < refMat.rows; r++)
			{
				this.rw[r] = dtTable.NewRow();
				for (c = 0; c < refMat.columns; c++)
				{
					tmpText = refMat.m[r, c].getValueAsReadableString(MCOptions.MCPrecision.DISPLAY, this.checkBoxSymbolic.IsChecked.GetValueOrDefault());
					this.rw[r]["Sp(" + (c + 1).ToString() + ")"] = renderCellText(tmpText);
				}
				dtTable.Rows.Add(rw[r]);
			}

			this.ds = new DataSet();
			this.ds.Tables.Add(dtTable);

			return ds;
		}

		private void dataGridMatrix_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
		}

		/// <summary>
		/// Each call also resets MCTask's cancellation source, so applyData gets a fresh token just
		/// before starting the task.
		/// </summary>
		private void dialogIsEnabled(bool isEn)
		{
			if (isEn)
			{
				dataGridMatrix.IsReadOnly = false;
				this.Cursor = orgCursor;
			}
			else
			{
				dataGridMatrix.IsReadOnly = true;
				this.Cursor = Cursors.Wait;
			}

			MCTask.resetCtsAndToken();
		}

		/// <summary>
		/// Callers abandon their action when this returns true.
		/// </summary>
		private bool questionForCancellation()
		{
			return MCTask.questionForCancellation(actionWorker_Task, string.Empty);
		}

		/// <summary>
		/// The draft flag is read here on the UI thread, since the background worker cannot read
		/// WPF controls. The dialog is locked before StartNew so the task runs with the freshly
		/// reset token.
		/// </summary>
		private void applyData(MCObjPassed.MCSender mcSender)
		{
			MCObjPassed objPass;
			try
			{
				objPass = new MCObjPassed();
				objPass.mcSender = mcSender;
				objPass.mcMat_Passed = refMat;
				objPass.draftChecked = this.checkBoxDraft.IsChecked.GetValueOrDefault();

				dialogIsEnabled(false);
				actionWorker_Task = Task.Factory.StartNew(() => actionWorker(objPass), MCTask.cancellationToken);
			}
			catch
			{
				dialogIsEnabled(true);
				MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
			}
		}

		private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed); // Deklaration des delagierten Aufruf-Funktionstypen

		/// <summary>
		/// Runs on the UI thread via the dispatcher. It waits for the task, unlocks the dialog,
		/// then keeps the window open after Apply or closes it after OK unless a close is already
		/// under way.
		/// </summary>
		private void showActionWorkerResult(MCObjPassed mcObjPassed)
		{
			try
			{
				bool _success = MCTask.waitForTask(actionWorker_Task, MCTask.MCCancelWaitErrorMsg.TIMING_ERROR_MSG);
				dialogIsEnabled(true);
				if (_success == false)
					return;

				switch (mcObjPassed.rc)
				{
					case MCMat.MCMatError.NOERROR:
						if (mcObjPassed.mcSender == MCObjPassed.MCSender.BUTTON_APPLY)
						{
							dialogDataChanged = true;
							return;
						}
						else if (mcObjPassed.mcSender == MCObjPassed.MCSender.BUTTON_OK)
						{
							dialogDataChanged = true;
							if (!this.closeInProgress)
								Close();
							return;
						}
						// Reached for any sender other than Apply or OK; the catch below shows the
						// message.
						throw new Exception("Unbekannte Start-Methode der Datenübernahme!\nsender = [" + mcObjPassed.mcSender.ToString() + "]");

					case MCMat.MCMatError.EXCEPTION:
						MessageBox.Show("Exception aufgetreten!\r\n\nrc = [" + mcObjPassed.rc.ToString() + "]\r\n" + mcObjPassed.excStr, "Fehler");
						break;

					default:
						MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = [" + mcObjPassed.rc.ToString() + "]\r\n" + mcObjPassed.excStr, "Fehler aufgetreten!");
						break;

				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
			}
		}

		/// <summary>
		/// Runs on the background task. In normal mode each cell is checked for self-reference,
		/// evaluated, and must yield a scalar, stored with its source text as INTERMEDIATE. In
		/// draft mode only the text is kept. Elements are replaced as the loop goes, so an error
		/// leaves earlier elements already changed.
		/// </summary>
		private void actionWorker(Object obj_para)
		{
			MCObjPassed objPassed = (MCObjPassed)obj_para;

			MCSymTab Rval;
			// Declared outside the try so the catch can report the failing position; a failure
			// before the loop reports row and column 0.
			int r = -1;
			int c = -1;

			try
			{
				MCMat mcMat_Passed = objPassed.mcMat_Passed;
				objPassed.rc = MCMat.MCMatError.NOERROR;

				MCFct tmpFct = new MCFct();
				MCExpressionEval mcExpr = new MCExpressionEval(pOrgScalarList, pOrgMatList, pOrgFctList);

				for (r = 0; r < mcMat_Passed.rows; r++)
				{
					for (c = 0; c < mcMat_Passed.columns; c++)
					{
						// ItemArray order matches the column order built in getDataSet.
						tmpFct.fctStr = MCExpression.prepareForProcessing(ds.Tables[0].Rows[r].ItemArray[c].ToString());

						if (objPassed.draftChecked == false)
						{
							// no DRAFT:
							if (mcExpr.checkForEndlessLoop(tmpFct.fctStr, this.refMat.name))
								throw new Exception("Es wurde eine rekursive Definition festgestellt! Die Matrix ist in diesem Element von sich selbst abhängig.");

							Rval = mcExpr.eval(tmpFct.fctStr, 0);
							switch (Rval.id)
							{
							case MCSymTab.MCExprId.MCScalar:
								mcMat_Passed.m[r, c] = Rval.mcScalar.getCopy();
								mcMat_Passed.m[r, c].name = String.Empty;
								mcMat_Passed.m[r, c].str_value = tmpFct.fctStr;
								mcMat_Passed.m[r, c].scalarType = MCScalar.MCScalarType.INTERMEDIATE;
								break;

							default:
								throw new Exception("Unerwartetes Ergebnis!: id=(" + Rval.id.ToString() + ")");
							}
						}
						else
						{
							mcMat_Passed.m[r, c] = new MCScalar();
							mcMat_Passed.m[r, c].str_value = tmpFct.fctStr;
							mcMat_Passed.m[r, c].scalarType = MCScalar.MCScalarType.DRAFT;
						}
					}
				}
			}
			catch (Exception ex)
			{
				objPassed.excStr = "Exception in Matrixelement Reihe: (" + (r + 1).ToString() + ") Spalte: (" + (c + 1).ToString() + "):\r\n\r\n" + ex.Message;
				// Cancellation is reported with its own code instead of as a general exception.
				objPassed.rc = (MCTask.isOperationCanceledException(ex) ? MCMat.MCMatError.OPERATION_CANCELLED : MCMat.MCMatError.EXCEPTION);
			}

			// Posted on success and failure alike, so the dialog is always unlocked again.
			this.Dispatcher.BeginInvoke(new showActionWorkerResultDelegate(showActionWorkerResult), objPassed);
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (questionForCancellation())
					return;

				// True if Apply or OK was started during this dialog.
				this.DialogResult = dialogDataChanged;
				Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		private void buttonApply_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (questionForCancellation())
					return;

				applyData(MCObjPassed.MCSender.BUTTON_APPLY);
				// Set as soon as the worker is started, whatever its outcome.
				dialogDataChanged = true;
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
				if (questionForCancellation())
					return;

				applyData(MCObjPassed.MCSender.BUTTON_OK);
				// As with Apply, set before the worker has finished.
				dialogDataChanged = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// F1 opens the help index at this view's keyword, and Escape acts like Cancel.
			if (e.Key == System.Windows.Input.Key.F1)
				System.Windows.Forms.Help.ShowHelp(null,
												   "MCAnaHelp.chm",
												   System.Windows.Forms.HelpNavigator.KeywordIndex,
												   "Matrix-Datenansicht");
			else if (e.Key == System.Windows.Input.Key.Escape)
				buttonCancel_Click(sender, null);
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.closeInProgress = true;
			// A pending task the user chooses to keep running vetoes the close.
			if (questionForCancellation())
			{
				e.Cancel = true;
				closeInProgress = false;
				return;
			}

			st_dataGridMatrixVariable = null;
			closeInProgress = false;

			if (dialogDataChanged)
				this.DialogResult = true;
		}
	}

	/// <summary>
	/// Labels each grid row R(k) with k counting from 1, from the row's position in the static
	/// grid's items. Any failure, such as a cleared grid, yields R(xxx), and an item not found
	/// gives R(0).
	/// </summary>
	public class ConvertItemToIndexOfDataGridRow : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				DataRowView grid_iten = (DataRowView)value;

				int index = MCWindowDefMatrixData.st_dataGridMatrixVariable.Items.IndexOf(grid_iten);

				return "R(" + (index + 1).ToString() + ") ";
			}
			catch
			{
				return "R(xxx) ";
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only; header labels are never converted back.
			throw new NotImplementedException();
		}
	}

}
