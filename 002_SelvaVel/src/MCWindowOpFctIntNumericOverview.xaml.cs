using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Data;

namespace SelvaVel
{
	/// <summary>
	/// Dieses Formular dient der Anzeigen eines mehrdimensionalen Feldes fuer die numerische Integration.
	/// </summary>
	public partial class MCWindowOpFctIntNumericOverview : System.Windows.Window, IDisposable
	{
		private double[][,] orgMethodData;		// Alle Datenseiten des Verfahrens.
		private double[,] localDataField;		// Aktuell angezeigte Datenseite.
		private DataSet ds;
		private System.Data.DataColumn[] col;
		private System.Data.DataRow[] rw;
		private bool disposed = false;

		/// <summary>
		/// Static so the row-header converter can read the chosen method without a reference to the
		/// window; a second open overview window overwrites it.
		/// </summary>
		public static MCIntegrationParameters mcIntPara;
		/// <summary>
		/// Set in the constructor and cleared on Closing; while it is null the converter's lookup
		/// throws and every row header falls back to " R(xxx) ".
		/// </summary>
		public static DataGrid st_dataGridMatrixVariable;

		/// <summary>
		/// Gibt die Tabellendaten frei.
		/// </summary>
		public void Dispose()
		{
			if (!this.disposed)
			{
				Dispose(true);
				GC.SuppressFinalize(this);
				this.disposed = true;
			}
		}

		/// <summary>
		/// Gibt die Tabellendaten frei.
		/// </summary>
		/// <param name="disposing">[IN] ... true, wenn verwaltete Ressourcen freigegeben werden sollen.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// If no page was ever built, rows, columns and the DataSet are not released here,
				// and disposed is still set to true by the caller.
				if (this.rw == null || this.col == null || this.ds?.Tables == null) return;

				for (int idx = this.rw.Length - 1; idx >= 0; idx--)
				{
					this.rw[idx] = null;
				}
				for (int idx = this.col.Length - 1; idx >= 0; idx--)
				{
					this.col[idx] = null;
				}
				this.ds.Tables.Clear();
				// Clearing the tables first detaches the DataTable currently bound to
				// dataGridMatrix before the DataSet is disposed.
				this.ds.Dispose();
				this.ds = null;
			}
		}

		/// <summary>
		/// The finalizer passes false, so it never touches the managed DataSet or the row and
		/// column arrays.
		/// </summary>
		~MCWindowOpFctIntNumericOverview()
		{
			Dispose(false);
		}

		/// <summary>
		/// Konstruktor fuer das Tabellen-Anzeige-Formular des numerischen Integrierens...
		/// </summary>
		/// <param name="mcIP">[IN] ... Definition der Anzeigetabelle.</param>
		/// <param name="methodData">[IN] ... Daten, die in der Tabelle angezeigt werden sollen.</param>
		public MCWindowOpFctIntNumericOverview(MCIntegrationParameters mcIP, double[][,] methodData)
		{
			InitializeComponent();

            Uri uri = new Uri(@"pack://application:,,,/MCAna_Icon09.png");
            this.Icon = BitmapFrame.Create(uri);
            this.orgMethodData = methodData; // Daten, die in der Tabelle(dataGridMatrix) angezeigt werden sollen. 
            
            // Referenz auf die DataGrid-Komponente der Variablenmatrix
            st_dataGridMatrixVariable = this.dataGridMatrix;

            this.ds = null;

            // Referenz auf die Integrationsparameter holen...
            mcIntPara = mcIP;

            // default - Matrix setzen...
            localDataField = methodData[0];
			switch (mcIntPara.method)
			{
				case MCIntegrationParameters.MCIntegrationMethod.Rechteck_linksseitig:
					this.Title = "Datenreihe des Rechteck-Verfahrens (linksseitig):";
					break;
				case MCIntegrationParameters.MCIntegrationMethod.Rechteck_rechtsseitig:
					this.Title = "Datenreihe des Rechteck-Verfahrens (rechtsseitig):";
					break;
				case MCIntegrationParameters.MCIntegrationMethod.Trapez:
					this.Title = "Datenreihe des Trapez-Verfahrens:";
					break;
				case MCIntegrationParameters.MCIntegrationMethod.Mittelpunkt:
					this.Title = "Datenreihe des Mittelpunkt-Verfahrens:";
					break;
				case MCIntegrationParameters.MCIntegrationMethod.Simpson:
					this.Title = "Datenreihe des Simpson-Verfahrens:";
					break;
				case MCIntegrationParameters.MCIntegrationMethod.Romberg:
					this.Title = "Dreiecksschema des Romberg-Verfahrens:";
					break;
				case MCIntegrationParameters.MCIntegrationMethod.Adaptive:
					this.Title = "Datenreihe des adaptiven Verfahrens:";
					break;
				default:
					this.Title = "Datenreihe unbekannter Methode!";
					break;
			}

			// One page entry per matrix. Example: 3 matrices give the entries "1", "2", "3".
			for (int i = 0; i < this.orgMethodData.GetLength(0); i++)
            {
				this.comboBoxPage.Items.Add((i + 1).ToString());
            }
			// Setting the index raises SelectionChanged, which builds and binds the first page, so
			// InitializeComponent must already have run and the fields must be set.
			this.comboBoxPage.SelectedIndex = 0;
		}

		/// <summary>
		/// Event-Handler beim Laden des Formulars.
		/// </summary>
		/// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
		/// <param name="e">[IN] - Zusaetzliche Daten.</param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            
        }

		/// <summary>
		/// Methoden-Wrapper fuer die Erstellung des numerischen Integrationsfeldes...
		/// </summary>
		private DataSet getDataSet()
		{ 
            try
			{
				int singleTupel;
				int idxCol;
				string strVal;
				MCOptions options = MCOptions.getMainOptionElement(); // Referenz auf Einstellungen holen...

                System.Data.DataTable dt = new System.Data.DataTable();
				this.col = new System.Data.DataColumn[localDataField.GetLength(1)];
				this.rw = new System.Data.DataRow[localDataField.GetLength(0)];

				for (idxCol = 0; idxCol < this.col.Length; idxCol++)
				{
					this.col[idxCol] = dt.Columns.Add("Sp(" + idxCol.ToString() + ")", typeof(string));
				}

				// Zeilen/Spaltenmatrix in einzelnen Row-Streams einpacken...
				for (singleTupel = 0; singleTupel < this.rw.Length; singleTupel++)
				{
					this.rw[singleTupel] = dt.NewRow();
					for (idxCol = 0; idxCol < this.col.Length; idxCol++)
					{
						// The Romberg triangle is stored transposed. Cell [row r, col c] reads
						// localDataField[c, r], and only c <= r is shown. Example: row 2 shows
						// columns 0 to 2, and the rest stay blank.
						if (mcIntPara.method == MCIntegrationParameters.MCIntegrationMethod.Romberg)
						{
							strVal = (idxCol <= singleTupel) ? MCExpression.getValueString(localDataField[idxCol, singleTupel], options.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY)) : string.Empty;
						}
						else if ((mcIntPara.method == MCIntegrationParameters.MCIntegrationMethod.Rechteck_linksseitig && singleTupel == rw.Length - 1) ||
								 (mcIntPara.method == MCIntegrationParameters.MCIntegrationMethod.Rechteck_rechtsseitig && singleTupel == 0) ||
							     (mcIntPara.method == MCIntegrationParameters.MCIntegrationMethod.Mittelpunkt && singleTupel == rw.Length - 1)) 
						{
							strVal = string.Empty;
						}
						else
						{
							strVal = MCExpression.getValueString(localDataField[singleTupel, idxCol], options.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
						}
						this.rw[singleTupel]["Sp(" + idxCol.ToString() + ")"] = strVal;
					}
					dt.Rows.Add(this.rw[singleTupel]);
				}

				// Und in vorhandenen DataSet einpacken... - zur Anzeige...
				this.ds = new DataSet();
				this.ds.Tables.Add(dt);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
			}
			return this.ds;
		}

		/// <summary>
		/// Event-Handler veraendert den /Selection-Index der comboBox im Befehlsfenster zum numerischem Integrieren.
		/// </summary>
		/// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
		/// <param name="e">[IN] - Zusaetzliche Daten.</param>
		private void comboBoxPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Any exception here, including an empty page from getDataSet, is shown in a message
			// box and the grid keeps its old binding.
			try
			{
				int selIndex = this.comboBoxPage.SelectedIndex;
				if (selIndex < 0 || selIndex >= this.orgMethodData.GetLength(0))
				{
					return;
				}

				this.localDataField = this.orgMethodData[selIndex];
				this.ds = getDataSet(); // neue Datenmatrix erzeugen...
				// Binding the DataTable through DataContext lets ItemsSource="{Binding}"
				// auto-generate one column per "Sp(i)".
				this.dataGridMatrix.DataContext = this.ds.Tables[0];
            }
            catch (Exception ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Event-Handler beendet das Window zur Anzeige des numerischen Integrierens.
		/// </summary>
		/// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
		/// <param name="e">[IN] - Zusaetzliche Daten.</param>
		private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Event-Handler KeyDown...
		/// </summary>
		/// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
		/// <param name="e">[IN] - Zusaetzliche Daten.</param>
		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Bei Druck auf F1 -> Aufruf der Hilfe unter dem Stichwort "Integrations-Datenansicht"
			if (e.Key == System.Windows.Input.Key.F1)
			{
				System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Integrations-Datenansicht");
				return;
			}
			else if (e.Key == System.Windows.Input.Key.Escape)
			{
				// Fenster zur Datenansicht des Integrierens schliessen
				this.buttonOk_Click(sender, null);
				return;
			}
		}

		/// <summary>
		/// Event-Handler AutoGeneratingColumn ...
		/// </summary>
		/// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
		/// <param name="e">[IN] - Zusaetzliche Daten.</param>
		private void dataGridMatrix_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
		}

		/// <summary>
		/// Event-Handler Closing...
		/// </summary>
		/// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
		/// <param name="e">[IN] - Zusaetzliche Daten.</param>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Releases the static grid reference so the converter no longer looks rows up in a
			// closed window.
			MCWindowOpFctIntNumericOverview.st_dataGridMatrixVariable = null;
		}
	}

	/// <summary>
	/// Wandelt einen Index der Container-Items des DataGrids in ein Index der Kennzeichnung der Spalten fuer numerische Integrale um...
	/// </summary>
	public class ConvertNumericIntegralItemToIndexOfDataGridRow : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
                System.Data.DataRowView row = (System.Data.DataRowView)value;
                // IndexOf is a linear search per row header, so labelling all rows costs time
                // proportional to the square of the row count.
                int selIndex = MCWindowOpFctIntNumericOverview.st_dataGridMatrixVariable.Items.IndexOf(row);
				MCIntegrationParameters.MCIntegrationMethod method = MCWindowOpFctIntNumericOverview.mcIntPara.method;
				string str_sel = string.Empty;

				switch (method)
				{
					case MCIntegrationParameters.MCIntegrationMethod.Rechteck_linksseitig:
						str_sel = " f" + selIndex.ToString() + "(x,y) ";
						break;
					case MCIntegrationParameters.MCIntegrationMethod.Rechteck_rechtsseitig:
						str_sel = " f" + selIndex.ToString() + "(x,y) ";
						break;
					case MCIntegrationParameters.MCIntegrationMethod.Trapez:
						str_sel = " f" + selIndex.ToString() + "(x,y) ";
						break;
					case MCIntegrationParameters.MCIntegrationMethod.Mittelpunkt:
						str_sel = " f" + selIndex.ToString() + "(x,y) ";
						break;
					case MCIntegrationParameters.MCIntegrationMethod.Simpson:
						str_sel = " f" + selIndex.ToString() + "(x,y) ";
						break;
					case MCIntegrationParameters.MCIntegrationMethod.Romberg:
						str_sel = " T(h" + selIndex.ToString() + ") = ";
						break;
					case MCIntegrationParameters.MCIntegrationMethod.Adaptive:
						str_sel = " f" + selIndex.ToString() + "(x,y) ";
						break;
					default:
						str_sel = " R(" + selIndex.ToString() + ") ";
						break;
				}
				return str_sel;
			}
			catch
			{
				// Fallback label when the grid or the parameters are not available, or the item is
				// not a DataRowView.
				return " R(xxx) ";
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only; the headers are display text.
			throw new System.NotSupportedException();
		}
	}
}
