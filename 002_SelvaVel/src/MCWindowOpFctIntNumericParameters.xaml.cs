using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace SelvaVel
{
	/// <summary>
	/// Dieses Formular dient der Eingabe der Integrations-Parameter.
	/// </summary>
	public partial class MCWindowOpFctIntNumericParameters : System.Windows.Window
	{
		private MCIntegrationParameters pOrgIntParameters;  // Zeiger auf Original-Integrationsparameter.
		private MCIntegrationParameters localIntParameters; // Lokale Werte.
		public MCWindowOpFctIntNumericParameters(MCIntegrationParameters pOIP)
        {
			InitializeComponent();

            Uri uri = new Uri(@"pack://application:,,,/MCAna_Icon09.png");
            this.Icon = BitmapFrame.Create(uri);

            MCOptions options = MCOptions.getMainOptionElement(); // Referenz auf Optionen/Einstellungen sichern...

            this.pOrgIntParameters = pOIP;  // Referenz auf Original-Integrationsparameter sichern.
            // The copy keeps Cancel and Escape from changing the caller's parameters.
            this.localIntParameters = new MCIntegrationParameters(); // Lokale, editierbare Kopie der Integrationsparameter.
            this.localIntParameters.getNumericOptionParametersFrom(this.pOrgIntParameters);

            // Methoden in die Combobox eintragen...
            this.comboBoxIntegrationMethod.Items.Add("Rechteckverfahren (linksseitig)");
			this.comboBoxIntegrationMethod.Items.Add("Rechteckverfahren (rechtsseitig)");
			this.comboBoxIntegrationMethod.Items.Add("Trapezverfahren");
			this.comboBoxIntegrationMethod.Items.Add("Mittelpunktverfahren");
			this.comboBoxIntegrationMethod.Items.Add("Simpsonverfahren");
			this.comboBoxIntegrationMethod.Items.Add("Rombergverfahren");
			this.comboBoxIntegrationMethod.Items.Add("Adaptives Verfahren");

            // Werte in Editoren uebertragen...
            fillData(this.localIntParameters);
        }

        /// <summary>
        /// Methode uebertraegt Werte einzeln in entspr. Editoren...
        /// </summary>
        /// <param name="mcIntPara">[IN] ... Origional-Integrationsparameter.</param>
        private void fillData(MCIntegrationParameters mcIntPara)
        {
			MCOptions options = MCOptions.getMainOptionElement(); // Optionen/Einstellungen sichern...

			// The combo box index is the enum value, so the order of the Items.Add calls must
			// match the order of MCIntegrationMethod.
			this.comboBoxIntegrationMethod.SelectedIndex = (int)mcIntPara.method;
            this.textBoxIntervalsN.Text					= mcIntPara.n.ToString();
            this.textBoxPrecision.Text					= MCExpression.getValueString(mcIntPara.precision, options.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            this.textBoxMaxDepth.Text					= mcIntPara.maxDepth.ToString();
        }

		/// <summary>
		/// Event-Handler veraendert Selection-Index der comboBox im Befehlsfenster zum numerischem Integrieren.
		/// </summary>
		/// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
		/// <param name="e">[IN] - Zusaetzliche Daten.</param>
		private void comboBoxIntegrationMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            try
            {
                if (this.comboBoxIntegrationMethod.SelectedIndex < 0) return;

                // Index 6 is "Adaptives Verfahren", the seventh entry added. Only that method uses
                // precision and maxDepth, and every other method uses only n.
                if (this.comboBoxIntegrationMethod.SelectedIndex == 6) // Adaptives Verfahren...
				{
					this.labelIntegrationIntervals.IsEnabled	= false;
					this.textBoxIntervalsN.IsEnabled			= false;
					this.labelIntervalsN.IsEnabled				= false;
					this.labelIntegrationPrecision.IsEnabled	= true;
					this.textBoxPrecision.IsEnabled				= true;
					this.labelPrecisionPercent.IsEnabled		= true;
					this.labelIntegrationMaxDepth.IsEnabled		= true;
					this.textBoxMaxDepth.IsEnabled				= true;
				}
				else
				{
					this.labelIntegrationIntervals.IsEnabled	= true;
					this.textBoxIntervalsN.IsEnabled			= true;
					this.labelIntervalsN.IsEnabled				= true;
					this.labelIntegrationPrecision.IsEnabled	= false;
					this.textBoxPrecision.IsEnabled				= false;
					this.labelPrecisionPercent.IsEnabled		= false;
					this.labelIntegrationMaxDepth.IsEnabled		= false;
					this.textBoxMaxDepth.IsEnabled				= false;
				}
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Methode holt Daten aus dem Fenster-Controlen.
        /// </summary>
        /// <param name="mcIntPara">[OUT] ... Integrations-Parameter.</param>
        private bool getDataItem(MCIntegrationParameters mcIntPara)
        {
            double dummyValue;
            string strError = string.Empty;

			try
			{
				mcIntPara.method = (MCIntegrationParameters.MCIntegrationMethod)this.comboBoxIntegrationMethod.SelectedIndex;

				if(this.textBoxIntervalsN.IsEnabled)
				{
                    if (!MCExpression.getDoubleFromString(this.textBoxIntervalsN.Text, out dummyValue))
                    {
                        strError += "- nicht lesbare Anzahl n von Intervallen.\r\n";
                    }
					// Assigned even when parsing fails; the false return then stops buttonOk_Click
					// before the value is used. The cast truncates, so "10.7" becomes 10.
					mcIntPara.n = (int)dummyValue;
                }

                if (this.textBoxPrecision.IsEnabled)
				{
					if (!MCExpression.getDoubleFromString(this.textBoxPrecision.Text, out dummyValue))
					{
						strError += "- nicht lesbare Genauigkeit.\r\n";
					}
					mcIntPara.precision = dummyValue;
				}

				if (this.textBoxMaxDepth.IsEnabled)
				{
					if (!MCExpression.getDoubleFromString(this.textBoxMaxDepth.Text, out dummyValue))
					{
						strError += "- nicht lesbare maximale Berechnungstiefe.\r\n";
					}
					mcIntPara.maxDepth = (int)dummyValue;
				}

				if (strError.Length > 0) MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\nEs konnten nicht alle Felder fehlerfrei eingelesen werden!\r\n\r\n" + strError, "Fehler");
			}
			catch (Exception ex)
			{
				MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
				return false;
			}
			return (strError.Length == 0);
		}

        /// <summary>
        /// Validations-Check der Eingabedaten.
        /// </summary>
        /// <param name="mcIntPara">[IN] ... Integrations-Daten.</param>
        private bool validationCheck(MCIntegrationParameters mcIntPara)
        {
            string strError = string.Empty;
			bool valid = true;
			
			try
			{
				if(mcIntPara.n < 1) strError += "- Die Anzahl der Intervalle ist zu klein! - das Minimum ist [" + 1.ToString() + "].\r\n";
				if(mcIntPara.n > 1024) strError += "- Die Anzahl der Intervalle ist zu groß!- das Maximum ist [" + 1024.ToString() + "].\r\n";
				if(!mcIntPara.hasValidMethod()) strError += "- Fehler in der angewählten Integrationsmethode! - es wurde " + mcIntPara.method.ToString() + "  angewählt.\r\n";
				// The interval count is adjusted only when no earlier error was found, and the
				// text box is updated so the user sees the corrected n.
				if ((strError.Length == 0) && MCIntegrationParameters.alterIntervalsToCorrectValue(mcIntPara.method, ref mcIntPara.n))
				{
					this.textBoxIntervalsN.Text = mcIntPara.n.ToString();
				}
				// Both bounds are exclusive, so a precision of exactly 0 or exactly 100 is
				// rejected.
				if (mcIntPara.precision <= 0.0 || mcIntPara.precision >= 100.0) strError += "- Die prozentuale Genauigkeit liegt nicht im zulässigen Bereich von 0-100.\r\n";
				if (mcIntPara.maxDepth < 1) strError += "- Die maximale Integrationstiefe der adaptiven Quadraturmethode ist kleiner [" + 1.ToString() + "].\r\n";
				if (mcIntPara.maxDepth > 16) strError += "- Die maximale Integrationstiefe der adaptiven Quadraturmethode ist zu groß. Sie ist größer als [" + 16.ToString() + "].\r\n";

				if (strError.Length > 0)
				{
					MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\n" + strError, "Fehler");
					valid = false;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Exception aufgetreten!\r\n\n[" + ex.Message + "]", "Fehler");
				valid = false;
			}
			return valid;
        }

        /// <summary>
        /// Event-Handler zur Beendigung des Scriptes. 
        /// </summary>
        /// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
        /// <param name="e">[IN] - Zusaetzliche Daten.</param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
			this.Close();
		}

		/// <summary>
        /// Event-Handler zum Aufruf des Berechnungsalgorithmus. 
        /// </summary>
        /// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
        /// <param name="e">[IN] - Zusaetzliche Daten.</param>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Reading comes before validation, because validationCheck works on the values
				// parsed into localIntParameters.
				if (!getDataItem(localIntParameters)) return;
                if (!validationCheck(localIntParameters)) return;

                // Uebernehmen der Daten an das Skript...
                this.pOrgIntParameters.getNumericOptionParametersFrom(localIntParameters);

                this.Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
			return;
        }

        /// <summary>
        /// Event-Handler KeyDown...
        /// </summary>
        /// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
        /// <param name="e">[IN] - Zusaetzliche Daten.</param>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Bei Druck auf F1 -> Aufruf der Hilfe unter dem Stichwort "Integrieren"
			if (e.Key == System.Windows.Input.Key.F1)
			{
				System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Integrieren");
				return;
			}
			else if (e.Key == System.Windows.Input.Key.Escape)
			{
				// Fenster zur Parametereingabe des Integrierens schliessen
				this.buttonCancel_Click(sender, null);
				return;
			}
		}

		/// <summary>
		/// Event-Handler Closing...
		/// </summary>
		/// <param name="sender">[IN] - Objekt, von dem das Event versendet wird.</param>
		/// <param name="e">[IN] - Zusaetzliche Daten.</param>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
	}
}
