/*
 * Drives the calculator's main window. Return on an input line starts a background task that
 * evaluates the line numerically and, in symbolic mode, symbolically; the UI thread then prints
 * the result and stores a named result as scalar, matrix or function in the shared MCAnaModel.
 * Menu and grid handlers open modal dialogs on the model's lists and rebuild the four grids when a
 * dialog returns true. Model, input lines and output records move through tagged binary files
 * whose Int32 tags end at 999, and a temp file in the same format carries dragged elements. Nearly
 * every handler first calls questionForCancellation, and changes clear savedFlag, which retitles
 * the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;

using MVDgl;
using static SelvaVel.MCTask;
using static SelvaVel.MCUpwardPortables;

namespace SelvaVel
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
    public partial class MainWindow : Window
	{
		/// <summary>
		/// Backing field of mcAnaModel; assign through the property so that the MCOptions main
		/// element follows the model.
		/// </summary>
		private MCAnaModel _mcAnaModel;

		/// <summary>
		/// Backing field of savedFlag; true means the data match the last save or open.
		/// </summary>
		private bool _savedFlag;
		#region properties
		/// <summary>
		/// Every replacement of the model also registers the new model's mcOptions as MCOptions'
		/// main option element, so options read through MCOptions.getMainOptionElement in this
		/// window belong to the current model. A null model passes null on.
		/// </summary>
		private MCAnaModel mcAnaModel
		{
			set
			{
				_mcAnaModel = value;
				MCOptions.setMainOptionElement(_mcAnaModel?.mcOptions);
			}
			get { return _mcAnaModel; }
		}

		/// <summary>
		/// Setting the flag rebuilds the title from scratch: the base name, a star while unsaved,
		/// then the path once a file is known. Example: unsaved with fPath data.mca gives
		/// "SelvaVel* - data.mca"; saved with no path gives just "SelvaVel". When both change,
		/// update fPath before the flag so the title shows the new path.
		/// </summary>
		private bool savedFlag
		{
			set
			{
				_savedFlag = value;
				Title = Const_defaultTitle;
				if (!_savedFlag) Title += "*";
				if (fPath != null) Title += " - " + fPath;
			}
			get { return _savedFlag; }
		}
		#endregion properties
		/// <summary>
		/// Path used by Save. It is null until a file has been opened completely or chosen in Save
		/// As, and New resets it. Null makes Save fall through to Save As.
		/// </summary>
		private string fPath;
		private OpenFileDialog openFileDialog1;
		private SaveFileDialog saveFileDialog1;

		/// <summary>
		/// WPF document lists that hold the output and input paragraphs. rtbOut_Reset and
		/// rtbIn_Reset replace them together with their documents, so no older reference should be
		/// kept.
		/// </summary>
		private List outList;
		private List inList;

		/// <summary>
		/// Records of every printed result, in the same order as the paragraphs in outList. Save
		/// writes these records, not the rendered document, so anything shown in rtbOut must also
		/// be added here to survive a save and reopen.
		/// </summary>
		private List<MCOutElement> outListForFile;

		private Task initializingData_Task;

		private Cursor orgRtbInCursor;

		/// <summary>
		/// Handles of the two worker tasks; questionForCancellation inspects them to block new
		/// actions while one of them runs.
		/// </summary>
		private Task launchedActionWorker_Task;
		private Task valueUpdateActionWorker_Task;

		/// <summary>
		/// Cursors captured in the constructor; dialogIsEnabled puts them back after a task ends.
		/// </summary>
		private Cursor orgCursor;

		private const string Const_defaultTitle = "SelvaVel";
		/// <summary>
		/// Absolute values below this count as zero when the numeric result and the re-evaluated
		/// symbolic result are compared.
		/// </summary>
		private const double Const_zero_Tolerance = 1E-15;
		/// <summary>
		/// Allowed difference between the numeric result and the re-evaluated simplified result
		/// before a warning is raised. It is applied to deltaPrecision for nonzero results and to
		/// the absolute value of the re-evaluated one for zero results.
		/// </summary>
		private const double Const_resultOfSimplifiedEval_diffTolerance = 0.001;
		/// <summary>
		/// Upper limit of names listed in the warning about duplicated names and in the refusal to
		/// delete a coordinate system that is still referenced.
		/// </summary>
		private const int Const_maxSimilarNameListLength = 5;

		/// <summary>
		/// An input line that starts with this marker is not evaluated; on other lines the text
		/// from the marker onward is dropped before evaluation.
		/// </summary>
		private const string Const_commentSeperatorString = "//";

		/// <summary>
		/// Matrix results wider than this show only their first 10 columns, both in the output box
		/// and in the saved record.
		/// </summary>
		private const int Const_maxMatrixColumnsInRtbOut = 10;
		/// <summary>
		/// At most this many differing matrix elements are itemised in a plausibility warning
		/// before "..." is appended.
		/// </summary>
		private const int Const_maxMatrixElementsToShowInError = 5;
		/// <summary>
		/// Tag values of the MVDgl drag-and-drop stream. They share the negative version tags and
		/// the 999 end marker with SelvaVelFileFid, so one reader loop can dispatch on either
		/// enum.
		/// </summary>
		private enum MVDglFileFid
		{
			FID_MVCT_DRAGANDDROP_VERSION = -3,
			FID_MVDGL_CODE_VERSION = -2,
			FID_MVDGL_FILE_VERSION = -1,

			FID_MVDGL_MODEL = 1,

			FID_END = 999
		};
		
		/// <summary>
		/// Top-level tags of the .mca file and of the drag-and-drop stream, each written as an
		/// Int32 in front of its section. The readers loop until FID_END and reject tags they do
		/// not know.
		/// </summary>
		public enum SelvaVelFileFid
		{
			FID_MVCT_DRAGANDDROP_VERSION = -3,
			FID_MCANA_CODE_VERSION = -2,
			FID_MCANA_FILE_VERSION = -1,

			FID_MCANA_ANALYTICS_MODEL = 1,
			FID_MCANA_INPUT_RTB = 2,
			FID_MCANA_OUTPUT_RTB = 3,

			FID_END = 999
		};
		/// <summary>
		/// Tags inside the input and output sections. FID_OUT_ELEMENT precedes each output record,
		/// and FID_END closes both a single record and a whole section.
		/// </summary>
		public enum MCRtbFid
		{
			FID_LINESTR = 1,
			FID_TABLE = 2,
			FID_TABLE_DIM_ROWS = 3,
			FID_TABLE_DIM_COLS = 4,
			FID_TABLE_CELLS = 5,
			FID_OUT_ELEMENT = 100,

			FID_END = 999
		};

		/// <summary>
		/// Delegates passed to Dispatcher.Invoke so that the workers' result handlers run on the UI
		/// thread.
		/// </summary>
		private delegate void showLaunchedActionWorkerResultDelegate(MCLaunchObjPassed objPassed);
		private delegate void showUpdateActionWorkerResultDelegate(MCVarious.MCValueUpdateObjPassed objPassed);

		/// <summary>
		/// One printed result: the text line plus an optional rows-by-columns table of cell
		/// strings. This is the form in which results are saved and later rebuilt by
		/// rtbOut_addLineElement.
		/// </summary>
		private class MCOutElement
		{
			public string lineStr;
			public string[][] cell;
			public int rows;
			public int columns;

			public MCOutElement()
			{
				this.lineStr = string.Empty;
				this.cell = null;
				this.rows = 0;
				this.columns = 0;
			}
			/// <summary>
			/// A table exists only when both dimensions are positive. A record with 0 rows or 0
			/// columns is plain text, and its cell array is never read.
			/// </summary>
			public bool containsTable()
			{
				return rows > 0 && columns > 0;
			}
			/// <summary>
			/// Writes the fields as tagged values in a fixed order, with rows and columns ahead of
			/// the cells, and ends with FID_END. The FID_TABLE tag carries no payload. Cells follow
			/// row by row, so a 2x3 table writes six strings: [0][0], [0][1], [0][2], [1][0],
			/// [1][1], [1][2].
			/// </summary>
			public void writeToFile(BinaryWriter binWriter)
			{
				binWriter.Write((int)MCRtbFid.FID_LINESTR);
				binWriter.Write(this.lineStr);

				binWriter.Write((int)MCRtbFid.FID_TABLE);

				binWriter.Write((int)MCRtbFid.FID_TABLE_DIM_ROWS);
				binWriter.Write(this.rows);

				binWriter.Write((int)MCRtbFid.FID_TABLE_DIM_COLS);
				binWriter.Write(this.columns);

				binWriter.Write((int)MCRtbFid.FID_TABLE_CELLS);
				// Without a table the FID_TABLE_CELLS tag is written with no strings after it, and
				// the reader mirrors this by reading none.
				if (this.containsTable())
                {
					for (int i = 0; i < rows; i++)
                    {
						for (int k = 0; k < columns; k++)
                        {
							binWriter.Write(this.cell[i][k]);
						}
                    }
				}

				binWriter.Write((int)MCRtbFid.FID_END);
			}
			/// <summary>
			/// Reads tags until FID_END and returns false at the first unknown tag. The cell block
			/// depends on rows and columns having been read already, which the writer's order
			/// guarantees. If either is still 0, no strings are consumed, matching writeToFile.
			/// </summary>
			public bool readFromFile(BinaryReader binReader)
			{
				for (MCRtbFid fileID = (MCRtbFid)binReader.ReadInt32(); fileID != MCRtbFid.FID_END; fileID = (MCRtbFid)binReader.ReadInt32())
				{
					switch (fileID)
					{
						case MCRtbFid.FID_LINESTR:
							this.lineStr = binReader.ReadString();
							break;

						case MCRtbFid.FID_TABLE_DIM_ROWS:
							this.rows = binReader.ReadInt32();
							break;

						case MCRtbFid.FID_TABLE_DIM_COLS:
							this.columns = binReader.ReadInt32();
							break;

						case MCRtbFid.FID_TABLE_CELLS:
                            if (this.containsTable())
                            {
								// Allocates a fresh jagged array sized from the dimensions read so
								// far, then fills it in the writer's row-major order.
								this.cell = new string[this.rows][];
								for (int i = 0; i < this.rows; i++) this.cell[i] = new string[this.columns];
								
								for (int i = 0; i < this.rows; i++)
                                {
									for (int k = 0; k < this.columns; k++)
                                    {
										this.cell[i][k] = binReader.ReadString();
									}
								}
							}
							break;

						// A marker only; the table content comes from the dimension and cell tags.
						case MCRtbFid.FID_TABLE:
							break;

						case MCRtbFid.FID_END:
							break;

						// After an unknown tag the stream position can no longer be trusted, so
						// reading stops and the caller reports a format error.
						default:
							return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Row objects for the four data grids. The empty-string defaults produce the blank row
		/// that each grid update appends at the end of its grid.
		/// </summary>
		private class MCMainWindowScalarDataGridItem
		{
			public string name { get; set; }
			public string valueStr { get; set; }
			
			public MCMainWindowScalarDataGridItem()
			{
				this.name = string.Empty;
				this.valueStr = string.Empty;
			}
		}
		private class MCMainWindowMatrixDataGridItem
		{
			public string name { get; set; }
			public string dim { get; set; }
			public string type { get; set; }

			public MCMainWindowMatrixDataGridItem()
			{
				this.name = string.Empty;
				this.dim = string.Empty;
				this.type = string.Empty;
			}
		}
		private class MCMainWindowFctDataGridItem
		{
			public string name { get; set; }
			public string target { get; set; }

			public MCMainWindowFctDataGridItem()
			{
				this.name = string.Empty;
				this.target = string.Empty;
			}
		}
		private class MCMainWindowVAElementDataGridItem
		{
			public string name { get; set; }
			public string type { get; set; }

			public MCMainWindowVAElementDataGridItem()
			{
				this.name = string.Empty;
				this.type = string.Empty;
			}
		}
		
        #region auxiliary stuff
		
		/// <summary>
		/// Icon shipped as a resource and addressed by a pack URI, so it resolves inside the
		/// application.
		/// </summary>
		public const string Const_MCAnaDialogIcon = "MCAna_Icon09.png";
		public const string Const_MCAnaDialogIcon_UriPath = "pack://application:,,,/" + SelvaVel.MainWindow.Const_MCAnaDialogIcon;

		private const string Const_DragAndDropTmpFileName = "rwklvmskgztbnacjaj2m6.tmp";

		/// <summary>
		/// A fixed file in the user's temp folder through which dragged elements leave this window.
		/// It is written at the start of each drag and deleted when the window closes.
		/// </summary>
		private static readonly string mcAnaDragAndDropTmpFilePath = Path.GetTempPath() + SelvaVel.MainWindow.Const_DragAndDropTmpFileName;

		/// <summary>
		/// Size captured at construction; Window_SizeChanged reads it.
		/// </summary>
		private Size startSizeMainWindow;
        #endregion auxiliary stuff

        #region constructor
		/// <summary>
		/// Installs a new model through the property, which registers its options. Then it builds
		/// the XAML controls, the icon, the title, the shared VA coordinate system and MVDgl option
		/// state, the file dialogs and the Greek symbol list.
		/// </summary>
		public MainWindow()
		{
			this.mcAnaModel = new MCAnaModel();

			this.InitializeComponent();
			
			Uri iconUri = new Uri(SelvaVel.MainWindow.Const_MCAnaDialogIcon_UriPath, UriKind.RelativeOrAbsolute);
			this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);

			//----------------------------------------------------------------------

			this.fPath = null;
			// With fPath null this produces the plain base title.
			this.savedFlag = true;

			// Both calls reset shared static state, the VA coordinate system list and the MVDgl
			// main option element, which live outside this window.
			MCVarious.resetVACoordSys_List();
			MVDgl.MVOptions.setMainOptionElement(new MVDgl.MVOptions());

			this.initializingData_Task = null;

			this.launchedActionWorker_Task = null;
			this.valueUpdateActionWorker_Task = null;

			// Saved so that dialogIsEnabled can restore them after showing the wait cursor.
			this.orgRtbInCursor = this.rtbIn.Cursor;
			this.orgCursor = this.Cursor;

			this.menu.Background = this.Background;
			//----------------------------------------------------------------------
			this.openFileDialog1 = new OpenFileDialog();
			this.openFileDialog1.DefaultExt = "mca";
			this.openFileDialog1.Filter = "SelvaVel-Datei (*.mca)|*.mca|Alle Dateien (*.*)|*.*";
			this.openFileDialog1.CheckFileExists = true;
			this.openFileDialog1.Title = "Öffnen einer Datendatei";
			
			this.saveFileDialog1 = new SaveFileDialog();
			this.saveFileDialog1.DefaultExt = "mca";
			this.saveFileDialog1.Filter = "SelvaVel-Datei (*.mca)|*.mca|Alle Dateien (*.*)|*.*";
			this.saveFileDialog1.AddExtension = true;
			this.saveFileDialog1.OverwritePrompt = true;
			this.saveFileDialog1.ValidateNames = true;
			this.saveFileDialog1.Title = "Speichern der Daten";

			//----------------------------------------------------------------------

			for (int i = 0; i < 2; i++)
			{
				// The first pass adds the small letters and the second the capitals, so the combo
				// box lists all small letters ahead of all capitals, whatever their order in
				// mcGreekSymbolArray.
				if (i == 0)
				{
					foreach (MCExpression.MCGreekSymbolLetter item in MCExpression.mcGreekSymbolArray)
					{
						if (item.mcGreekLetterType == MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL)
						{
							this.comboBoxGreekSymbol.Items.Add(item.getEntryString());
						}
					}
				}
				else if (i == 1)
				{
					foreach (MCExpression.MCGreekSymbolLetter item in MCExpression.mcGreekSymbolArray)
					{
						if (item.mcGreekLetterType == MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL)
						{
							this.comboBoxGreekSymbol.Items.Add(item.getEntryString());
						}
					}
				}
			}
			//----------------------------------------------------------------------
			this.startSizeMainWindow.Width = this.Width;
			this.startSizeMainWindow.Height = this.Height;

			//----------------------------------------------------------------------
			this.updateDataGrids(this.mcAnaModel);
			// The grids are filled from the empty model, and the check box and digit control show
			// the values of a fresh MCSettings.
			this.updateUserSettings(new MCSettings());
		}
		#endregion constructor

        #region menu.File
        /// <summary>
        /// Closing is refused while questionForCancellation reports true. For unsaved data a
        /// Yes/No/Cancel question repeats in a loop. Yes runs Save As; if that dialog is cancelled,
        /// savedFlag stays false and the question comes again. No closes without saving, and Cancel
        /// keeps the window open. The drag-and-drop temp file is removed only when the window
        /// really closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.questionForCancellation())
			{
				e.Cancel = true; return;
			}

			for (; this.savedFlag == false;)
			{
				MessageBoxResult ret = MessageBox.Show("Daten noch nicht gesichert!\r\n\nVor dem Beenden speichern?", "Exit", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (ret == MessageBoxResult.Yes)
				{
					this.MenuItem_FileSaveAsClick(sender, null);
				}
				else if (ret == MessageBoxResult.Cancel)
				{
					e.Cancel = true; return;
				}
				else
				{
					break;
				}
			}

			if (File.Exists(mcAnaDragAndDropTmpFilePath)) File.Delete(mcAnaDragAndDropTmpFilePath);
		}
		/// <summary>
		/// Binds the menu commands, replaces both rich text documents with fresh ones and starts
		/// the background initialisation task.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				this.CommandBindings.Add(new CommandBinding(MainMenuCommands.cmdHelp, this.MenuItem_HelpHelpClick));

				this.CommandBindings.Add(new CommandBinding(MainMenuCommands.cmdFileNew, this.MenuItem_FileNewClick));
				this.CommandBindings.Add(new CommandBinding(MainMenuCommands.cmdFileOpen, this.MenuItem_FileOpenClick));
				this.CommandBindings.Add(new CommandBinding(MainMenuCommands.cmdFileSave, this.MenuItem_FileSaveClick));

				this.rtbOut_Reset();
				this.rtbIn_Reset();

				// Set after both resets so that any TextChanged they raise does not leave the
				// title marked unsaved.
				this.savedFlag = true;


				// StartNew returns at once, so loading continues while the initialisation runs on
				// a pool thread under the shared cancellationToken.
				this.initializingData_Task = Task.Factory.StartNew(() => this.initializingDataActionWorker(), cancellationToken);
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			double hval = e.NewSize.Width / this.startSizeMainWindow.Width;
		}

        /// <summary>
        /// Constructs an MCExpressionIntegration and discards it. Any exception is dropped, so this
        /// task never reports an error to the user.
        /// </summary>
        private void initializingDataActionWorker()
		{
			try
			{
				MCExpressionIntegration init1 = new MCExpressionIntegration();
			}
			catch (Exception exc)
			{ }
		}

		/// <summary>
		/// Replaces the whole state with the content of a file. The VA coordinate system list is
		/// reset before reading, and the model read is installed when its section arrives. The
		/// input and output sections each reset their box before filling it. Any failure shows a
		/// message and returns, and the sections read up to that point stay in place.
		/// </summary>
		private void MenuItem_FileOpenClick(object sender, RoutedEventArgs e)
		{
			BinaryReader binReader = null;

			try
			{
				if (this.questionForCancellation()) return;

				// Only unsaved data cause a prompt; with savedFlag true the dialog opens directly.
				if (!this.savedFlag && (MessageBox.Show("Daten noch nicht gesichert! Fortfahren?", "Backup", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)) return;

				if (this.openFileDialog1.ShowDialog() == true)
				{
					// fPath names the file only once it has been read, so a failed read leaves no
					// path that Save would overwrite.
					this.fPath = null;
					FileStream fStream = new FileStream(this.openFileDialog1.FileName, FileMode.OpenOrCreate, FileAccess.Read);
					binReader = new BinaryReader(fStream);

					// A separate model receives the data, so a read error in the model section
					// leaves the current model untouched.
					MCAnaModel ReadInModel = new MCAnaModel();
					MCVarious.resetVACoordSys_List();

					// An empty file reads nothing: fPath stays null and savedFlag keeps its value.
					if (fStream.Length > 0)
					{
						// Sections are dispatched by tag, not by position. Their order in the file
						// matters only because the version check guards just the sections that
						// come after it.
						for (SelvaVelFileFid fileID = (SelvaVelFileFid)binReader.ReadInt32(); fileID != SelvaVelFileFid.FID_END; fileID = (SelvaVelFileFid)binReader.ReadInt32())
						{
							switch (fileID)
							{
								// The file format version must be readable, must belong to this
								// application and must not be newer than
								// MCUpwardPortables.mcVersionNumber_currentFileFormat; an older or
								// equal version passes. A VersionCompare result greater than zero
								// means the file's version is the higher one.
								case SelvaVelFileFid.FID_MCANA_FILE_VERSION:
									MCVersionNumber fileVersionNumberFromFile = new MCVersionNumber();
									if (!fileVersionNumberFromFile.readFromFile(binReader))
									{
										MessageBox.Show("Fehler beim Lesen der Datei! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}
									else if (!fileVersionNumberFromFile.isThisApplication())
									{
										MessageBox.Show("Fehler beim Lesen der Datei!\r\n\nDie Datei ist nicht für diese Anwendung!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}
									else if (MCVersionNumber.VersionCompare(fileVersionNumberFromFile, MCUpwardPortables.mcVersionNumber_currentFileFormat) > 0)
									{
										MessageBox.Show("Fehler beim Lesen der Datei!\r\n\nDas Dateiformat ist von einer neueren, höheren Version und kann nicht eingelesen werden. " +
											"Installieren Sie zuerst eine neuere Version von SelvaVel, mindestens aber " + fileVersionNumberFromFile.getVersionString() + ", um " +
											"diese Datei lesen zu können.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Asterisk);
										return;
									}
									break;

								// The code version is read to move past it; its value is not
								// checked.
								case SelvaVelFileFid.FID_MCANA_CODE_VERSION:
									MCVersionNumber codeVersionNumberFromFile = new MCVersionNumber();
									if (!codeVersionNumberFromFile.readFromFile(binReader))
									{
										MessageBox.Show("Fehler beim Lesen der Datei! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}
									break;

								case SelvaVelFileFid.FID_MCANA_ANALYTICS_MODEL:
									if (!ReadInModel.readFromFile(binReader))
									{
										MessageBox.Show("Fehler beim Lesen der Datei! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}

									// Assigning through the property registers the loaded model's
									// options as the main MCOptions element before the consistency
									// step runs.
									mcAnaModel = ReadInModel;
									string[] cycDefinedVariables;
									string excStr;
									// A failed resolveConsistency only warns. The loaded model
									// stays in place and can be checked again from the menu.
									if (!mcAnaModel.resolveConsistency(out cycDefinedVariables, out excStr))
									{
										MessageBox.Show(excStr + "\r\n\nEine nochmalige Überprüfung kann im Menüordner 'Datei'->'Konsistenz-Überprüfung' vorgenommen werden.", "Fehler in der Datenintegrität!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
									}

									this.updateDataGrids(mcAnaModel);
									this.updateUserSettings(mcAnaModel.mcSettings);
									break;

								// rtbIn_Reset leaves one empty list item. Clearing the items
								// afterwards makes the input box hold exactly the lines from the
								// file.
								case SelvaVelFileFid.FID_MCANA_INPUT_RTB:
									rtbIn_Reset();
									inList.ListItems.Clear();

									if (!this.rtbIn_readFromFile(binReader))
									{
										MessageBox.Show("Fehler beim Lesen der Datei!\r\nEingabeinhalte konnten nicht gelesen werden", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}

									this.rtbIn.ScrollToEnd();
									break;

								// rtbOut_Reset also empties outListForFile, so after reading it
								// holds only the file's records, each of which is then rendered.
								case SelvaVelFileFid.FID_MCANA_OUTPUT_RTB:
									rtbOut_Reset();
									if (!rtbOut_readFromFile(binReader))
									{
										MessageBox.Show("Fehler beim Lesen der Datei!\r\nAusgabeinhalte konnten nicht gelesen werden", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}
									foreach (MCOutElement mcOutElement in this.outListForFile) rtbOut_addLineElement(mcOutElement);

									this.scrView_rtbOut.ScrollToEnd();
									break;

								default:
									MessageBox.Show("Fehler beim Lesen der Datei!\r\nUnbekanntes Datenelement!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
									return;
							}
						}
						// Reached only when the loop has met FID_END, so the title now shows the
						// opened file as saved.
						this.fPath = this.openFileDialog1.FileName;
						this.savedFlag = true;
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
			finally
			{
				if (binReader != null) binReader.Close();
				binReader = null;
			}
		}
		/// <summary>
		/// Offers the current path as the default name. On confirmation fPath switches to the
		/// chosen file, and Save does the writing, which also updates the title.
		/// </summary>
		private void MenuItem_FileSaveAsClick(object sender, RoutedEventArgs e)
		{
            try
            {
				if (this.questionForCancellation()) return;

				this.saveFileDialog1.FileName = this.fPath;

				if (this.saveFileDialog1.ShowDialog() == true)
				{
					this.fPath = this.saveFileDialog1.FileName;
					this.MenuItem_FileSaveClick(sender, e);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		
		/// <summary>
		/// Clears the old model before installing a fresh one through the property. It then resets
		/// the VA coordinate systems and both text boxes and forgets the file path, so a following
		/// Save asks for a name.
		/// </summary>
		private void MenuItem_FileNewClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				if (!this.savedFlag && (MessageBox.Show("Datei noch nicht gesichert! Fortfahren?", "Backup", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)) return;

				this.mcAnaModel.Clear();
				this.mcAnaModel = new MCAnaModel();
				MCVarious.resetVACoordSys_List();

				this.rtbIn_Reset();
				this.rtbOut_Reset();

				this.fPath = null;
				this.savedFlag = true;

				this.updateDataGrids(this.mcAnaModel);
				this.updateUserSettings(mcAnaModel.mcSettings);
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Writes to fPath, or defers to Save As when no path is known; Save As sets fPath and
		/// comes back here. Sections go in a fixed order: file format version, code version, model,
		/// input lines, output records, end tag. savedFlag is set only after the whole stream has
		/// been written and flushed, so an exception leaves the title marked unsaved.
		/// </summary>
		private void MenuItem_FileSaveClick(object sender, RoutedEventArgs e)
		{
			if (this.fPath != null)
			{
				BinaryWriter binWriter = null;

				try
				{
					if (this.questionForCancellation()) return;

					binWriter = new BinaryWriter(new FileStream(this.fPath, FileMode.OpenOrCreate, FileAccess.Write));

					binWriter.Write((int)SelvaVelFileFid.FID_MCANA_FILE_VERSION);
					MCUpwardPortables.mcVersionNumber_currentFileFormat.writeToFile(binWriter);

					binWriter.Write((int)SelvaVelFileFid.FID_MCANA_CODE_VERSION);
					MCUpwardPortables.mcVersionNumber_currentCode.writeToFile(binWriter);

					binWriter.Write((int)SelvaVelFileFid.FID_MCANA_ANALYTICS_MODEL);
					this.mcAnaModel.writeToFile(binWriter);

					binWriter.Write((int)SelvaVelFileFid.FID_MCANA_INPUT_RTB);
					this.rtbIn_writeToFile(binWriter);

					binWriter.Write((int)SelvaVelFileFid.FID_MCANA_OUTPUT_RTB);
					this.rtbOut_writeToFile(binWriter);

					binWriter.Write((int)SelvaVelFileFid.FID_END);
					binWriter.Flush();

					this.savedFlag = true;
				}
				catch (Exception exc)
				{
					MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
						MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
				}
				finally
				{
					if (binWriter != null) binWriter.Close();
					binWriter = null;
				}
			}
			else
			{
				this.MenuItem_FileSaveAsClick(sender, e);
			}
		}

		/// <summary>
		/// Merges a file into the current state instead of replacing it. The model is merged with
		/// AddAndMerge, input lines are appended, and output records are appended with only the new
		/// ones drawn. fPath is kept, and savedFlag is cleared because the merged data exist in no
		/// file yet.
		/// </summary>
		private void MenuItem_FileLoadClick(object sender, RoutedEventArgs e)
		{
			BinaryReader binReader = null;

			try
			{
				if (this.questionForCancellation()) return;

				if (this.openFileDialog1.ShowDialog() == true)
				{
					FileStream fStream = new FileStream(this.openFileDialog1.FileName, FileMode.OpenOrCreate, FileAccess.Read);
					binReader = new BinaryReader(fStream);

					// Unlike Open, this does not call MCVarious.resetVACoordSys_List, so the
					// coordinate systems already registered stay in that list while the file's
					// model is merged in.
					MCAnaModel ReadInModel = new MCAnaModel();

					if (fStream.Length > 0)
					{
						for (SelvaVelFileFid fileID = (SelvaVelFileFid)binReader.ReadInt32(); fileID != SelvaVelFileFid.FID_END; fileID = (SelvaVelFileFid)binReader.ReadInt32())
						{
							switch (fileID)
							{
								case SelvaVelFileFid.FID_MCANA_FILE_VERSION:
									MCVersionNumber fileVersionNumberFromFile = new MCVersionNumber();
									if (!fileVersionNumberFromFile.readFromFile(binReader))
									{
										MessageBox.Show("Fehler beim Lesen der Datei! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}
									else if (!fileVersionNumberFromFile.isThisApplication())
									{
										MessageBox.Show("Fehler beim Lesen der Datei!\r\n\nDie Datei ist nicht für diese Anwendung!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}
									else if (MCVersionNumber.VersionCompare(fileVersionNumberFromFile, MCUpwardPortables.mcVersionNumber_currentFileFormat) > 0)
									{
										MessageBox.Show("Fehler beim Lesen der Datei!\r\n\nDas Dateiformat ist von einer neueren, höheren Version und kann nicht eingelesen werden. " +
											"Installieren Sie zuerst eine neuere Version von SelvaVel, mindestens aber " + fileVersionNumberFromFile.getVersionString() + ", um " +
											"diese Datei lesen zu können.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Asterisk);
										return;
									}
									break;

								case SelvaVelFileFid.FID_MCANA_CODE_VERSION:
									MCVersionNumber codeVersionNumberFromFile = new MCVersionNumber();
									if (!codeVersionNumberFromFile.readFromFile(binReader))
									{
										MessageBox.Show("Fehler beim Lesen der Datei! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}
									break;

								case SelvaVelFileFid.FID_MCANA_ANALYTICS_MODEL:
									if (!ReadInModel.readFromFile(binReader))
									{
										MessageBox.Show("Fehler beim Lesen der Datei! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}

									// The replaceElementsAtLoad setting from the main options goes
									// to AddAndMerge. A false return only warns, and processing
									// continues with the consistency step.
									if (!this.mcAnaModel.AddAndMerge(ReadInModel, MCOptions.getMainOptionElement().replaceElementsAtLoad))
									{
										MessageBox.Show("Fehler bei der Datenfusion der geladenen Daten mit den vorherigen Daten!\r\nEs sind Datenfehler bei der Zuordnung von Koordinatensystemen der Vektoranalysis aufgetreten!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
									}
									string[] cycDefinedVariables;
									string excStr;
									if (!mcAnaModel.resolveConsistency(out cycDefinedVariables, out excStr))
									{
										MessageBox.Show(excStr + "\r\n\nEine nochmalige Überprüfung kann im Menüordner 'Datei'->'Konsistenz-Überprüfung' vorgenommen werden.", "Fehler in der Datenintegrität!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
									}

									this.updateDataGrids(mcAnaModel);
									this.updateUserSettings(mcAnaModel.mcSettings);
									this.savedFlag = false;
									break;

								case SelvaVelFileFid.FID_MCANA_INPUT_RTB:
									// Drops the current last input line if it is the empty line
									// waiting for input (at most 2 characters, as in rtbIn_Drop),
									// before the loaded lines are appended.
									if (inList.ListItems.Count > 0)
									{
										ListItem lastListItem = inList.ListItems.LastListItem;
										if (new TextRange(lastListItem.ContentStart, lastListItem.ContentEnd).Text.Length <= 2) inList.ListItems.Remove(lastListItem);
									}

									if (!this.rtbIn_readFromFile(binReader))
									{
										MessageBox.Show("Fehler beim Lesen der Datei!\r\nEingabeinhalte konnten nicht geladen werden", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}

									this.rtbIn.ScrollToEnd();
									break;

								case SelvaVelFileFid.FID_MCANA_OUTPUT_RTB:
									// Counts the records before reading so that only those
									// appended from this file are rendered. Example: with 4
									// records present and 3 read, indices 4 to 6 are drawn.
									int temp_outListCountLength = this.outListForFile.Count;

									if (!this.rtbOut_readFromFile(binReader))
									{
										MessageBox.Show("Fehler beim Lesen der Datei!\r\nAusgabeinhalte konnten nicht geladen werden", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
										return;
									}

									for (int i = temp_outListCountLength; i < this.outListForFile.Count; i++) rtbOut_addLineElement(this.outListForFile[i]);

									this.scrView_rtbOut.ScrollToEnd();
									break;

								default:
									MessageBox.Show("Fehler beim Laden der Datei!\r\nUnbekanntes Datenelement!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
									return;
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
			finally
			{
				if (binReader != null) binReader.Close();
				binReader = null;
			}
		}
		/// <summary>
		/// The dialog receives the model's own options object. On success the data count as changed
		/// and the grids are rebuilt.
		/// </summary>
		private void MenuItem_FileOptionsClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				MCWindowFileOptions winFileOptions = new MCWindowFileOptions(this.mcAnaModel.mcOptions);
				if (winFileOptions.ShowDialog() == true)
				{
					this.savedFlag = false;
					this.updateDataGrids(this.mcAnaModel);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		/// <summary>
		/// Runs consistencyCheck on the current model and shows either its message or a
		/// confirmation. Unlike the load paths, it does not call resolveConsistency.
		/// </summary>
		private void MenuItem_FileConsistencyCheckClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				string[] cycDefinedVariables;
				string excStr;

				if (!this.mcAnaModel.consistencyCheck(out cycDefinedVariables, out excStr))
				{
					MessageBox.Show(excStr, "Fehler in der Datenintegrität!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				else
				{
					MessageBox.Show("Die Datenlisten wurden überprüft. Es wurden keine kritisch rekursiven Abhängigkeiten gefunden!", "Nachricht:", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		private void MenuItem_FileExitClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

        #endregion menu.File

        #region menu.Edit
        /// <summary>
        /// Dispatches on the clicked menu item. The two export items write a text box to a file
        /// directly. The others open a modal dialog on the model, and a true dialog result marks
        /// the data unsaved and rebuilds the grids.
        /// </summary>
        private void MenuItem_Edit_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				Window editWindow = null;

				if (sender == this.menuItemEditExportOutWindow)
				{
					this.rtb_Export(this.rtbOut);
				}
				else if (sender == this.menuItemEditExportInWindow)
				{
					this.rtb_Export(this.rtbIn);
				}
				else if (sender == menuItemEditExportMatrix)
				{
					editWindow = new MCWindowEditMatrixExport(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == menuItemEditExportDataset)
				{
					editWindow = new MCWindowEditDatasetExport(this.mcAnaModel);
				}
				else if (sender == menuItemEditImportMatrix)
				{
					editWindow = new MCWindowEditMatrixImport(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}

				// Stays null for the export items and for any sender not listed, so no dialog
				// opens.
				if (editWindow != null)
                {
					if (editWindow.ShowDialog() == true)
					{
						this.savedFlag = false;
						this.updateDataGrids(this.mcAnaModel);
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
        #endregion menu.Edit

        #region menu.Define
        /// <summary>
        /// Each definition item opens its own dialog on the model's lists; the scalar, matrix and
        /// VA dialogs also get the VA element list. Confirming any of them marks the data unsaved
        /// and refreshes the grids.
        /// </summary>
        private void MenuItem_Def_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				Window defWindow = null;

				if (sender == this.menuItemDefScalar)
				{
					defWindow = new MCWindowDefScalarOverview(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}
				else if (sender == this.menuItemDefVecMat)
				{
					defWindow = new MCWindowDefMatrixOverview(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}
				else if (sender == this.menuItemDefFunction)
				{
					defWindow = new MCWindowDefFct(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemDefDataset)
				{
					defWindow = new MCWindowEditDatasetExport(this.mcAnaModel);
				}
				else if (sender == this.menuItemDefVACoordSys)
				{
					defWindow = new MCWindowVADefCoordSys(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}
				else if (sender == this.menuItemDefVAPosVector)
				{
					defWindow = new MCWindowVADefPosVector(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}
				else if (sender == this.menuItemDefVAScalarField)
				{
					defWindow = new MCWindowVADefScalarField(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}
				else if (sender == this.menuItemDefVAVectorField)
				{
					defWindow = new MCWindowVADefVectorField(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}
				else if (sender == this.menuItemDefValueGuideline)
				{
					defWindow = new MCWindowDefValueGuideline(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}

				if (defWindow != null)
                {
					if (defWindow.ShowDialog() == true)
					{
						this.savedFlag = false;
						this.updateDataGrids(this.mcAnaModel);
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
        #endregion menu.Define

        #region menu.Operation
        /// <summary>
        /// Picks the solve window by sender and shows it modally; a true result counts as a change
        /// to the model.
        /// </summary>
        private void MenuItem_OpSolve_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				Window workWindow = null;

				if (sender == this.menuItemOpSolveAxB)
				{
					workWindow = new MCWindowOpSolveAxb(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpSolveEquation)
				{
					workWindow = new MCWindowOpSolveEquation(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}

				if (workWindow != null)
                {
					if (workWindow.ShowDialog() == true)
					{
						this.savedFlag = false;
						this.updateDataGrids(this.mcAnaModel);
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Opens one of the 3D vector dialogs by sender; a true result marks the data unsaved and
		/// rebuilds the grids.
		/// </summary>
		private void MenuItem_Op3DVector_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				Window workWindow = null;

				if (sender == this.menuItemOp3dVectorTransposed)
				{
					workWindow = new MCWindowOp3DVectorTransposed(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOp3dVectorBasics)
				{
					workWindow = new MCWindowOp3DVectorOps(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOp3dVectorLen)
				{
					workWindow = new MCWindowOp3DVectorLen(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}

				if (workWindow != null)
                {
					if (workWindow.ShowDialog() == true)
					{
						this.savedFlag = false;
						this.updateDataGrids(this.mcAnaModel);
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		/// <summary>
		/// Opens one of the matrix operation dialogs by sender, with the same unsaved-and-refresh
		/// handling after a true result.
		/// </summary>
		private void MenuItem_OpMatrix_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				Window workWindow = null;

				if (sender == this.menuItemOpMatrixInverse)
				{
					workWindow = new MCWindowOpMatrixInverse(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpMatrixPseudoInv)
				{
					workWindow = new MCWindowOpMatrixPseudoInverse(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpMatrixLU)
				{
					workWindow = new MCWindowOpMatrixLU(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpMatrixDet)
				{
					workWindow = new MCWindowOpMatrixDet(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpMatrixEigenvalues)
				{
					workWindow = new MCWindowOpMatrixEigenvalues(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpMatrixTransposed)
				{
					workWindow = new MCWindowOpMatrixTransposed(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpMatrixBasics)
				{
					workWindow = new MCWindowOpMatrixBasics(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}

				if (workWindow != null)
                {
					if (workWindow.ShowDialog() == true)
					{
						this.savedFlag = false;
						this.updateDataGrids(this.mcAnaModel);
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		/// <summary>
		/// Opens one of the function operation dialogs by sender, with the same handling after a
		/// true result.
		/// </summary>
		private void MenuItem_OpFunctions_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				Window workWindow = null;

				if (sender == this.menuItemOpFctDiff)
				{
					workWindow = new MCWindowOpFctDiff(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpFctInt)
				{
					workWindow = new MCWindowOpFctInt(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpFctNullstellen)
				{
					workWindow = new MCWindowOpFctNullstellen(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpFctPolDiv)
				{
					workWindow = new MCWindowOpFctPolDiv(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}
				else if (sender == this.menuItemOpFctPbz)
				{
					workWindow = new MCWindowOpFctPbz(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				}

				if (workWindow != null)
                {
					if (workWindow.ShowDialog() == true)
					{
						this.savedFlag = false;
						this.updateDataGrids(this.mcAnaModel);
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		/// <summary>
		/// Opens one of the vector analysis dialogs by sender; these also receive the VA element
		/// list.
		/// </summary>
		private void MenuItem_OpVA_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				Window workWindow = null;

				if (sender == this.menuItemOpVASpaceCurve)
				{
					workWindow = new MCWindowVAOpSpaceCurve(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}
				else if (sender == this.menuItemOpVAGradDivRot)
				{
					workWindow = new MCWindowVAOpBasicNabla(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}
				else if (sender == this.menuItemOpVACurveInt)
				{
					workWindow = new MCWindowVAOpBasicCurveIntegral(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}
				else if (sender == this.menuItemOpVASurfaceInt)
				{
					workWindow = new MCWindowVAOpBasicSurfaceIntegral(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}
				else if (sender == this.menuItemOpVAVolumeInt)
				{
					workWindow = new MCWindowVAOpBasicVolumeIntegral(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList);
				}

				if (workWindow != null)
                {
					if (workWindow.ShowDialog() == true)
					{
						this.savedFlag = false;
						this.updateDataGrids(this.mcAnaModel);
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}

		#endregion menu.Operation

		#region menu.Help
		/// <summary>
		/// Opens the compiled help file through the Windows Forms help helper. Unlike the other
		/// handlers, it does not call questionForCancellation first.
		/// </summary>
		private void MenuItem_HelpHelpClick(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm");
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}

		private void MenuItem_HelpAboutClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				MCWindowHelpAbout winHelpAbout = new MCWindowHelpAbout();
				winHelpAbout.ShowDialog();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		#endregion menu.Help

		#region menu.Extra
		/// <summary>
		/// Starts the value update on a pool thread. The worker gets references to the model's four
		/// lists, not copies, and the wait cursor is set before the task starts. The title is
		/// marked unsaved straight away, before any result arrives.
		/// </summary>
		private void MenuItem_OpValueUpdateClick(object sender, RoutedEventArgs e)
		{
			MCVarious.MCValueUpdateObjPassed mcObjPassed;

			try
			{
				if (this.questionForCancellation()) return;

				this.savedFlag = false;

				mcObjPassed = new MCVarious.MCValueUpdateObjPassed();

				mcObjPassed.mcScalarList = this.mcAnaModel.mcScalarList;
				mcObjPassed.mcMatList = this.mcAnaModel.mcMatList;
				mcObjPassed.mcFctList = this.mcAnaModel.mcFctList;
				mcObjPassed.mcVAElementList = this.mcAnaModel.mcVAElementList;

				this.dialogIsEnabled(false, MCTaskTypeInUse.VALUE_UPDATE);

				this.valueUpdateActionWorker_Task = Task.Factory.StartNew(() => this.valueUpdateActionWorker(mcObjPassed), cancellationToken);

			}
			catch
			{
				// Reached only if building the parameter object or starting the task throws; the
				// cursor is restored before the message.
				this.dialogIsEnabled(true, MCTaskTypeInUse.VALUE_UPDATE);
				MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
				return;
			}
		}
		
		/// <summary>
		/// Runs on the UI thread through Dispatcher.Invoke. It restores the cursor and then reports
		/// by return code: NO_ERROR shows excStr as an information message, while EXCEPTION and the
		/// other codes show an error that includes the code name. After the message the grids are
		/// rebuilt.
		/// </summary>
		private void showValueUpdateActionWorkerResult(MCVarious.MCValueUpdateObjPassed mcObjPassed)
		{
            try
            {
				this.dialogIsEnabled(true, MCTaskTypeInUse.VALUE_UPDATE);

				MCVarious.MCValueUpdateObjPassed.RCCode rc = mcObjPassed.rc;

				if (rc == MCVarious.MCValueUpdateObjPassed.RCCode.EXCEPTION)
				{
					MessageBox.Show("Exception im Werte-Update aufgetreten!\r\nrc=[" + rc.ToString() + "]\r\n" + mcObjPassed.excStr, "Fehler");
				}
				else if (rc == MCVarious.MCValueUpdateObjPassed.RCCode.NO_ERROR)
				{
					MessageBox.Show(mcObjPassed.excStr, "Nachricht:", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				else if (rc == MCVarious.MCValueUpdateObjPassed.RCCode.CANCELLED_BY_USER)
				{
					MessageBox.Show("Fehler im Werte-Update aufgetreten!\r\n\nrc=[" + rc.ToString() + "]\r\n", "Fehler", MessageBoxButton.OKCancel);
				}
				else
				{
					MessageBox.Show("Fehler im Werte-Update aufgetreten!\r\nrc=[" + rc.ToString() + "]\r\n" + mcObjPassed.excStr, "Fehler", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
				}

				this.updateDataGrids(mcAnaModel);

			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Runs on the pool thread. Only an exception that escapes MCVarious.valueUpdate is
		/// translated here, into CANCELLED_BY_USER for a cancellation and EXCEPTION otherwise.
		/// Dispatcher.Invoke blocks until the UI handler and its message box return, so the task
		/// ends only after the user has seen the result.
		/// </summary>
		private void valueUpdateActionWorker(Object obj_para)
		{		
			MCVarious.MCValueUpdateObjPassed mcObjPassed = (MCVarious.MCValueUpdateObjPassed)obj_para;
			
			try
			{
				MCVarious.valueUpdate(mcObjPassed);
			}
			catch (Exception e)
			{
				mcObjPassed.excStr = "Unerwartete Exception:\r\n\n" + e.Message;
				mcObjPassed.rc = (isOperationCanceledException(e))
					? MCVarious.MCValueUpdateObjPassed.RCCode.CANCELLED_BY_USER
					: MCVarious.MCValueUpdateObjPassed.RCCode.EXCEPTION;
			}

			this.Dispatcher.Invoke(new showUpdateActionWorkerResultDelegate(showValueUpdateActionWorkerResult), new Object[] { mcObjPassed });
		}

        #endregion menu.Extra


        /// <summary>
        /// Clears the input box to a single empty line; the model is not touched.
        /// </summary>
        private void buttonResetIn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				this.rtbIn_Reset();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		/// <summary>
		/// Clears the output box together with its saved records; the model is not touched.
		/// </summary>
		private void buttonResetOut_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				this.rtbOut_Reset();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Both a selection change and a double click insert the selected symbol, so
		/// double-clicking an entry that is already selected inserts it again.
		/// </summary>
		private void comboBoxGreekSymbol_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			transferGreekSymbol();
		}
		private void comboBoxGreekSymbol_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			transferGreekSymbol();
		}
		/// <summary>
		/// Inserts the symbol for the selected entry at the end of the input selection. It then
		/// moves the caret one character to the right, so the caret lands behind the inserted text.
		/// </summary>
		private void transferGreekSymbol()
		{
            try
            {
				if (comboBoxGreekSymbol.SelectedItem != null)
				{
					TextPointer endP = rtbIn.Selection.End;
					endP.InsertTextInRun(MCExpression.MCGreekSymbolLetter.getSymbolFromEntryString(comboBoxGreekSymbol.SelectedItem.ToString()));
					EditingCommands.MoveRightByCharacter.Execute(null, rtbIn);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		/// <summary>
		/// Both controls write straight into the current model's settings. A model that replaces
		/// this one brings its own values, which updateUserSettings then shows.
		/// </summary>
		private void checkBoxSymbolic_Checked(object sender, RoutedEventArgs e)
		{
			mcAnaModel.mcSettings.symbolic = checkBoxSymbolic.IsChecked == true;
		}
		private void numericUpDownDigits_ValueChanged(object sender, EventArgs e)
		{
			mcAnaModel.mcSettings.digits = (int)(this.numericUpDownDigits.Value);
		}
		/// <summary>
		/// Pushes stored settings into the controls after a model is created, opened, loaded or
		/// dropped in.
		/// </summary>
		private void updateUserSettings(MCSettings mcSettings)
		{
			this.checkBoxSymbolic.IsChecked = mcSettings.symbolic;
			this.numericUpDownDigits.Value = mcSettings.digits;
		}


		/// <summary>
		/// Rebuilds the scalar grid from scratch: one row per scalar with its name and display
		/// string, followed by one blank row. Double-clicking the blank row opens the define dialog
		/// for a new scalar.
		/// </summary>
		private void updateDataGrid_Scalar(List<MCScalar> pOSL)
		{
			MCMainWindowScalarDataGridItem tmpItem;
			List<MCMainWindowScalarDataGridItem> tmpList = new List<MCMainWindowScalarDataGridItem>();
			tmpList.Clear();

			foreach (var item in pOSL)
			{
				tmpItem = new MCMainWindowScalarDataGridItem();

				tmpItem.name = item.name;

				tmpItem.valueStr = item.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);

				tmpList.Add(tmpItem);
			}

			tmpItem = new MCMainWindowScalarDataGridItem();
			tmpList.Add(tmpItem);

			this.dataGridMCScalars.ItemsSource = tmpList;

			// Resetting the widths to SizeToCells makes the columns fit the new content.
			this.dataGridScalarColScalar.Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
			this.dataGridScalarColValue.Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
		}

		/// <summary>
		/// Each matrix row shows its name, its size as (rows x columns) with a trailing star for 3D
		/// vectors, and its value type; a type outside the three listed leaves the column blank.
		/// Example: a 3x1 3D vector shows "(3x1)*".
		/// </summary>
		private void updateDataGrid_Matrix(List<MCMat> pOML)
		{
			MCMainWindowMatrixDataGridItem tmpItem;
			List<MCMainWindowMatrixDataGridItem> tmpList = new List<MCMainWindowMatrixDataGridItem>();
			tmpList.Clear();

			foreach (var item in pOML)
			{
				tmpItem = new MCMainWindowMatrixDataGridItem();

				tmpItem.name = item.name;
				tmpItem.dim = "(" + item.rows.ToString() + "x" + item.columns.ToString() + ")";
				if (item.is3dVector) tmpItem.dim += "*";

				switch (item.getMatrixType())
				{
					case MCMat.MCMatValueType.REAL:
						tmpItem.type = "reell";
						break;
					case MCMat.MCMatValueType.COMPLEX:
						tmpItem.type = "komplex";
						break;
					case MCMat.MCMatValueType.DRAFT:
						tmpItem.type = "Entwurf";
						break;
					default:
						break;
				}

				tmpList.Add(tmpItem);
			}

			tmpItem = new MCMainWindowMatrixDataGridItem();
			tmpList.Add(tmpItem);

			this.dataGridMCMats.ItemsSource = tmpList;

			this.dataGridMatrixColMatrix.Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
			this.dataGridMatrixColDim.Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
			this.dataGridMatrixColType.Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
		}
		/// <summary>
		/// Function rows show the name and, when the function has a target, an arrow followed by
		/// the target name.
		/// </summary>
		private void updateDataGrid_Fct(List<MCFct> pOFL)
		{
			MCMainWindowFctDataGridItem tmpItem;
			List<MCMainWindowFctDataGridItem> tmpList = new List<MCMainWindowFctDataGridItem>();
			tmpList.Clear();

			foreach (var item in pOFL)
			{
				tmpItem = new MCMainWindowFctDataGridItem();

				tmpItem.name = item.name;

				if (item.hasTarget())
				{
					tmpItem.target = "→ " + item.targetName;
				}

				tmpList.Add(tmpItem);
			}

			tmpItem = new MCMainWindowFctDataGridItem();
			tmpList.Add(tmpItem);

			this.dataGridMCFcts.ItemsSource = tmpList;

			this.dataGridFctColFct.Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
			this.dataGridFctColTarget.Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
		}

		/// <summary>
		/// VA rows show the name and a type label; draft elements get their label in parentheses,
		/// for example "(Vektorfeld)".
		/// </summary>
		private void updateDataGrid_VAElement(List<VAElement> pOVAL)
		{
			MCMainWindowVAElementDataGridItem tmpItem;
			List<MCMainWindowVAElementDataGridItem> tmpList = new List<MCMainWindowVAElementDataGridItem>();
			tmpList.Clear();

			foreach (var item in pOVAL)
			{
				tmpItem = new MCMainWindowVAElementDataGridItem();
				tmpItem.name = item.name;

				switch (item.getVAElementType())
                {
					case VAElement.VAElement_Type.UNDEF:
						tmpItem.type = "Undef";
						break;

					case VAElement.VAElement_Type.VAELEMENT_BASECLASS:
						tmpItem.type = "Base-Class";
						break;

					case VAElement.VAElement_Type.COORD_SYS:
						tmpItem.type = "Koord.-System";
						break;

					case VAElement.VAElement_Type.SPACECURVE:
						tmpItem.type = "Raumkurve";
						break;

					case VAElement.VAElement_Type.SCALARFIELD:
						tmpItem.type = "Skalarfeld";
						break;

					case VAElement.VAElement_Type.VECTORFIELD:
						tmpItem.type = "Vektorfeld";
						break;

					case VAElement.VAElement_Type.POSITIONVECTOR:
						tmpItem.type = "parametr. Vektor";
						break;

					case VAElement.VAElement_Type.FIELDVECTOR:
						tmpItem.type = "Feld-Vektor";
						break;

					case VAElement.VAElement_Type.SURFACE:
						tmpItem.type = "Fläche";
						break;

					case VAElement.VAElement_Type.VOLUME:
						tmpItem.type = "Volumen";
						break;
				}

				if (item.isDraft) tmpItem.type = "(" + tmpItem.type + ")";

				tmpList.Add(tmpItem);
			}

			tmpItem = new MCMainWindowVAElementDataGridItem();
			tmpList.Add(tmpItem);

			this.dataGridVAEle.ItemsSource = tmpList;

			this.dataGridVAEleColVAEle.Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
			this.dataGridVAEleColType.Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
		}

		/// <summary>
		/// Refreshes all four grids, then warns when one name is used in more than one of the
		/// scalar, matrix and function lists. Scalars are checked against matrices and functions,
		/// and matrices against functions; VA elements are not part of the check. Every load and
		/// every confirmed dialog calls this, so the warning comes back after each change while a
		/// duplicate remains.
		/// </summary>
		private void updateDataGrids(MCAnaModel mcModel)
		{
            #region DataGrid Scalar, Matrix, Fct, VAElem
            this.updateDataGrid_Scalar(mcModel.mcScalarList);
			this.updateDataGrid_Matrix(mcModel.mcMatList);
			this.updateDataGrid_Fct(mcModel.mcFctList);
			this.updateDataGrid_VAElement(mcModel.mcVAElementList);
			#endregion;

			#region check name occurence - warning at load data
			int identicalItemsCnt = 0;
			const int Const_maxSimilarNameListLength = 5;
			string[] similarNameList = new string[Const_maxSimilarNameListLength];

			foreach (MCScalar mcs in mcModel.mcScalarList)
            {
                // A scalar whose name is also used by a matrix or a function counts once, even if
                // it clashes with both.
                if (mcModel.mcMatList.Find(x => string.Compare(x.name, mcs.name) == 0) != null
					|| mcModel.mcFctList.Find(x => string.Compare(x.name, mcs.name) == 0) != null)
                {
                    // The count keeps growing past the array size, so the message can state the
                    // total while naming only the first five.
                    if (identicalItemsCnt < Const_maxSimilarNameListLength) similarNameList[identicalItemsCnt] = mcs.name;
					identicalItemsCnt++;
				}
			}
            
			foreach (MCMat mcm in mcModel.mcMatList)
			{
				if (mcModel.mcFctList.Find(x => string.Compare(x.name, mcm.name) == 0) != null)
				{
					if (identicalItemsCnt < Const_maxSimilarNameListLength) similarNameList[identicalItemsCnt] = mcm.name;
					identicalItemsCnt++;
				}
			}

			if (identicalItemsCnt > 0)
			{
				string messageStr = "Es wurden [" + identicalItemsCnt.ToString() + "] Namen gefunden, die mehrfach als Bezeichner für Skalare, Matrizen oder Funktionen verwendet wurden!\r\n" +
					"Dies könnte zu Komplikationen bei der Erkennung in mathematischen Ausdrücken führen! Es ist ratsam, eindeutige Bezeichner zu vergeben.\r\n( ";
				// Names are joined with commas up to the fifth. Example: two clashes, a and b,
				// give "( a, b )". Seven clashes give the first five names followed by " ... )",
				// with no comma after the fifth.
				for (int i = 0; i < identicalItemsCnt && i < Const_maxSimilarNameListLength; i++)
                {
					messageStr += similarNameList[i];
					if ((i + 1 < identicalItemsCnt) && (i + 1 < Const_maxSimilarNameListLength)) messageStr += ", ";
				}

                messageStr += (identicalItemsCnt > Const_maxSimilarNameListLength) ? " ... )" : " )";


				MessageBox.Show(messageStr, "Warnung!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			#endregion;

		}//updateDataGrids end

		#region dataGrid events
		/// <summary>
		/// Double-clicking a grid opens the edit dialog for the selected row, or a new-item dialog
		/// when the blank row is selected.
		/// </summary>
		private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				this.dataGrid_DefineAndEditItem(sender);
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}

		private void dataGrid_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				// The handler is wired to both KeyDown and PreviewKeyDown. Skipping repeats limits
				// a held key to one delete per press, and Handled keeps the KeyDown that follows the
				// PreviewKeyDown from deleting a second row.
				if (e.Key == Key.Delete)
				{
					if (!e.IsRepeat)
					{
						if (this.questionForCancellation()) return;

						this.dataGrid_DeleteSelectedItem(sender);
						e.Handled = true;
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Routes the context menu items of all four grids by sender to edit, rename, copy or
		/// delete.
		/// </summary>
		private void dataGrid_ContextMenuItemClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.questionForCancellation()) return;

				if (sender == this.contextMenuItemEditScalar ||
					sender == this.contextMenuItemEditMatrix ||
					sender == this.contextMenuItemEditFct ||
					sender == this.contextMenuItemEditVAElement)
				{
					this.dataGrid_DefineAndEditItem(sender);
				}
				else if (sender == this.contextMenuItemRenameScalar ||
						sender == this.contextMenuItemRenameMatrix ||
						sender == this.contextMenuItemRenameFct ||
						sender == this.contextMenuItemRenameVAElement)
				{
					this.dataGrid_RenameSelectedItem(sender);
				}
				else if (sender == this.contextMenuItemCopyScalar ||
						sender == this.contextMenuItemCopyMatrix ||
						sender == this.contextMenuItemCopyFct ||
						sender == this.contextMenuItemCopyVAElement)
				{
					this.dataGrid_MakeCopyOfSelectedItem(sender);
				}
				else if (sender == this.contextMenuItemRemoveScalar ||
						sender == this.contextMenuItemRemoveMatrix ||
						sender == this.contextMenuItemRemoveFct ||
						sender == this.contextMenuItemRemoveVAElement)
				{
					this.dataGrid_DeleteSelectedItem(sender);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// The sender is a grid or an edit context item. The selected row's name is looked up, and
		/// an empty name stands for a new item. Scalars and functions pass the name to their dialog
		/// in either case. An existing matrix opens the data dialog, and an unknown name opens the
		/// definition dialog. VA elements open only when found, with the dialog chosen by element
		/// type.
		/// </summary>
		private void dataGrid_DefineAndEditItem(Object sender)
        {
			String tmpName;

			if (sender == dataGridMCScalars || sender == this.contextMenuItemEditScalar)
			{
				tmpName = ((MCMainWindowScalarDataGridItem)(this.dataGridMCScalars.SelectedItem))?.name ?? String.Empty;

				MCWindowDefScalar mcInVarDialog = new MCWindowDefScalar(mcAnaModel.mcScalarList, mcAnaModel.mcMatList, mcAnaModel.mcFctList, tmpName);
				if (mcInVarDialog.ShowDialog() == true)
				{
					this.savedFlag = false;
					this.updateDataGrids(this.mcAnaModel);
				}
				return;
			}
			else if (sender == dataGridMCMats || sender == this.contextMenuItemEditMatrix)
			{
				tmpName = ((MCMainWindowMatrixDataGridItem)(this.dataGridMCMats.SelectedItem))?.name ?? String.Empty;

				MCMat tmpMat = this.mcAnaModel.mcMatList.Find(x => String.Compare(x.name, tmpName) == 0);
				if (tmpMat != null)
				{
					MCWindowDefMatrixData mcInMatDialog = new MCWindowDefMatrixData(mcAnaModel.mcScalarList, mcAnaModel.mcMatList, mcAnaModel.mcFctList, tmpMat);
					if (mcInMatDialog.ShowDialog() == true)
					{
						this.savedFlag = false;
						this.updateDataGrids(this.mcAnaModel);
					}
					mcInMatDialog.Dispose();
				}
				else
				{
					// The name is cleared so the definition dialog starts empty even when the
					// selected name matched no matrix.
					tmpName = string.Empty;
					MCWindowDefMatrix mcInMatDialog = new MCWindowDefMatrix(mcAnaModel.mcScalarList, mcAnaModel.mcMatList, mcAnaModel.mcFctList, tmpName);
					if (mcInMatDialog.ShowDialog() == true)
					{
						this.savedFlag = false;
						this.updateDataGrids(this.mcAnaModel);
					}
				}

				return;

			}
			else if (sender == dataGridMCFcts || sender == this.contextMenuItemEditFct)
			{
				tmpName = ((MCMainWindowFctDataGridItem)(this.dataGridMCFcts.SelectedItem))?.name ?? String.Empty;

				MCWindowDefFct mcInFctDialog = new MCWindowDefFct(mcAnaModel.mcScalarList, mcAnaModel.mcMatList, mcAnaModel.mcFctList, tmpName);

				if (mcInFctDialog.ShowDialog() == true)
				{
					this.savedFlag = false;
					this.updateDataGrids(this.mcAnaModel);
				}
				return;
			}
			else if (sender == dataGridVAEle || sender == this.contextMenuItemEditVAElement)
			{
				tmpName = ((MCMainWindowVAElementDataGridItem)(this.dataGridVAEle.SelectedItem))?.name ?? String.Empty;

				VAElement vaElem = this.mcAnaModel.mcVAElementList.Find(x => String.Compare(x.name, tmpName) == 0);
				if (vaElem != null)
                {
					Window workWindow = null;
					switch (vaElem.getVAElementType())
                    {
						case VAElement.VAElement_Type.COORD_SYS:
							workWindow = new MCWindowVADefCoordSys(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList, tmpName);
							break;

						case VAElement.VAElement_Type.SPACECURVE:
							workWindow = new MCWindowVAOpSpaceCurve(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList, tmpName);
							break;

						case VAElement.VAElement_Type.SCALARFIELD:
							workWindow = new MCWindowVADefScalarField(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList, tmpName);
							break;

						case VAElement.VAElement_Type.VECTORFIELD:
							workWindow = new MCWindowVADefVectorField(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList, tmpName);
							break;

						case VAElement.VAElement_Type.POSITIONVECTOR:
							workWindow = new MCWindowVADefPosVector(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList, tmpName);
							break;

						case VAElement.VAElement_Type.FIELDVECTOR:
							workWindow = new MCWindowVADefFieldVector(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, this.mcAnaModel.mcVAElementList, tmpName);
							break;

						// These types have no editing dialog here, so double-clicking them does
						// nothing.
						case VAElement.VAElement_Type.UNDEF:
						case VAElement.VAElement_Type.VAELEMENT_BASECLASS:
						case VAElement.VAElement_Type.SURFACE:
						case VAElement.VAElement_Type.VOLUME:
						default:
							break;
					}
					
					if (workWindow != null)
                    {
						if (workWindow.ShowDialog() == true)
						{
							this.savedFlag = false;
							this.updateDataGrids(this.mcAnaModel);
						}
					}
				}
			}
		}

		/// <summary>
		/// The rename dialog receives the whole model, the selected name (empty for the blank row)
		/// and the list it comes from. UNDEF remains only for a sender not listed here.
		/// </summary>
		private void dataGrid_RenameSelectedItem(Object sender)
		{
			string tmpName = string.Empty;
			MCWindowDefSymbolRename.MCListTypeIndex tmpListTypeIndex = MCWindowDefSymbolRename.MCListTypeIndex.UNDEF;

			if (sender == contextMenuItemRenameScalar)
			{
				tmpName = ((MCMainWindowScalarDataGridItem)(this.dataGridMCScalars.SelectedItem))?.name ?? string.Empty;
				tmpListTypeIndex = MCWindowDefSymbolRename.MCListTypeIndex.SCALAR;
			}
			else if (sender == contextMenuItemRenameMatrix)
			{
				tmpName = ((MCMainWindowMatrixDataGridItem)(this.dataGridMCMats.SelectedItem))?.name ?? string.Empty;
				tmpListTypeIndex = MCWindowDefSymbolRename.MCListTypeIndex.MATRIX;
			}
			else if (sender == contextMenuItemRenameFct)
			{
				tmpName = ((MCMainWindowFctDataGridItem)(this.dataGridMCFcts.SelectedItem))?.name ?? string.Empty;
				tmpListTypeIndex = MCWindowDefSymbolRename.MCListTypeIndex.FCT;
			}
			else if (sender == contextMenuItemRenameVAElement)
			{
				tmpName = ((MCMainWindowVAElementDataGridItem)(this.dataGridVAEle.SelectedItem))?.name ?? string.Empty;
				tmpListTypeIndex = MCWindowDefSymbolRename.MCListTypeIndex.VAELEMENT;
			}

			MCWindowDefSymbolRename mcInDialog = new MCWindowDefSymbolRename(this.mcAnaModel, tmpName, tmpListTypeIndex);
			if (mcInDialog.ShowDialog() == true)
			{
				this.savedFlag = false;
				this.updateDataGrids(this.mcAnaModel);
			}
		}

		/// <summary>
		/// Passes the same inputs as renaming to the copy dialog; a confirmed copy marks the data
		/// unsaved and refreshes the grids.
		/// </summary>
		private void dataGrid_MakeCopyOfSelectedItem(Object sender)
		{
			string tmpName = string.Empty;
			MCWindowDefSymbolCopy.MCListTypeIndex tmpListTypeIndex = MCWindowDefSymbolCopy.MCListTypeIndex.UNDEF;

			if (sender == contextMenuItemCopyScalar)
			{
				tmpName = ((MCMainWindowScalarDataGridItem)(this.dataGridMCScalars.SelectedItem))?.name ?? string.Empty;
				tmpListTypeIndex = MCWindowDefSymbolCopy.MCListTypeIndex.SCALAR;
			}
			else if (sender == contextMenuItemCopyMatrix)
			{
				tmpName = ((MCMainWindowMatrixDataGridItem)(this.dataGridMCMats.SelectedItem))?.name ?? string.Empty;
				tmpListTypeIndex = MCWindowDefSymbolCopy.MCListTypeIndex.MATRIX;
			}
			else if (sender == contextMenuItemCopyFct)
			{
				tmpName = ((MCMainWindowFctDataGridItem)(this.dataGridMCFcts.SelectedItem))?.name ?? string.Empty;
				tmpListTypeIndex = MCWindowDefSymbolCopy.MCListTypeIndex.FCT;
			}
			else if (sender == contextMenuItemCopyVAElement)
			{
				tmpName = ((MCMainWindowVAElementDataGridItem)(this.dataGridVAEle.SelectedItem))?.name ?? string.Empty;
				tmpListTypeIndex = MCWindowDefSymbolCopy.MCListTypeIndex.VAELEMENT;
			}

			MCWindowDefSymbolCopy mcInDialog = new MCWindowDefSymbolCopy(this.mcAnaModel, tmpName, tmpListTypeIndex);
			if (mcInDialog.ShowDialog() == true)
			{
				this.savedFlag = false;
				this.updateDataGrids(this.mcAnaModel);
			}
		}

		/// <summary>
		/// Deletes the item of the selected row. List.Remove gets a fresh object holding only the
		/// selected name, so it relies on the element types' equality, and savedFlag is cleared
		/// only when something was removed. Afterwards the same row index is selected again. The
		/// next row moves under the selection, so repeated Delete presses remove consecutive items.
		/// </summary>
		private void dataGrid_DeleteSelectedItem(Object sender)
		{
			if (sender == dataGridMCScalars || sender == this.contextMenuItemRemoveScalar)
			{
				int selIndex = this.dataGridMCScalars.SelectedIndex;
				String selName = ((MCMainWindowScalarDataGridItem)(this.dataGridMCScalars.SelectedItem))?.name ?? string.Empty;
				if (this.mcAnaModel.mcScalarList.Remove(new MCScalar(selName, MCScalar.MCScalarType.INTERMEDIATE)))
				{
					this.savedFlag = false;
				}
				this.updateDataGrid_Scalar(this.mcAnaModel.mcScalarList);
				this.dataGridMCScalars.SelectedIndex = selIndex;
				this.dataGridMCScalars.CurrentItem = this.dataGridMCScalars.SelectedItem;
			}
			else if (sender == this.dataGridMCMats || sender == this.contextMenuItemRemoveMatrix)
			{
				int selIndex = this.dataGridMCMats.SelectedIndex;
				String selName = ((MCMainWindowMatrixDataGridItem)(this.dataGridMCMats.SelectedItem))?.name ?? string.Empty;
				if (this.mcAnaModel.mcMatList.Remove(new MCMat(selName)))
				{
					this.savedFlag = false;
				}
				this.updateDataGrid_Matrix(this.mcAnaModel.mcMatList);
				this.dataGridMCMats.SelectedIndex = selIndex;
				this.dataGridMCMats.CurrentItem = this.dataGridMCMats.SelectedItem;
			}
			else if (sender == this.dataGridMCFcts || sender == this.contextMenuItemRemoveFct)
			{
				int selIndex = this.dataGridMCFcts.SelectedIndex;
				String selName = ((MCMainWindowFctDataGridItem)(this.dataGridMCFcts.SelectedItem))?.name ?? string.Empty;
				if (this.mcAnaModel.mcFctList.Remove(new MCFct(selName)))
				{
					this.savedFlag = false;
				}
				this.updateDataGrid_Fct(this.mcAnaModel.mcFctList);
				this.dataGridMCFcts.SelectedIndex = selIndex;
				this.dataGridMCFcts.CurrentItem = this.dataGridMCFcts.SelectedItem;
			}
			else if (sender == this.dataGridVAEle || sender == contextMenuItemRemoveVAElement)
			{
				int selIndex = this.dataGridVAEle.SelectedIndex;
				String selName = ((MCMainWindowVAElementDataGridItem)(this.dataGridVAEle.SelectedItem))?.name ?? string.Empty;

				// A VA element that names a coordinate system is checked first. A user-defined
				// system may be deleted only while no VA element references it; a built-in one
				// never. Both refusals throw, and the calling handler catches the exception and
				// shows its text.
				VACoordSys vaCoordSys = MCVarious.vaCoordSys_List.Find(x => String.Compare(x.name, selName) == 0);
				if (vaCoordSys != null)
				{
					if (vaCoordSys.getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED)
					{
						List<VAElement> referenceList = new List<VAElement>();
						foreach(VAElement item in this.mcAnaModel.mcVAElementList)
						{
							if (item.referencesCoordSys(vaCoordSys)) referenceList.Add(item);
							// Collecting stops at six references: five are listed, and the sixth
							// only adds the trailing "...".
							if (referenceList.Count > Const_maxSimilarNameListLength) break;
						}
						if (referenceList.Count > 0)
						{
							string message = "Das zu löschende Koordinatensystem [" + selName + "] wird noch in folgenden Elementen referenziert - und kann nicht gelöscht werden:\r\n\r\n";
							for (int i = 0; i < Math.Min(referenceList.Count, Const_maxSimilarNameListLength); i++)
							{
								message += ("\t" + referenceList[i].name + "\r\n");
							}
							if (referenceList.Count > Const_maxSimilarNameListLength) message += ("\t...\r\n");
							throw new Exception(message);
						}
						else
						{
							if (MCVarious.vaCoordSys_List.Remove(vaCoordSys))
							{
								this.savedFlag = false;
							}
						}
					}
					else
					{
						throw new Exception("Das zu löschende Element [" + selName + "] ist ein fest codiertes mitgeliefertes Koordinatensystem - und kann nicht gelöscht werden!");
					}
				}

				// Reached for ordinary VA elements and for a coordinate system that was just
				// removed from the shared list.
				if (this.mcAnaModel.mcVAElementList.Remove(new VAElement(selName)))
				{
					this.savedFlag = false;
				}
				this.updateDataGrid_VAElement(this.mcAnaModel.mcVAElementList);
				this.dataGridVAEle.SelectedIndex = selIndex;
				this.dataGridVAEle.CurrentItem = this.dataGridVAEle.SelectedItem;
			}
		}
		#endregion dataGrid events

		#region drag and drop object - from SelvaVel Model to embedding target, e.g. MVDgl or a system window
		/// <summary>
		/// Starts a drag from a grid's row header when the left button is pressed. The row's name
		/// is looked up in the matching model list, and that single element goes into a temporary
		/// model. A name that is not found, such as the blank row's, leaves the model null, and
		/// nothing is dragged.
		/// </summary>
		private void dataGrid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (e.ChangedButton != MouseButton.Left) return;
				if (e.LeftButton != MouseButtonState.Pressed) return;

				if (this.questionForCancellation()) return;

				MCAnaModel tmpMCAnaModel = null;

				if ((sender as DataGridRowHeader).DataContext is MCMainWindowFctDataGridItem)
				{
					string tmpName = (((MCMainWindowFctDataGridItem)(sender as DataGridRowHeader).DataContext))?.name ?? string.Empty;

					MCFct mcNewFct = mcAnaModel.mcFctList.Find(x => String.Compare(x.name, tmpName) == 0);
					if (mcNewFct != null)
					{
						tmpMCAnaModel = new MCAnaModel();
						// The temporary model holds the element object itself; here it is only
						// written to the temp file.
						tmpMCAnaModel.mcFctList.Add(mcNewFct);
					}
				}
				else if ((sender as DataGridRowHeader).DataContext is MCMainWindowScalarDataGridItem)
				{
					string tmpName = (((MCMainWindowScalarDataGridItem)(sender as DataGridRowHeader).DataContext))?.name ?? string.Empty;

					MCScalar mcNewScalar = mcAnaModel.mcScalarList.Find(x => String.Compare(x.name, tmpName) == 0);
					if (mcNewScalar != null)
					{
						tmpMCAnaModel = new MCAnaModel();
						tmpMCAnaModel.mcScalarList.Add(mcNewScalar);
					}
				}
				else if ((sender as DataGridRowHeader).DataContext is MCMainWindowMatrixDataGridItem)
				{
					string tmpName = (((MCMainWindowMatrixDataGridItem)(sender as DataGridRowHeader).DataContext))?.name ?? string.Empty;

					MCMat mcNewMat = mcAnaModel.mcMatList.Find(x => String.Compare(x.name, tmpName) == 0);
					if (mcNewMat != null)
					{
						tmpMCAnaModel = new MCAnaModel();
						tmpMCAnaModel.mcMatList.Add(mcNewMat);
					}
				}
				else if ((sender as DataGridRowHeader).DataContext is MCMainWindowVAElementDataGridItem)
				{
					string tmpName = (((MCMainWindowVAElementDataGridItem)(sender as DataGridRowHeader).DataContext))?.name ?? string.Empty;

					VAElement vaEle = mcAnaModel.mcVAElementList.Find(x => String.Compare(x.name, tmpName) == 0);
					if (vaEle != null)
					{
						tmpMCAnaModel = new MCAnaModel();
						tmpMCAnaModel.mcVAElementList.Add(vaEle);
					}
				}

				dragMCAnaModel((DataGridRowHeader)sender, tmpMCAnaModel);

			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		
		/// <summary>
		/// Writes the model to the fixed temp file and offers that path as a file drop with the
		/// Copy effect, so any target that accepts files can receive it. DoDragDrop returns only
		/// when the drag ends. A null model or a failed write starts no drag.
		/// </summary>
		public static void dragMCAnaModel(DependencyObject dragSource, MCAnaModel tmpMCAnaModel)
        {
			if (tmpMCAnaModel != null)
            {
                if (dragAndDrop_FileSave(mcAnaDragAndDropTmpFilePath, tmpMCAnaModel))
                {
					DataObject dragData = new DataObject(DataFormats.FileDrop, new String[] { mcAnaDragAndDropTmpFilePath });
					DragDrop.DoDragDrop(dragSource, dragData, DragDropEffects.Copy);
				}
			}
		}

		/// <summary>
		/// Writes the drag-and-drop stream: the drag-and-drop format version in place of the file
		/// version, then the code version, the model in its drag-and-drop form, and the end tag. On
		/// an exception it shows the text and returns false.
		/// </summary>
		private static bool dragAndDrop_FileSave(string fPath_writeTo, MCAnaModel tmpMCAnaModel)
		{
			BinaryWriter binWriter = null;
			bool retVal = true;

			try
			{
				binWriter = new BinaryWriter(new FileStream(fPath_writeTo, FileMode.OpenOrCreate, FileAccess.Write));

				binWriter.Write((int)SelvaVelFileFid.FID_MVCT_DRAGANDDROP_VERSION);
				mvctVersionNumber_currentDragAndDropFormat.writeToFile(binWriter);

				binWriter.Write((int)SelvaVelFileFid.FID_MCANA_CODE_VERSION);
				mcVersionNumber_currentCode.writeToFile(binWriter);

				binWriter.Write((int)SelvaVelFileFid.FID_MCANA_ANALYTICS_MODEL);
				tmpMCAnaModel.writeToTempFileForDragAndDrop(binWriter);

				binWriter.Write((int)SelvaVelFileFid.FID_END);
				binWriter.Flush();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
				retVal = false;
			}
			finally
			{
				if (binWriter != null) binWriter.Close();
				binWriter = null;
			}

			return retVal;
		}
		#endregion drag and drop object - from SelvaVel Model to embedding target, e.g. MVDgl or a system window

		#region drop object - from to SelvaVel Model to embedding target, e.g. MVDgl or a system window
		/// <summary>
		/// Shared DragOver logic. The effect starts as None and becomes Copy only when the target
		/// window is the last entry of Application.Current.Windows and the data hold at least one
		/// file path. Handled is set so that later handlers on the event route skip this event.
		/// </summary>
		static public void dragOver(Window mcWindow, DragEventArgs e)
		{
			try
			{
				e.Effects = DragDropEffects.None;

				List<string> windowNames = new List<string>();
				foreach (Window item in System.Windows.Application.Current.Windows)
				{
					windowNames.Add(item.ToString());
				}

				// A window that is not the last entry, for example while a dialog opened after it
				// is still in the collection, refuses the drop.
				int windowIndex = System.Windows.Application.Current.Windows.Count - 1;
				if (System.Windows.Application.Current.Windows[windowIndex] != mcWindow) return;

				if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
				{
					int len = ((string[])e.Data.GetData(DataFormats.FileDrop, true)).Length;
					if (len > 0)
					{
						e.Effects = DragDropEffects.Copy;
					}
				}
				e.Handled = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}


		/// <summary>
		/// Reads a dropped file into a new model. The version number under the first tag tells the
		/// source: an MVDgl stream goes to dragAndDrop_MVDglFileLoad and is transferred into the
		/// model, a stream flagged by isMTuApplication is refused, and any other stream must belong
		/// to this application and must not be newer than the current drag-and-drop format. Format
		/// failures show a message and return false.
		/// </summary>
		public static bool dragAndDrop_FileLoad(string fPath_loadFrom, out MCAnaModel mcModelReadIn)
		{
			BinaryReader binReader = null;
			bool retVal = true;

			mcModelReadIn = new MCAnaModel();

			try
			{
				FileStream fStream = new FileStream(fPath_loadFrom, FileMode.OpenOrCreate, FileAccess.Read);
				binReader = new BinaryReader(fStream);

				// An empty or freshly created file has nothing to read.
				if (fStream.Length <= 0) return false;

				for (SelvaVelFileFid fileID = (SelvaVelFileFid)binReader.ReadInt32(); fileID != SelvaVelFileFid.FID_END; fileID = (SelvaVelFileFid)binReader.ReadInt32())
				{
					switch (fileID)
					{
						case SelvaVelFileFid.FID_MVCT_DRAGANDDROP_VERSION:
							MCVersionNumber dragAndDropVersionNumberFromFile = new MCVersionNumber();
							if (!dragAndDropVersionNumberFromFile.readFromFile(binReader))
							{
								MessageBox.Show("Fehler beim Auswerten der Daten! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
								return false;
							}
							else if (dragAndDropVersionNumberFromFile.isMVDglApplication())
							{
                                // Newer MVDgl formats are refused before any model data are read.
                                if (MCVersionNumber.VersionCompare(dragAndDropVersionNumberFromFile, mvctVersionNumber_currentDragAndDropFormat) > 0)
                                {
									MessageBox.Show("Fehler beim Auswerten der Daten aus MVDgl!\r\n\nDas Datenformat ist von einer neueren, höheren Version und kann nicht ausgewertet werden. " +
										"Installieren Sie zuerst eine neuere Version von SelvaVel, um diese Daten von MVDgl hierher nach SelvaVel transferieren zu können.",
										"Fehler", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
									return false;
								}						

								MVDgl.MVModel mvModelReadIn;

								// The same BinaryReader passes to the MVDgl reader, which reads
								// the rest of the stream up to its own end tag. This branch
								// therefore returns instead of continuing the outer loop.
								retVal = MainWindow.dragAndDrop_MVDglFileLoad(binReader, out mvModelReadIn);

								if (retVal)
								{
									// The transfer fills mcModelReadIn from the MVDgl model. Any
									// code other than NO_ERROR is shown and makes the load fail.
									ImportMVDgl_TransferBridge.ImportMVDglError rc = ImportMVDgl_TransferBridge.transfer(mcModelReadIn, mvModelReadIn, out string excStr);
									retVal = rc == ImportMVDgl_TransferBridge.ImportMVDglError.NO_ERROR;
									if (!retVal) MessageBox.Show("Transferfehler [" + rc.ToString() + "] aufgetreten!\r\n\n" + excStr, "Hinweis",
											MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
								}

								return retVal;
							}
							else if (dragAndDropVersionNumberFromFile.isMTuApplication())
							{
								MessageBox.Show("Eine Drag & Drop-Datenannahme aus MTu ist in dieser Version von SelvaVel noch nicht möglich! Wann und mit welcher Version genau eine Datenannahme möglich sein wird, ist in dieser Version noch nicht vorherzusehen. Evtl. schafft aber schon eine aktuelle (die aktuellste) SelvaVel-Version Abhilfe!", "Fehler", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
								return false;
							}							
							else if (!dragAndDropVersionNumberFromFile.isThisApplication())
							{
								MessageBox.Show("Fehler beim Auswerten der Daten!\r\n\nDie Daten sind nicht für diese Anwendung!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
								return false;
							}
							
							// The same newer-version guard, applied to streams of this
							// application.
							if (MCVersionNumber.VersionCompare(dragAndDropVersionNumberFromFile, mvctVersionNumber_currentDragAndDropFormat) > 0)
                            {
								MessageBox.Show("Fehler beim Auswerten der Daten!\r\n\nDas Datenformat ist von einer neueren, höheren Version und kann nicht ausgewertet werden. " +
									"Installieren Sie zuerst eine neuere Version von SelvaVel, um diese Daten hierher transferieren zu können.",
									"Fehler", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								return false;
							}
							break;

						case SelvaVelFileFid.FID_MCANA_CODE_VERSION:
							MCVersionNumber codeVersionNumberFromFile = new MCVersionNumber();
							if (!codeVersionNumberFromFile.readFromFile(binReader))
							{
								MessageBox.Show("Fehler beim Auswerten der Daten! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
								return false;
							}
							break;

						case SelvaVelFileFid.FID_MCANA_ANALYTICS_MODEL:
							if (!mcModelReadIn.readFromFile(binReader))
							{
								MessageBox.Show("Fehler beim Auswerten der Daten! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
								return false;
							}
							break;

						default:
							MessageBox.Show("Fehler beim Auswerten der Daten!\r\nUnbekanntes Datenelement!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
							return false;
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
				retVal = false;
			}
			finally
			{
				if (binReader != null) binReader.Close();
				binReader = null;
			}

			// When the loop ends at FID_END, the result is whether the model read holds
			// drag-and-drop data.
			return mcModelReadIn.hasDragAndDropData();
		}

		/// <summary>
		/// Reads an MVDgl stream with that program's tags until FID_END. A drag-and-drop version
		/// tag met here is accepted without reading anything after it, and the code version is read
		/// and discarded. The model is read with a three-element int buffer passed to
		/// MVModel.readFromFile. Returns whether the MVDgl model holds drag-and-drop data.
		/// </summary>
		private static bool dragAndDrop_MVDglFileLoad(BinaryReader binReader, out MVDgl.MVModel mvModelReadIn)
		{
			mvModelReadIn = new MVDgl.MVModel();

			int[] combinedFctDim = new int[3];

			for (MVDglFileFid fileID = (MVDglFileFid)binReader.ReadInt32(); fileID != MVDglFileFid.FID_END; fileID = (MVDglFileFid)binReader.ReadInt32())
			{
				switch (fileID)
				{
					case MVDglFileFid.FID_MVCT_DRAGANDDROP_VERSION:
						break;

					case MVDglFileFid.FID_MVDGL_CODE_VERSION:
						MVVersionNumber mVDglCodeVersionNumberFromFile = new MVVersionNumber();
						if (!mVDglCodeVersionNumberFromFile.readFromFile(binReader))
						{
							MessageBox.Show("Fehler beim Auswerten der Daten aus MVDgl! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
							return false;
						}
						break;

					case MVDglFileFid.FID_MVDGL_MODEL:
						if (!mvModelReadIn.readFromFile(binReader, combinedFctDim))
						{
							MessageBox.Show("Fehler beim Auswerten der Daten aus MVDgl! - Datenformat unbekannt!", "Fehler", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
							return false;
						}
						break;

					case MVDglFileFid.FID_END:
						break;

					default:
						MessageBox.Show("Fehler beim Auswerten der Daten aus MVDgl!\r\nUnbekanntes Datenelement!", "Fehler", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
						return false;
				}
			}

			return mvModelReadIn.hasDragAndDropData();
		}

		#endregion drop object --- from to SelvaVel Model to embedding target, e.g. MVDgl or a system window

		#region drag and drop rtbIn
		/// <summary>
		/// The drop is refused while questionForCancellation reports true; otherwise the shared
		/// dragOver rules decide.
		/// </summary>
		private void rtbIn_DragOver(object sender, DragEventArgs e)
		{
            try
            {
				e.Effects = DragDropEffects.None;

				if (this.questionForCancellation()) { e.Handled = true; return; }

				MainWindow.dragOver(this, e);

			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		/// <summary>
		/// Only the first dropped file is read. Its model is merged into the current one, the grids
		/// and settings controls are refreshed, and the data are marked unsaved. Then one line
		/// describing the drop is added to the input box. The line covers the first function,
		/// otherwise the first scalar, the first matrix or the first dataset, otherwise the VA
		/// elements, in that order of preference.
		/// </summary>
		private void rtbIn_Drop(object sender, DragEventArgs e)
		{
			try
			{
                string[] dragAndDropData = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                if (dragAndDropData.Length > 0)
                {
                    if (MainWindow.dragAndDrop_FileLoad(dragAndDropData[0], out MCAnaModel mcModelReadIn))
                    {
                        // The final argument true is passed to AddMergeAndCheckForDragAndDrop. A
                        // false return warns about the coordinate system assignment, and a
                        // non-empty excStr reports a consistency problem; both only warn, and the
                        // merged data stay.
                        if (!mcAnaModel.AddMergeAndCheckForDragAndDrop(mcModelReadIn, out string[] cycDefinedVariables, out string excStr, true))
                        {
                            MessageBox.Show("Fehler bei der Datenfusion der Daten mit den vorherigen Daten!\r\nEs sind Datenfehler bei der Zuordnung von Koordinatensystemen der Vektoranalysis aufgetreten!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        if (excStr.Length > 0)
                        {
                            MessageBox.Show(excStr + "\r\n\nEine nochmalige Überprüfung kann im Menüordner 'Datei'->'Konsistenz-Überprüfung' vorgenommen werden.", "Fehler in der Datenintegrität!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }

                        this.updateDataGrids(this.mcAnaModel);
                        this.updateUserSettings(this.mcAnaModel.mcSettings);

                        this.savedFlag = false;

                        Paragraph tmpParagraph = null;

                        if (mcModelReadIn.hasFcts())
                        {
                            MCFct tmpMCFct = mcModelReadIn.mcFctList[0];
                            if (tmpMCFct != null)
                            {
                                tmpParagraph = new Paragraph();
                                if (tmpMCFct.hasTarget())
                                {
                                    // A function with a target becomes a full assignment line of
                                    // the form target = formula, which Return can evaluate like
                                    // typed input.
                                    tmpParagraph.Inlines.Add(new Run(tmpMCFct.targetName + " = " + tmpMCFct.fctStr));
                                }
                                else
                                {
                                    tmpParagraph.Inlines.Add(new Run(tmpMCFct.fctStr));
                                }
                            }
                        }
                        else if (mcModelReadIn.hasConstants())
                        {
                            MCScalar tmpMCS = mcModelReadIn.mcScalarList[0];
                            if (tmpMCS != null)
                            {
                                tmpParagraph = new Paragraph();
                                // In symbolic mode the line holds the scalar's name; otherwise it
                                // holds the value as a readable string at HIGH precision.
                                if (checkBoxSymbolic.IsChecked == true)
                                {
                                    tmpParagraph.Inlines.Add(new Run(tmpMCS.name));
                                }
                                else
                                {
                                    tmpParagraph.Inlines.Add(new Run(tmpMCS.getValueAsReadableString(MCOptions.MCPrecision.HIGH, false)));
                                }
                            }
                        }
                        else if (mcModelReadIn.hasMatrices())
                        {
                            MCMat tmpMCM = mcModelReadIn.mcMatList[0];
                            if (tmpMCM != null)
                            {
                                tmpParagraph = new Paragraph();
                                tmpParagraph.Inlines.Add(new Run(tmpMCM.name));
                            }
                        }
                        else if (mcModelReadIn.hasDatasets())
                        {
                            // Datasets and VA elements are inserted as comment lines, which
                            // launch_eval skips because they start with //.
                            MCDataset tmpMCDataset = mcModelReadIn.mcDatasetList[0];
                            if (tmpMCDataset != null)
                            {
                                tmpParagraph = new Paragraph();
                                tmpParagraph.Inlines.Add(new Run("// Datenreihe [" + tmpMCDataset.name + "] hierher transferiert"));
                            }
                        }
                        else if (mcModelReadIn.hasVAElements())
                        {
							// Example: dropping a coordinate system K and a vector field V yields
							// "// Vektoranalysis-Elemente [K] [V] mit Koordinatensystem hierher
							// transferiert". The coordinate system suffix appears only when both
							// kinds of element are present, and the names follow the list order.
							string isSG = mcModelReadIn.mcVAElementList.Count > 1 ? "Vektoranalysis-Elemente" : "Vektoranalysis-Element";
							string elementNames = String.Empty;
							bool hasCoordSys = mcModelReadIn.mcVAElementList.Find(x => x.getVAElementType() == VAElement.VAElement_Type.COORD_SYS) != null;
							bool hasNonCoordSysElement = mcModelReadIn.mcVAElementList.Find(x => x.getVAElementType() != VAElement.VAElement_Type.COORD_SYS) != null;
                            string hasCoordSysStr = hasCoordSys && hasNonCoordSysElement ? " mit Koordinatensystem" : String.Empty;

							foreach (VAElement item in mcModelReadIn.mcVAElementList)
							{
								elementNames += (" [" + item.name + "]");
							}
							tmpParagraph = new Paragraph();
							tmpParagraph.Inlines.Add(new Run("// " + isSG + elementNames + hasCoordSysStr + " hierher transferiert"));
						}

						if (tmpParagraph != null)
						{
							ListItem lastListItem = inList.ListItems.LastListItem;
							// A last line of at most 2 characters counts as the empty input line.
							// It is replaced so the dropped text goes where the user would type
							// next, and a fresh empty line follows it. The list is empty after
							// opening a file without input lines.
							if (lastListItem != null && new TextRange(lastListItem.ContentStart, lastListItem.ContentEnd).Text.Length <= 2)
							{
								inList.ListItems.Remove(inList.ListItems.LastListItem);
							}

							ListItem tmpLI = new ListItem(tmpParagraph);
							inList.ListItems.Add(tmpLI);

							// Afterwards the list ends again with an empty input line.
							inList.ListItems.Add(new ListItem(new Paragraph()));

							this.rtbIn.ScrollToEnd();
						}
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}
		#endregion drag and drop rtbIn

		#region launch engine
		/// <summary>
		/// Selects which cursor dialogIsEnabled swaps: the evaluation task changes only the input
		/// box cursor, and the value update changes the whole window's.
		/// </summary>
		private enum MCTaskTypeInUse
		{
			LAUNCHED_ACTION_WORKER = 1,
			VALUE_UPDATE = 2
		};

		/// <summary>
		/// Called with false before a task starts and with true when its result is shown. In both
		/// cases it ends by calling resetCtsAndToken, so this happens both before a task starts and
		/// after it finishes.
		/// </summary>
		private void dialogIsEnabled(bool isEn, MCTaskTypeInUse mcTaskType)
		{
			if (mcTaskType == MCTaskTypeInUse.VALUE_UPDATE)
			{
				if (isEn)
					this.Cursor = this.orgCursor;
				else
					this.Cursor = Cursors.Wait;
			}
			else if (mcTaskType == MCTaskTypeInUse.LAUNCHED_ACTION_WORKER)
			{
				if (isEn)
					this.rtbIn.Cursor = this.orgRtbInCursor;
				else
					this.rtbIn.Cursor = Cursors.Wait;
			}

			resetCtsAndToken();
		}

		/// <summary>
		/// Asks MCTask about the evaluation task first, with no message, then about the value
		/// update, with a prompt that offers to cancel it. The second question is skipped when the
		/// first already returned true. A true result makes callers abandon their action.
		/// </summary>
		private bool questionForCancellation()
		{
			string messageToValueUpdateTask = "Angewählter Vorgang nicht möglich! Werte-Update der Daten dauert noch an!\r\n\r\nSoll das Update abgebrochen werden?";

			return MCTask.questionForCancellation(this.launchedActionWorker_Task, string.Empty)
				|| MCTask.questionForCancellation(this.valueUpdateActionWorker_Task, messageToValueUpdateTask);
		}

		/// <summary>
		/// Takes the paragraph that holds the selection end, strips the comment, splits an optional
		/// target off at the first '=', and starts launchedActionWorker on a pool thread. Lines
		/// that start with // and lines with no usable formula start nothing. The method returns as
		/// soon as the task has started.
		/// </summary>
		private void launch_eval()
		{
			MCLaunchObjPassed mcObjPassed;
			string tmpStr;

			if (this.questionForCancellation()) return;

			try
			{
				TextRange textRangeAtEnd = new TextRange(rtbIn.Selection.End.Paragraph.ContentStart, rtbIn.Selection.End.Paragraph.ContentEnd);
				// The text up to and including the first tab is dropped. Without a tab, IndexOf
				// returns -1 and the whole line is kept.
				tmpStr = textRangeAtEnd.Text.Substring(textRangeAtEnd.Text.IndexOf('\t') + 1);
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "Exception!");
				return;
			}

			try
			{
                int eqPos;
                String formula, targetStr;

                int commentSeperatorPos = tmpStr.IndexOf(Const_commentSeperatorString);
                // A comment at position 0 ends evaluation silently. Example: "y = 2*x // note"
                // becomes "y = 2*x " before the split.
                if (commentSeperatorPos == 0)
                {
                    return;
                }
                else if (commentSeperatorPos > 0)
                {
                    tmpStr = tmpStr.Substring(0, commentSeperatorPos);
                }

                // Only the first '=' splits the line: "a=b+1" gives target "a" and formula "b+1".
                // Without '=', eqPos is -1 and the whole text is the formula; "=3" has eqPos 0 and
                // so no target.
                eqPos = tmpStr.IndexOf('=');
                formula = MCExpression.prepareForProcessing(tmpStr.Substring(eqPos + 1));
                targetStr = eqPos > 0 ? tmpStr.Substring(0, eqPos) : string.Empty;

                // The check is made on the prepared formula, not on the raw text.
                if (formula.Length == 0)
                {
                    MessageBox.Show("Keine Eingabe bzw. keine verwertbare Eingabe!", "Hinweis!");
                    return;
                }

                // The formula is wrapped in a nameless MCFct. The target string travels separately
                // and becomes a stored name only in showLaunchedActionWorkerResult.
                MCFct inFct = new MCFct(String.Empty, formula);

                mcObjPassed = new MCLaunchObjPassed();
                mcObjPassed.inFct = inFct;
				mcObjPassed.targetStr = targetStr;

                // The check box is read here on the UI thread, and the worker uses this copy.
                mcObjPassed.symbolicChecked = this.checkBoxSymbolic.IsChecked == true;

                // The wait cursor goes on before the task starts; the catch below restores it if
                // starting fails.
                this.dialogIsEnabled(false, MCTaskTypeInUse.LAUNCHED_ACTION_WORKER);

                this.launchedActionWorker_Task = Task.Factory.StartNew(() => this.launchedActionWorker(mcObjPassed), cancellationToken);
            }
            catch (Exception exc)
			{
				this.dialogIsEnabled(true, MCTaskTypeInUse.LAUNCHED_ACTION_WORKER);
				MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
					MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
			}
		}//launch_eval

		#region embedded class MCLaunchObjPassed
		/// <summary>
		/// Carries one evaluation between threads. The input function, target and symbolic flag go
		/// in; the numeric, simplified and re-evaluated results, the message and the end reason
		/// come back.
		/// </summary>
		private class MCLaunchObjPassed
		{
			public MCFct inFct;
			public string targetStr;

			public MCSymTab result;
			public MCSymTab resultOfSimplify;
			public string resultStringOfPlausibility;
			public MCSymTab resultOfPlausibilityEval;
			public string outMessage, outMessageTitle;
			public bool symbolicChecked;

			/// <summary>
			/// Starts as UNDEF and is overwritten by the worker. The result handler prints output
			/// only for codes other than FAILED_EXPRESSION and CANCELLED_BY_USER.
			/// </summary>
			public MCCalculationTaskEndReason rc;
			public MCLaunchObjPassed()
			{
				this.inFct = null;
				this.targetStr = string.Empty;

				this.result = null;
				this.resultOfSimplify = null;
				this.resultStringOfPlausibility = string.Empty;
				this.resultOfPlausibilityEval = null;
				this.outMessage = string.Empty;
				this.outMessageTitle = string.Empty;
				this.symbolicChecked = false;

				this.rc = MCCalculationTaskEndReason.UNDEF;
			}
		};
		/// <summary>
		/// End reasons of the evaluation task; the code compares them by equality only.
		/// </summary>
		private enum MCCalculationTaskEndReason
		{
			END_REACHED = 0b0000,
			WARNING = 0b0001,
			EXCEPTION = 0b0010,
			FAILED_EXPRESSION = 0b0011,
			CANCELLED_BY_USER = 0b0100,
			ERROR_IN_DATA = 0b0101,
			UNDEF = 99
		};
		#endregion embedded class MCLaunchObjPassed
		/// <summary>
		/// Runs on a pool thread in up to three stages: setup, numeric evaluation, and, in symbolic
		/// mode, simplification with a plausibility re-evaluation. Each stage records its outcome
		/// in the passed object, and a failed or cancelled stage hands the object to the UI thread
		/// at once. Each of the three exits passes it to showLaunchedActionWorkerResult through
		/// Dispatcher.Invoke.
		/// </summary>
		private void launchedActionWorker(Object obj_para)
		{
			MCLaunchObjPassed mcObjPassed = (MCLaunchObjPassed)obj_para;

			MCFct inFct = null;
			bool symbolicChecked = false;

			MCExpressionEval tmpMCExprEval = null;
			bool isExclusiveFunction = false;
			bool doExclEval = false;

			try
			{
				inFct = mcObjPassed.inFct;
				symbolicChecked = mcObjPassed.symbolicChecked;

				// The evaluator gets the model's own lists, not copies.
				tmpMCExprEval = new MCExpressionEval(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList);
				isExclusiveFunction = tmpMCExprEval.containsExclusiveFunctions(inFct.fctStr);
				// With exclusive functions in symbolic mode, both numeric evaluations are skipped.
				// Without symbolic mode, such formulas are evaluated numerically like any other.
				doExclEval = symbolicChecked && isExclusiveFunction;

				mcObjPassed.outMessage = string.Empty;
				mcObjPassed.outMessageTitle = string.Empty;

				mcObjPassed.rc = MCCalculationTaskEndReason.END_REACHED; //success
			}
			catch (Exception e)
			{
				mcObjPassed.outMessage = e.Message;
				mcObjPassed.outMessageTitle = "Exception!";
				mcObjPassed.rc = (isOperationCanceledException(e))
					? MCCalculationTaskEndReason.CANCELLED_BY_USER
					: MCCalculationTaskEndReason.FAILED_EXPRESSION;
			}

			if (mcObjPassed.rc == MCCalculationTaskEndReason.FAILED_EXPRESSION
				|| mcObjPassed.rc == MCCalculationTaskEndReason.CANCELLED_BY_USER)
			{
				this.Dispatcher.Invoke(new showLaunchedActionWorkerResultDelegate(showLaunchedActionWorkerResult), new Object[] { mcObjPassed });
				return;
			}

			// Preset so the result is never null later on. MCUndef marks a numeric pass that was
			// skipped or failed, and the warning branches below test for it.
			mcObjPassed.result = new MCSymTab("NoResult");
			mcObjPassed.result.id = MCSymTab.MCExprId.MCUndef;

			if (!doExclEval)
			{
				try
				{
					mcObjPassed.result = tmpMCExprEval.eval(inFct, 0);
				}
				catch (Exception e)
				{
					mcObjPassed.outMessage = e.Message;
					// In symbolic mode a numeric failure is not final. The message is kept and the
					// symbolic pass still runs. The MCUndef-result branches later fold that
					// message into a warning.
					if (!symbolicChecked)
                    {
						mcObjPassed.outMessageTitle = "Exception!";
						mcObjPassed.rc = MCCalculationTaskEndReason.FAILED_EXPRESSION;
					}
					if (isOperationCanceledException(e))
					{
						mcObjPassed.rc = MCCalculationTaskEndReason.CANCELLED_BY_USER;
					}
				}
			}

			if (mcObjPassed.rc == MCCalculationTaskEndReason.FAILED_EXPRESSION
				|| mcObjPassed.rc == MCCalculationTaskEndReason.CANCELLED_BY_USER)
			{
				this.Dispatcher.Invoke(new showLaunchedActionWorkerResultDelegate(showLaunchedActionWorkerResult), new Object[] { mcObjPassed });
				return;
			}

			if (symbolicChecked)
			{
				try
				{
					MCExpressionSimplify simpliArith = new MCExpressionSimplify(tmpMCExprEval);
					MCExpressionPlausibility plblty_checkOp = new MCExpressionPlausibility(tmpMCExprEval, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);

					//simplify tree
					mcObjPassed.resultOfSimplify = simpliArith.simplify(inFct, 0);

					// A scalar simplification is turned back into a string by checkPlausibility.
					// Unless exclusive functions are present, that string is evaluated again and
					// compared with the numeric result.
					if (mcObjPassed.resultOfSimplify?.isScalar() == true)
					{
						mcObjPassed.resultStringOfPlausibility = plblty_checkOp.checkPlausibility(mcObjPassed.resultOfSimplify.simplified_Str);

						if (!doExclEval)
						{
							mcObjPassed.resultOfPlausibilityEval = tmpMCExprEval.eval(mcObjPassed.resultStringOfPlausibility, 0);

							if (mcObjPassed.result?.isScalar() == true)
							{
								// Nonzero results are compared through deltaPrecision, zero
								// results through the absolute value of the re-evaluated one.
								// Example: a numeric 0 with a re-evaluated 0.002 gives a warning,
								// since 0.002 > 0.001; a re-evaluated 0.0005 gives none.
								if (((MCScalar.abs(mcObjPassed.result.mcScalar) >= Const_zero_Tolerance)
									&& MCVarious.deltaPrecision(mcObjPassed.result.mcScalar, mcObjPassed.resultOfPlausibilityEval.mcScalar) > Const_resultOfSimplifiedEval_diffTolerance)
									|| ((MCScalar.abs(mcObjPassed.result.mcScalar) < Const_zero_Tolerance)
									&& MCScalar.abs(mcObjPassed.resultOfPlausibilityEval.mcScalar) > Const_resultOfSimplifiedEval_diffTolerance))
								{
									// cnt numbers the hints appended to the warning. Each hint is
									// chosen by whether the formula text depends on Int, on Sum or
									// Product, or on sqr, sqrt or pow.
									int cnt = 0;

									mcObjPassed.outMessage = "Es wurden bei der Berechnung des ersten originalen Ausdrucks und des neuen umgeformten Ausdrucks zwei voneinander abweichende Ergebnisse berechnet!\r\n" +
										"[" + mcObjPassed.result.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false) + "] und" + "\r\n" +
										"[" + mcObjPassed.resultOfPlausibilityEval.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false) + "]";

									if (!tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "Int"))
									{
										cnt++;
										mcObjPassed.outMessage += "\r\n\n" + cnt.ToString() + ". Ist ein Integral berechnet worden, so ist evtl. die Abweichung der Ergebnisse durch eine unzureichend genaue numerische Methode oder unrealistische Werte zu erklären! Sie können die Methode und die Genauigkeit im Menüordner \"Datei\"->\"Einstellungen\" ändern.";
									}

									if (!tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "Sum") || !tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "Product"))
									{
										cnt++;
										mcObjPassed.outMessage += "\r\n\n" + cnt.ToString() + ". Ist eine Summe oder ein Produkt berechnet worden, so ist evtl. die Abweichung der Ergebnisse mit verschiedenen Einstellungen für numerische und symbolische Berechnungen zu erklären! Ist also eine unterschiedliche Anzahl von Schritten eingestellt, dann könnten unterschiedliche Ergebnisse mit divergierenden oder mit nur langsam konvergierenden Summen oder Produkten begründet sein. Dafür sind dann die Einstellungen für Summen und Produkte im Menüordner \"Datei\"->\"Einstellungen\" zu prüfen.";
									}

									if (!tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "sqr")
										|| !tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "sqrt")
										|| !tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "pow")
										)
									{
										cnt++;
										// If both results are complex and the numeric one lies
										// within tolerance of the conjugate of the other, the
										// conjugate hint is used; otherwise the hint about
										// differing root signs.
										if (mcObjPassed.result.mcScalar.isComplex() && mcObjPassed.resultOfPlausibilityEval.mcScalar.isComplex()
											&& MCVarious.deltaPrecision(mcObjPassed.result.mcScalar as MCScalar, MCScalar.conjugate(mcObjPassed.resultOfPlausibilityEval.mcScalar)) < Const_resultOfSimplifiedEval_diffTolerance)
										{
											mcObjPassed.outMessage += "\r\n\n" + cnt.ToString() + ". Eine " + ((cnt > 1) ? "andere " : string.Empty) + "Möglichkeit ist es, dass eine Potenz einer negativen Zahl umgeformt wurde" +
												" und sich dadurch nach dem Vorgang ein zum ersten Ergebnis neues konjugiert komplexes Ergebnis ergeben hat. Einfache Beispiele dafür sind\r\n" +
												"   pow(1/-0.5,1.4),   1/pow(-0.5,1.4)   und   pow(-0.5,-1.4),\r\ndie, wie jetzt hier, zum Teil zwei verschiedene, aber konjugiert komplexe Ergebnisse liefern. So etwas kann " +
												"letztendlich tatsächlich durch symbolische Umformungen auftreten.";
										}
										else
										{
											mcObjPassed.outMessage += "\r\n\n" + cnt.ToString() + ". Eine " + ((cnt > 1) ? "andere " : string.Empty) + "Möglichkeit ist es, dass im ersten Durchgang " +
												"eine positive Wurzel und im zweiten eine negative Wurzel berechnet wurde. Eine solche Abweichung kann durch einen Ausdruck" +
												" wie z.B. sqrt(sqr(-x)) oder eines komplizierteren verursacht worden sein.";
										}
									}

									// The general settings hint is added only when no specific
									// hint applied; the matrix branch adds it in every case.
									if (cnt == 0) mcObjPassed.outMessage += "\r\n\nÜberprüfen Sie die \"Einstellungen\" auf eventuell ungenaue Methoden, Toleranzen oder andere Parameter, die" +
											" Ungenauigkeiten verursachen könnten!";

									mcObjPassed.outMessageTitle = "Warnung!";
									mcObjPassed.rc = MCCalculationTaskEndReason.WARNING; //warning
								}
							}
							else if (mcObjPassed.result.id == MCSymTab.MCExprId.MCUndef)
							{
								// A failed numeric pass in symbolic mode arrives here with its
								// exception text still in outMessage. That text is wrapped into a
								// warning shown with the symbolic result.
								mcObjPassed.outMessage = "Es trat bei der numerischen Berechnung des originalen Ausdrucks eine Fehlermeldung auf:\r\n\n" + mcObjPassed.outMessage +
									"\r\n\nJe nach Meldung sollte das bei dem soeben ermittelten symbolischen Ergebnis beachtet werden!";
								mcObjPassed.outMessageTitle = "Warnung!";
								mcObjPassed.rc = MCCalculationTaskEndReason.WARNING; //warning
							}
						}
					}
					else if (mcObjPassed.resultOfSimplify?.isMatrix() == true) //matrix
					{
						// For matrices the return value of the plausibility call is not used; the
						// simplified matrix itself is evaluated again.
						plblty_checkOp.checkPlausibility(mcObjPassed.resultOfSimplify.mcMat);

						if (!doExclEval)
						{
							mcObjPassed.resultOfPlausibilityEval = tmpMCExprEval.eval(mcObjPassed.resultOfSimplify.mcMat, 0);

							if (mcObjPassed.result?.mcMat != null)
							{
								// When the dimensions differ, only outMessage is filled; the
								// element comparison needs equal sizes.
								if (mcObjPassed.result.mcMat.rows != mcObjPassed.resultOfPlausibilityEval.mcMat.rows ||
									mcObjPassed.result.mcMat.columns != mcObjPassed.resultOfPlausibilityEval.mcMat.columns)
								{
									mcObjPassed.outMessage = "Es wurden bei der Berechnung des ersten originalen Ausdrucks und des neuen umgeformten Ausdrucks zwei voneinander abweichende Ergebnisse berechnet!\r\n\n" +
										"Die erste Berechnung lieferte eine Matrix der Dimension [" + mcObjPassed.result.mcMat.rows.ToString() + "," + mcObjPassed.result.mcMat.columns.ToString() + "],\r\n" +
										"die zweite eine Matrix der Dimension [" + mcObjPassed.resultOfPlausibilityEval.mcMat.rows.ToString() + "," + mcObjPassed.resultOfPlausibilityEval.mcMat.columns.ToString() + "]";
								}
								else
								{
									int rows = mcObjPassed.result.mcMat.rows;
									int cols = mcObjPassed.result.mcMat.columns;

									int cnt = 0, cnt2 = 0;

									// Both loops stop once cnt exceeds the element limit. Example:
									// with 7 differing elements, elements 1 to 5 are listed, the
									// sixth adds "..." and ends the scan, and the seventh is never
									// visited.
									for (int i = 0; i < rows && cnt <= Const_maxMatrixElementsToShowInError; i++)
									{
										for (int k = 0; k < cols && cnt <= Const_maxMatrixElementsToShowInError; k++)
										{

											if (((MCScalar.abs(mcObjPassed.result.mcMat.m[i, k]) >= Const_zero_Tolerance)
												&& MCVarious.deltaPrecision(mcObjPassed.result.mcMat.m[i, k], mcObjPassed.resultOfPlausibilityEval.mcMat.m[i, k]) > Const_resultOfSimplifiedEval_diffTolerance)
												|| ((MCScalar.abs(mcObjPassed.result.mcMat.m[i, k]) < Const_zero_Tolerance)
												&& MCScalar.abs(mcObjPassed.resultOfPlausibilityEval.mcMat.m[i, k]) > Const_resultOfSimplifiedEval_diffTolerance))
											{
												// cnt2 counts differing elements that are conjugates
												// of each other; a positive count selects the
												// conjugate hint below.
												if (mcObjPassed.result.mcMat.m[i, k].isComplex() && mcObjPassed.resultOfPlausibilityEval.mcMat.m[i, k].isComplex()
													&& MCVarious.deltaPrecision(mcObjPassed.result.mcMat.m[i, k], MCScalar.conjugate(mcObjPassed.resultOfPlausibilityEval.mcMat.m[i, k])) < Const_resultOfSimplifiedEval_diffTolerance)
												{
													cnt2++;
												}

												// The heading is written when the first difference
												// is found and replaces any earlier message.
												if ((++cnt) == 1) mcObjPassed.outMessage = "Es sind bei der Berechnung des ersten originalen Ausdrucks und des neuen umgeformten Ausdrucks zwei voneinander abweichende Matrizen als Ergebnis " +
														"berechnet worden! Sie unterscheiden sich in ihren numerischen Werten in folgenden Elementen (1-basiert):\r\n";

												if (cnt > Const_maxMatrixElementsToShowInError)
												{
													mcObjPassed.outMessage += "\r\n...";
													break;
												}

												// Indices are shown 1-based: m[0, 2] appears as
												// Element [1,3].
												mcObjPassed.outMessage += "\r\nElement [" + (i + 1).ToString() + "," + (k + 1).ToString() + "]: " +
													"[" + mcObjPassed.result.mcMat.m[i, k].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false) + "] und " +
													"[" + mcObjPassed.resultOfPlausibilityEval.mcMat.m[i, k].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false) + "]";
											}
										}
										if (cnt > Const_maxMatrixElementsToShowInError) break;
									}

									if (cnt > 0)
									{
										int cnt3 = 0;

										if (!tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "Int"))
										{
											cnt3++;
											mcObjPassed.outMessage += "\r\n\n" + cnt3.ToString() + ". Ist ein Integral berechnet worden, so ist evtl. die Abweichung der Ergebnisse durch eine unzureichend genaue numerische Methode oder unrealistische Werte zu erklären! Sie können die Methode und die Genauigkeit im Menüordner \"Datei\"->\"Einstellungen\" ändern.";
										}

										if (!tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "Sum") || !tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "Product"))
										{
											cnt3++;
											mcObjPassed.outMessage += "\r\n\n" + cnt3.ToString() + ". Ist eine Summe oder ein Produkt berechnet worden, so ist evtl. die Abweichung der Ergebnisse mit verschiedenen Einstellungen" +
												" für numerische und symbolische Berechnungen zu erklären! Ist also eine unterschiedliche Anzahl von Schritten eingestellt, dann könnten unterschiedliche Ergebnisse " +
												"mit divergierenden oder mit nur langsam konvergierenden Summen oder Produkten begründet sein. Dafür sind dann die " +
												"Einstellungen für Summen und Produkte im Menüordner \"Datei\"->\"Einstellungen\" zu prüfen.";
										}

										if (!tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "sqr")
											|| !tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "sqrt")
											|| !tmpMCExprEval.isReallyIndependentOf(inFct.fctStr, "pow")
											)
										{
											cnt3++;

											if (cnt2 > 0)
											{
												mcObjPassed.outMessage += "\r\n\n" + cnt3.ToString() + ". Eine " + ((cnt3 > 1) ? "andere " : string.Empty) + "Möglichkeit ist es, dass eine Potenz einer negativen Zahl umgeformt wurde" +
													" und sich dadurch nach dem Vorgang ein zum ersten Ergebnis neues konjugiert komplexes Ergebnis ergeben hat. Einfache Beispiele dafür sind\r\n" +
													"   pow(1/-0.5,1.4),   1/pow(-0.5,1.4)   und   pow(-0.5,-1.4),\r\ndie, wie jetzt hier, zum Teil zwei verschiedene, aber konjugiert komplexe Ergebnisse liefern. So etwas kann " +
													"letztendlich tatsächlich durch symbolische Umformungen auftreten.";
											}
											else
											{
												mcObjPassed.outMessage += "\r\n\n" + cnt3.ToString() + ". Eine " + ((cnt3 > 1) ? "andere " : string.Empty) + "Möglichkeit ist es, dass im ersten Durchgang" +
													" eine positive Wurzel und im zweiten eine negative Wurzel berechnet wurde. Eine solche Abweichung kann durch einen Ausdruck" +
													" wie z.B. sqrt(sqr(-x)) oder eines komplizierteren verursacht worden sein.";
											}
										}
										mcObjPassed.outMessage += "\r\n\nÜberprüfen Sie die \"Einstellungen\" auf eventuell ungenaue Methoden, Toleranzen oder andere Parameter, die" +
											" die Ungenauigkeiten verursachen könnten!";

										mcObjPassed.outMessageTitle = "Warnung!";
										mcObjPassed.rc = MCCalculationTaskEndReason.WARNING; //warning
									}
								}
							}
							else if (mcObjPassed.result.id == MCSymTab.MCExprId.MCUndef)
							{
								mcObjPassed.outMessage = "Es trat bei der numerischen Berechnung des originalen Ausdrucks eine Fehlermeldung auf:\r\n\n" + mcObjPassed.outMessage +
																"\r\n\nJe nach Meldung sollte das bei dem soeben ermittelten symbolischen Ergebnis beachtet werden!";
								mcObjPassed.outMessageTitle = "Warnung!";
								mcObjPassed.rc = MCCalculationTaskEndReason.WARNING; //warning
							}
						}
					}
				}
				catch (Exception e)
				{
					// Which stage failed is read from the results that are still unset: no
					// simplification, a scalar without a plausibility string, or no re-evaluation.
					// A cancellation takes precedence over all of them. An exception that matches
					// none of these leaves rc unchanged.
					if (isOperationCanceledException(e))
					{
						mcObjPassed.rc = MCCalculationTaskEndReason.CANCELLED_BY_USER;
					}
					else if (mcObjPassed.resultOfSimplify == null)
					{
						mcObjPassed.outMessage = e.Message + "\r\n\nFormel konnte nicht symbolisch umgerechnet werden!";
						mcObjPassed.outMessageTitle = "Exception in simplification()!";
						mcObjPassed.rc = MCCalculationTaskEndReason.EXCEPTION;
					}
					else if ((mcObjPassed.resultStringOfPlausibility.Length == 0) && (mcObjPassed.resultOfSimplify.id == MCSymTab.MCExprId.MCScalar))
					{
						mcObjPassed.outMessage = e.Message + "\r\n\nFormel konnte nicht verarbeitet werden!";
						mcObjPassed.outMessageTitle = "Exception in checkPlausibility()!";
						mcObjPassed.rc = MCCalculationTaskEndReason.EXCEPTION;
					}
					else if (mcObjPassed.resultOfPlausibilityEval == null)
					{
						mcObjPassed.outMessage = e.Message + "\r\n\nWert der Formel konnte nicht berechnet werden!";
						mcObjPassed.outMessageTitle = "Exception in eval von checkPlausibility()!";
						mcObjPassed.rc = MCCalculationTaskEndReason.EXCEPTION;
					}
				}
			}

			// Invoke blocks this thread until the UI handler returns, including its message boxes.
			this.Dispatcher.Invoke(new showLaunchedActionWorkerResultDelegate(showLaunchedActionWorkerResult), new Object[] { mcObjPassed });
		}

		/// <summary>
		/// Runs on the UI thread. Restores the cursor and stops early for failed or cancelled runs.
		/// Otherwise it prints the result, stores it under the target name if there is one, and
		/// then shows any warning or exception message, so output appears before that message.
		/// </summary>
		private void showLaunchedActionWorkerResult(MCLaunchObjPassed mcObjPassed)
		{
            try
            {
				this.dialogIsEnabled(true, MCTaskTypeInUse.LAUNCHED_ACTION_WORKER);

				MCFct inFct = mcObjPassed.inFct;
				string targetStr = mcObjPassed.targetStr;
				MCSymTab result = mcObjPassed.result;
				MCSymTab resultOfSimplify = mcObjPassed.resultOfSimplify;
				string resultStringOfPlausibility = mcObjPassed.resultStringOfPlausibility;
				MCSymTab resultOfPlausibilityEval = mcObjPassed.resultOfPlausibilityEval;
				string outMessage = mcObjPassed.outMessage;
				string outMessageTitle = mcObjPassed.outMessageTitle;

				MCCalculationTaskEndReason rc = mcObjPassed.rc;
				if (rc == MCCalculationTaskEndReason.FAILED_EXPRESSION)
				{
					MessageBox.Show(outMessage, outMessageTitle);
					return;
				}
				else if (rc == MCCalculationTaskEndReason.CANCELLED_BY_USER)
				{
					outMessage = "Berechnung abgebrochen!\n" + "rc = [" + mcObjPassed.rc.ToString() + "]";
					outMessageTitle = "Berechnungshinweis!";
					MessageBox.Show(outMessage, outMessageTitle);
					return;
				}

				MCOptions mcOpObj = MCOptions.getMainOptionElement();

				MCSymTab.MCExprId mcTypeResOfInput = MCSymTab.MCExprId.MCUndef;

				// result is set on every path that reaches this line. A simplified result, or
				// failing that a re-evaluated one, overrides its type, so a symbolic run is typed
				// by its simplified form.
				mcTypeResOfInput = result.id;

				if (resultOfSimplify != null)
				{
					mcTypeResOfInput = resultOfSimplify.id;
				}
				else if (resultOfPlausibilityEval != null)
				{
					mcTypeResOfInput = resultOfPlausibilityEval.id;
				}

				MCOutElement outElement;

				// The cut format is taken from the digit control at the time of display.
				String numberCutting = MCExpression.getCutDigitFormat((int)(this.numericUpDownDigits.Value));

				switch (mcTypeResOfInput)
				{
					case MCSymTab.MCExprId.MCScalar:
						inFct.mcFctType = MCFct.MCFctType.SCALAR;
						// getPreparedNameString normalises the target name. An empty target means
						// the result is printed but not stored.
						inFct.targetName = MCExpression.getPreparedNameString(targetStr);

						inFct.mcMat_result = new MCMat();
						inFct.mcFctStr_result = string.Empty;
						// A copy of the numeric scalar, or an empty scalar when the numeric pass
						// produced none. Its str_value holds the plausibility string, which is
						// empty when no symbolic scalar pass ran.
						inFct.mcScalar_result = result?.mcScalar?.getCopy() ?? new MCScalar();
						inFct.mcScalar_result.str_value = resultStringOfPlausibility;

						outElement = new MCOutElement();
						// Example: target y with formula 2*3 prints "y = 2*3" and then "= 6" on
						// the next line; cutDecimalsPrecision then applies the digit format to
						// that whole text.
						if (inFct.hasTarget()) outElement.lineStr = inFct.targetName + " = ";
						outElement.lineStr += inFct.fctStr + " \r\n= " + inFct.mcScalar_result.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, mcObjPassed.symbolicChecked);
                        outElement.lineStr = MCExpression.cutDecimalsPrecision(outElement.lineStr, numberCutting);
						// A re-evaluated scalar adds a third line with its value; this line is not
						// cut to the digit format.
						if (resultOfPlausibilityEval?.isScalar() == true)
						{
							outElement.lineStr += "\r\n= " + resultOfPlausibilityEval.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
						}
						// The record is added to the saved records and to the visible list
						// together, which keeps both in step.
						this.outListForFile.Add(outElement);
						rtbOut_addLineElement(outElement);
						this.scrView_rtbOut.ScrollToEnd();
						this.savedFlag = false;

						//if original formula is corrected, then overwrite original value, either it was its name (symbolic) or its formula (prima vista)
						#region check if the resultStringOfPlausibility is corrected
						string tmpRes = string.Empty;
						// A plausibility string counts as corrected when a real result's string is
						// not a single number, that is, still symbolic, or when a complex result's
						// string differs from the text built from its real and imaginary parts
						// with MCOP_PLUS.
						bool correctedStrFound = false;						

						if (inFct.mcScalar_result.isComplex())
						{
							string rePart = (new MCScalar(inFct.mcScalar_result.z_value.Real)).getValueAsReadableString(MCOptions.MCPrecision.HIGH, false);
							string imPart = (new MCScalar(inFct.mcScalar_result.z_value.Imaginary)).getValueAsReadableString(MCOptions.MCPrecision.HIGH, false);
							MCExpression.doOperation(out tmpRes, MCExpression.MCExprSymbolicOp.MCOP_PLUS, imPart + "*i", rePart);
						}

						if (resultStringOfPlausibility.Length > 0)
						{
							correctedStrFound = (inFct.mcScalar_result.isReal() && !MCExpression.isSingleNumber(resultStringOfPlausibility, out double tmpD))
								|| (inFct.mcScalar_result.isComplex() && string.Compare(tmpRes, resultStringOfPlausibility) != 0);
						}


						// A corrected string turns the target into a function holding that string,
						// and the re-evaluated scalar, if there is one, replaces the numeric one.
						// The function is added, or copied over an existing one of the same name,
						// and a scalar or matrix with that name is removed. The break skips the
						// scalar storage below, as do an empty name and a failed validation.
						if (correctedStrFound)
						{
							if (resultOfPlausibilityEval?.isScalar() == true) inFct.mcScalar_result = (resultOfPlausibilityEval.mcScalar as MCScalar).getCopy();

							inFct.mcScalar_result.str_value = resultStringOfPlausibility;

							MCFct tmpNewFct = new MCFct(inFct.targetName, inFct.mcScalar_result.str_value);
							if (tmpNewFct.name.Length <= 0 || !MCVarious.validationCheck(mcAnaModel.mcScalarList, mcAnaModel.mcMatList, mcAnaModel.mcFctList, tmpNewFct)) break;

							MCFct mcNewFct = this.mcAnaModel.mcFctList.Find(x => String.Compare(x.name, tmpNewFct.name) == 0);
							if (mcNewFct == null)
							{
								this.mcAnaModel.mcFctList.Add(tmpNewFct);
							}
							else
							{
								tmpNewFct.copyTo(mcNewFct);
							}
							this.updateDataGrid_Fct(this.mcAnaModel.mcFctList);

							if (mcAnaModel.mcScalarList.Remove(new MCScalar(tmpNewFct.name, MCScalar.MCScalarType.INTERMEDIATE)))
							{
								this.updateDataGrid_Scalar(this.mcAnaModel.mcScalarList);
							}
							if (mcAnaModel.mcMatList.Remove(new MCMat(tmpNewFct.name)))
							{
								this.updateDataGrid_Matrix(this.mcAnaModel.mcMatList);
							}
							break;
						}
						#endregion check if the resultStringOfPlausibility is corrected
						// Otherwise a numeric result is stored as a scalar under the target name.
						// It overwrites the content of an existing scalar of that name and removes
						// a matrix or function of that name.
						if (result?.mcScalar != null)
						{
							inFct.mcScalar_result.name = inFct.targetName;
							if (inFct.mcScalar_result.name.Length > 0)
							{
								if (MCVarious.validationCheck(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, inFct.mcScalar_result))
								{
									MCScalar mcNewScalar = this.mcAnaModel.mcScalarList.Find(x => String.Compare(x.name, inFct.mcScalar_result.name) == 0);
									if (mcNewScalar == null)
									{
										this.mcAnaModel.mcScalarList.Add(inFct.mcScalar_result);
									}
									else
									{
										inFct.mcScalar_result.copyTo(mcNewScalar);
									}
									this.updateDataGrid_Scalar(this.mcAnaModel.mcScalarList);

									if (mcAnaModel.mcMatList.Remove(new MCMat(inFct.mcScalar_result.name)))
									{
										this.updateDataGrid_Matrix(this.mcAnaModel.mcMatList);
									}
									if (mcAnaModel.mcFctList.Remove(new MCFct(inFct.mcScalar_result.name)))
									{
										this.updateDataGrid_Fct(this.mcAnaModel.mcFctList);
									}
								}
							}
						}
						break;

					case MCSymTab.MCExprId.MCMatrix:
						inFct.mcFctType = MCFct.MCFctType.MATRIX;
						inFct.targetName = MCExpression.getPreparedNameString(targetStr);

						inFct.mcScalar_result = new MCScalar();
						inFct.mcFctStr_result = string.Empty;
						// A simplified matrix takes precedence over the numeric one; with neither
						// available, an empty matrix is used.
						if (resultOfSimplify?.id == MCSymTab.MCExprId.MCMatrix)
						{
							inFct.mcMat_result = resultOfSimplify.mcMat;
						}
						else if (result?.mcMat != null)
						{
							inFct.mcMat_result = result.mcMat;
						}
						else
						{
							inFct.mcMat_result = new MCMat();
						}

						outElement = new MCOutElement();
						if (inFct.hasTarget())
						{
							outElement.lineStr = inFct.targetName + " = " + inFct.fctStr + " = ";
						}
						else
						{
							outElement.lineStr = inFct.fctStr + " = ";
						}
                        outElement.lineStr = MCExpression.cutDecimalsPrecision(outElement.lineStr, numberCutting);
						outElement.rows = inFct.mcMat_result.rows;
						// Only the first 10 columns go into the output record, while the stored
						// matrix keeps all of them. Example: a 3x12 result prints and saves a 3x10
						// table.
						outElement.columns = Math.Min(inFct.mcMat_result.columns, Const_maxMatrixColumnsInRtbOut);
						if (outElement.containsTable())
						{
							outElement.cell = new string[outElement.rows][];
							for (int i = 0; i < outElement.rows; i++) outElement.cell[i] = new string[outElement.columns];

							for (int i = 0; i < outElement.rows; i++)
                            {
                                for (int k = 0; k < outElement.columns; k++)
                                {
									string tmpCell = inFct.mcMat_result.m[i, k].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, mcObjPassed.symbolicChecked);
									outElement.cell[i][k] = MCExpression.cutDecimalsPrecision(tmpCell, numberCutting);
								}
							}
						}

						this.outListForFile.Add(outElement);
						rtbOut_addLineElement(outElement);
						this.scrView_rtbOut.ScrollToEnd();
						this.savedFlag = false;

						// The full matrix is stored under the target name. It overwrites an
						// existing matrix's content and removes a scalar or function of that name,
						// as in the scalar case.
						inFct.mcMat_result.name = inFct.targetName;
						if (inFct.mcMat_result.name.Length > 0)
						{
							if (MCVarious.validationCheck(this.mcAnaModel.mcScalarList, this.mcAnaModel.mcMatList, this.mcAnaModel.mcFctList, inFct.mcMat_result))
							{
								MCMat mcNewMat = this.mcAnaModel.mcMatList.Find(x => String.Compare(x.name, inFct.mcMat_result.name) == 0);
								if (mcNewMat == null)
								{
									this.mcAnaModel.mcMatList.Add(inFct.mcMat_result);
								}
								else
								{
									inFct.mcMat_result.copyTo(mcNewMat);
								}
								this.updateDataGrid_Matrix(this.mcAnaModel.mcMatList);

								if (mcAnaModel.mcScalarList.Remove(new MCScalar(inFct.mcMat_result.name, MCScalar.MCScalarType.INTERMEDIATE)))
								{
									this.updateDataGrid_Scalar(this.mcAnaModel.mcScalarList);
								}
								if (mcAnaModel.mcFctList.Remove(new MCFct(inFct.mcMat_result.name)))
								{
									this.updateDataGrid_Fct(this.mcAnaModel.mcFctList);
								}
							}
						}
						break;

					// A function-typed result produces no output and stores nothing.
					case MCSymTab.MCExprId.MCFctDetermined:
						break;

					default:
						break;
				}//switch(resultType) end

                if (rc == MCCalculationTaskEndReason.ERROR_IN_DATA)
                {
                    outMessage = "Berechnung wegen unvollständigen Daten abgebrochen!\n" + "rc = [" + mcObjPassed.rc.ToString() + "]";
                    outMessageTitle = "Berechnungshinweis!";
                }
                else if (rc == MCCalculationTaskEndReason.UNDEF)
                {
                    outMessage = "Berechnung aus unbekanntem Grund beendet!\n" + "rc = [" + mcObjPassed.rc.ToString() + "]";
                    outMessageTitle = "Berechnungshinweis!";
                }
                else if (rc == MCCalculationTaskEndReason.WARNING)
                {
                    // Warnings and exception texts from the worker appear after the result has
                    // been printed and stored.
                    MessageBox.Show(outMessage, outMessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (rc == MCCalculationTaskEndReason.EXCEPTION)
                {
                    MessageBox.Show(outMessage, outMessageTitle);
                }
            }
            catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "Exception!");
				return;
			}
		}
		#endregion launch engine

		#region event rtbIn
		private void rtbIn_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
		}

		private void rtbIn_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+Return inserts a new line without evaluating. Plain Return evaluates the
			// current line first. Wired to PreviewKeyDown, as the RichTextBox takes Return before
			// KeyDown; marked handled, so it adds no paragraph of its own.
			if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{
				e.Handled = true;
				try
				{
					this.savedFlag = false;

					// The break goes in at the selection end, and the caret moves down into the
					// new paragraph; nothing is evaluated.
					this.rtbIn.Selection.End.InsertParagraphBreak();
					EditingCommands.MoveDownByParagraph.Execute(null, this.rtbIn);
				}
				catch (Exception exc)
				{
					MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + exc.Message, "Exception!",
						MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
				}
			}
			else if (e.Key == Key.Return)
			{
				e.Handled = true;
                // Auto-repeat of a held Return is ignored, so one press evaluates one line.
                if (!e.IsRepeat)
                {
					try
					{
						this.savedFlag = false;

						// launch_eval only starts the task, so the caret moves on while the
						// evaluation runs.
						launch_eval();

						FlowDocument flowDoc = this.rtbIn.Document;

						// If at most 2 characters lie between the end of the current line and the
						// document end, the line is treated as the last one, and an empty list
						// item is appended before moving down. On earlier lines the caret just
						// moves to the next line.
						TextRange tmpTR = new TextRange(rtbIn.Selection.End.Paragraph.ContentEnd, flowDoc.ContentEnd);
						if (tmpTR.Text.Length <= 2)
						{
							ListItem tmpLI0 = new ListItem(new Paragraph());
							inList.ListItems.Add(tmpLI0);
						}

						EditingCommands.MoveDownByParagraph.Execute(null, this.rtbIn);
					}
					catch (Exception exc)
					{
						MessageBox.Show(exc.Message, "Exception!");
					}
				}
			}
		}

		/// <summary>
		/// Any edit to the input marks the data unsaved; the check avoids setting the title again
		/// when it already shows unsaved.
		/// </summary>
		private void rtbIn_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.savedFlag == true) this.savedFlag = false;
		}

		/// <summary>
		/// Replaces the document and attaches a new bullet list with one empty item, which becomes
		/// the next input line; inList is replaced along with it.
		/// </summary>
		private void rtbIn_Reset()
		{
			this.rtbIn.Document = new FlowDocument();
			this.rtbIn.Document.LineHeight = 20;
			rtbIn_ListAttach();
		}
		private void rtbIn_ListAttach()
		{
			this.inList = new List();
			this.inList.MarkerStyle = TextMarkerStyle.Disc;

			ListItem tmpLI0 = new ListItem(new Paragraph());
			this.inList.ListItems.Add(tmpLI0);

			this.rtbIn.Document.Blocks.Add(this.inList);
		}

		/// <summary>
		/// Saves the input as lines of plain text. The whole document is split on CR and LF with
		/// empty pieces dropped, so blank lines are lost, and each line loses the text up to and
		/// including its first tab. Formatting is not saved.
		/// </summary>
		public void rtbIn_writeToFile(BinaryWriter binWriter)
		{
			char[] delimiterChars = { '\r', '\n' };

			TextRange strContent = new TextRange(this.rtbIn.Document.ContentStart, this.rtbIn.Document.ContentEnd);

			foreach (string s in strContent.Text.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries))
			{
				binWriter.Write((int)MCRtbFid.FID_LINESTR);
				binWriter.Write(s.Substring(s.IndexOf('\t') + 1));
			}
			binWriter.Write((int)MCRtbFid.FID_END);
		}

		/// <summary>
		/// Appends one plain paragraph per saved line to the current inList. Callers decide
		/// beforehand whether existing items are cleared, as Open does, or a trailing empty line is
		/// removed, as Load does.
		/// </summary>
		public bool rtbIn_readFromFile(BinaryReader binReader)
		{
			for (MCRtbFid fileID = (MCRtbFid)binReader.ReadInt32(); fileID != MCRtbFid.FID_END; fileID = (MCRtbFid)binReader.ReadInt32())
			{
				switch (fileID)
				{
					case MCRtbFid.FID_LINESTR:
						string tmpStr = binReader.ReadString();

						Paragraph p = new Paragraph(new Run(tmpStr));
						ListItem li = new ListItem(p);
						this.inList.ListItems.Add(li);
						break;

					case MCRtbFid.FID_END:
						break;

					default:
						return false;
				}
			}
			return true;
		}
		#endregion event rtbIn

		#region event rtbOut
		/// <summary>
		/// Resets the output document, its list and the saved records together, so records and
		/// visible paragraphs start empty and in step. Unlike the input list, the output list
		/// starts with no item.
		/// </summary>
		private void rtbOut_Reset()
        {
			this.rtbOut.Document = new FlowDocument();
			this.rtbOut.Document.LineHeight = 20;
			this.rtbOut_ListAttach();
			this.outListForFile = null;
			this.outListForFile = new List<MCOutElement>();
		}
		private void rtbOut_ListAttach()
		{
			this.outList = new System.Windows.Documents.List();
			this.outList.MarkerStyle = TextMarkerStyle.Disc;

			this.rtbOut.Document.Blocks.Add(this.outList);
		}

		/// <summary>
		/// Writes every record behind an FID_OUT_ELEMENT tag, then the section's end tag.
		/// </summary>
		public void rtbOut_writeToFile(BinaryWriter binWriter)
		{
            foreach (MCOutElement item in this.outListForFile)
            {
				binWriter.Write((int)MCRtbFid.FID_OUT_ELEMENT);
				item.writeToFile(binWriter);
			}

			binWriter.Write((int)MCRtbFid.FID_END);
		}

		/// <summary>
		/// Appends the records it reads to outListForFile without rendering them; the callers
		/// render the new ones. An unknown tag ends the read with false.
		/// </summary>
		public bool rtbOut_readFromFile(BinaryReader binReader)
		{
			bool retVal = true;
			for (MCRtbFid fileID = (MCRtbFid)binReader.ReadInt32(); fileID != MCRtbFid.FID_END; fileID = (MCRtbFid)binReader.ReadInt32())
			{
				switch (fileID)
				{
					case MCRtbFid.FID_OUT_ELEMENT:
						MCOutElement mcOutElement = new MCOutElement();
						retVal = mcOutElement.readFromFile(binReader);

						if (retVal)
						{
							this.outListForFile.Add(mcOutElement);
						}
						break;

					case MCRtbFid.FID_END:
						break;

					default:
						return false;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Renders one record as a list item: a paragraph with the text and, for a table, a Figure
		/// holding a bordered table with 165-unit columns, anchored at the left of the page and the
		/// top of the paragraph.
		/// </summary>
		private void rtbOut_addLineElement(MCOutElement mcOutElement)
		{
			Paragraph tmpP = new Paragraph();
			tmpP.Inlines.Add(new Run(mcOutElement.lineStr));

			if (mcOutElement.containsTable())
			{
				Table tmpT = new Table();

				TableColumn[] col = new TableColumn[mcOutElement.columns];
				for (int i = 0; i < mcOutElement.columns; i++)
				{
					col[i] = new TableColumn();
					col[i].Width = new GridLength(165);
					tmpT.Columns.Add(col[i]);
				}

				TableRowGroup rowGroup1 = new TableRowGroup();
				TableRow[] r1 = new TableRow[mcOutElement.rows];
				for (int i = 0; i < mcOutElement.rows; i++)
				{
					r1[i] = new TableRow();
					for (int k = 0; k < mcOutElement.columns; k++)
					{
						TableCell cell1 = new TableCell(new Paragraph(new Run(mcOutElement.cell[i][k])));
						cell1.TextAlignment = TextAlignment.Center;
						cell1.BorderThickness = new Thickness(1);
						cell1.BorderBrush = new SolidColorBrush(Colors.DarkGray);
						r1[i].Cells.Add(cell1);
					}
					rowGroup1.Rows.Add(r1[i]);
				}
				tmpT.RowGroups.Add(rowGroup1);

				Figure tableFigure = new Figure(tmpT);
				tableFigure.Width = new FigureLength(this.rtbOut.Width);
				tableFigure.HorizontalAnchor = FigureHorizontalAnchor.PageLeft;
				tableFigure.VerticalAnchor = FigureVerticalAnchor.ParagraphTop;

				tmpP.Inlines.Add(tableFigure);
			}

			ListItem tmpLI = new ListItem(tmpP);
			this.outList.ListItems.Add(tmpLI);
		}

		/// <summary>
		/// Saves the selection, or the whole document when nothing is selected, as RTF or plain
		/// text, depending on the chosen filter.
		/// </summary>
		private void rtb_Export(RichTextBox rtb)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "RTF-Dateien|*.rtf|Text-Dateien|*.txt";

			if (saveFileDialog.ShowDialog() == true)
			{
				try
				{
					string dataFormat = null;
					switch (saveFileDialog.FilterIndex)
					{
						case 1:
							dataFormat = DataFormats.Rtf;
							break;
						case 2:
							dataFormat = DataFormats.Text;
							break;
						case 3:
							dataFormat = DataFormats.Xaml;
							break;
					}

					// An empty selection falls back to the full document.
					TextRange strContent = new TextRange(rtb.Selection.Start, rtb.Selection.End);

					if (strContent.IsEmpty)
					{
						strContent = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
					}

					FileStream fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.ReadWrite);

					strContent.Save(fileStream, dataFormat);
					fileStream.Close();
				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message, "Exception!");
				}
			}
		}

		/// <summary>
		/// Loads a file into the given box and replaces its whole content; the "Alle Dateien"
		/// filter is read as plain text.
		/// </summary>
		private void rtb_Import(RichTextBox rtb)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "RTF-Dateien|*.rtf|Text-Dateien|*.txt|XAML-Dateien|*.xaml|Alle Dateien|*.*";

			if (openFileDialog.ShowDialog() == true)
			{
				try
				{
					string dataFormat = null;
					switch (openFileDialog.FilterIndex)
					{
						case 1:
							dataFormat = DataFormats.Rtf;
							break;
						case 2:
						case 4:
							dataFormat = DataFormats.Text;
							break;
						case 3:
							dataFormat = DataFormats.Xaml;
							break;
					}

					FlowDocument doc = rtb.Document;
					TextRange strContent = new TextRange(doc.ContentStart, doc.ContentEnd);

					FileStream fileStream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.ReadWrite);
					strContent.Load(fileStream, dataFormat);
					fileStream.Close();
				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message, "Exception!");
				}
			}
		}
		#endregion event rtbOut
	}
}
