/*
 * Edits derivative guidelines for abstract functions on working copies of the caller's scalar,
 * matrix and function lists, which the constructor builds through getCopy. The combo box lists the
 * abstract functions, and selecting one sets current_mcFct and shows its first guide. Back and
 * ahead move current_index through that function's guide list, while Set validates the controls
 * and then updates or appends a guide, and Delete removes the matching guide. Apply writes copies
 * back to the caller and keeps the dialog open; OK hands over the local objects themselves and
 * closes; Cancel discards local edits. DialogResult is true whenever an earlier Apply ran.
 */
namespace SelvaVel
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;
	using System.Windows.Forms;

	/// <summary>
	/// Interaktionslogik für MCWindowDefValueGuideline.xaml
	/// </summary>
	public partial class MCWindowDefValueGuideline : Window
	{
		/// <summary>
		/// The caller's lists; only Apply and OK change their contents.
		/// </summary>
		private List<MCScalar> pOrgScalarList;
		private List<MCMat> pOrgMatList;
		private List<MCFct> pOrgFctList;

		/// <summary>
		/// Working lists that every edit goes to, so Cancel can drop them without touching the
		/// caller's data.
		/// </summary>
		private List<MCScalar> localScalarList;
		private List<MCMat> localMatList;
		private List<MCFct> localFctList;
		/// <summary>
		/// The function chosen in the combo box; navigation, Set and Delete all act on its guide
		/// list.
		/// </summary>
		private MCFct current_mcFct;
		/// <summary>
		/// Position of the displayed guide in the current function's guide list, or -1 when no
		/// stored guide is shown.
		/// </summary>
		private int current_index;
		/// <summary>
		/// Set by Apply so that Cancel, Escape or closing the window still report true after
		/// changes were applied.
		/// </summary>
		private bool dialogDataChanged;

		public MCWindowDefValueGuideline(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
		{
			InitializeComponent();

			Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
			this.Icon = BitmapFrame.Create(iconUri);

			pOrgScalarList = pOSL;
			pOrgMatList = pOML;
			pOrgFctList = pOFL;

			localScalarList = new List<MCScalar>();
			localMatList = new List<MCMat>();
			localFctList = new List<MCFct>();
			dialogDataChanged = false;
			current_mcFct = null;
			current_index = -1;

			textBoxVariables.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
			textBoxVariables.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
			textBoxDerivativeGuideline.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
			textBoxDerivativeGuideline.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

			if (pOrgScalarList != null)
			//--------------------------
			{
				foreach (MCScalar item in pOrgScalarList)
				{
					// The local lists hold what getCopy returns for each original item.
					localScalarList.Add(item.getCopy());
				}
			}
			//--------------------------
			if (pOrgFctList != null)
			{
				foreach (MCFct item in pOrgFctList)
				{
					localFctList.Add(item.getCopy());
				}
			}
			//--------------------------
			if (pOrgMatList != null)
			{
				foreach (MCMat item in pOrgMatList)
				{
					localMatList.Add(item.getCopy());
				}
			}

			// Grade 1 is the default before any function or guide is shown.
			radioButtonFirstDerivative.IsChecked = true;
			buttonAhead.Content = ">>";
			buttonBack.Content = "<<";
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		//==========================================================
		{
			try
			{
				fillComboBoxen();
				// Selecting the first entry raises SelectionChanged, which shows that function's
				// first guide.
				comboBoxFunction.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Rebuilds the combo box from the local abstract functions and tries to reselect the
		/// previously chosen name. Clearing the items can raise SelectionChanged, which resets
		/// current_mcFct and current_index.
		/// </summary>
		private void fillComboBoxen()
		//===========================
		{
			string selectedItem = string.Empty;
			if (comboBoxFunction.SelectedItem != null)
			{
				selectedItem = comboBoxFunction.SelectedItem.ToString();
			}

			//00. clear comboBoxFunction
			comboBoxFunction.Items.Clear();

			//01. fill comboBoxFunction
			foreach (MCFct mcFct in localFctList)
			{
				if (mcFct.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT)
				{
					if (mcFct.mcFctDerGuideList != null)
					{
						// Sorting each guide list by grade here is what makes back and ahead step
						// through grades in rising order.
						mcFct.mcFctDerGuideList.Sort(delegate (MCFctDerGuide x, MCFctDerGuide y)
						{
							// Ascending by grade: 3, 1, 2 becomes 1, 2, 3. List.Sort is not
							// stable, so guides with equal grade may change places.
							return x.gradeOfDerivative < y.gradeOfDerivative ? -1 : (x.gradeOfDerivative == y.gradeOfDerivative ? 0 : 1);
						});
					}
					comboBoxFunction.Items.Add(mcFct.name);
				}
			}

			//01. select index item
			comboBoxFunction.SelectedItem = selectedItem;
		}

		/// <summary>
		/// Opens the function definition dialog on the local lists for the name in the combo box
		/// text. The combo box is refilled only when that dialog returns true, so new or changed
		/// abstract functions appear.
		/// </summary>
		private void comboBoxFunction_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		//==================================================================================
		{
			try
			{
				string name = comboBoxFunction.Text;

				MCWindowDefFct mcWindowDefFct = new MCWindowDefFct(localScalarList, localMatList, localFctList, name);
				if (mcWindowDefFct.ShowDialog() == true)
				{
					fillComboBoxen();
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Stops at the first failing rule, shows its message and returns false. Both objects must
		/// exist, and the function name must pass isValidName. The guide's dependency string must
		/// yield exactly as many rxUserSymbol matches as its grade, and each match must also occur
		/// among the function's own matches. Example: if the function yields a, b and a grade-2
		/// guide yields a, a, it passes. A lone a fails the count, and a, c fails because c is
		/// missing.
		/// </summary>
		private bool validationCheck(MCFct mcFct, MCFctDerGuide mcFctDerGuide)
		//==================================================
		{
			string err = string.Empty;
			bool isOK = true;

			if (mcFct == null || mcFctDerGuide == null)
			{
				err = "Datendefinitionsfehler - zur Durchführung der Aktion fehlen die korrekten Daten!" + "\r\n";
				System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + "\r\n\r\n" + err, "Fehler");
				isOK = false;
				return isOK;
			}

			if (MCExpression.isValidName(mcFct.name, ref err, null, (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
			{
				System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + "\r\n\r\n" + err, "Fehler");
				isOK = false;
				return isOK;
			}

			MatchCollection Matches1 = MCExpression.rxUserSymbol.Matches(mcFct.dependencyStr);
			MatchCollection Matches2 = MCExpression.rxUserSymbol.Matches(mcFctDerGuide.dependencyStr);

			// A repeated derivative variable has to be typed once per derivative, so the match
			// count must equal the grade.
			if (Matches2.Count != mcFctDerGuide.gradeOfDerivative)
			{
				err = "Für die Vorgabe einer " + mcFctDerGuide.gradeOfDerivative.ToString() + ".-ten Ableitung müssen ebenso viele Ableitungsvariablen (also " + mcFctDerGuide.gradeOfDerivative.ToString() + ") eingegeben werden." + " Soll eine mehrfache Ableitung nach ein und derselben Variablen durchgeführt werden, so ist diese mehrmals einzugeben." + "\r\n";
				System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + "\r\n\r\n" + err, "Fehler");
				isOK = false;
				return isOK;
			}

			bool found;
			for (int i = 0; i < Matches2.Count; i++)
			{
				found = false;
				for (int j = 0; j < Matches1.Count; j++)
				{
					// A case-sensitive comparison of the matched text; duplicates in either list
					// do not matter.
					if (string.Compare(Matches1[j].Value, Matches2[i].Value) == 0)
					{
						found = true;
					}
				}

				if (!found)
				{
					err = "Der Ableitungsparameter [" + Matches2[i].Value + "] wurde nicht in der Definition der abstrakten Funktion [" + mcFct.name + "] gefunden!" + "\r\n";
					System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + "\r\n\r\n" + err, "Fehler");
					isOK = false;
					return isOK;
				}
			}
			return isOK;
		}

		/// <summary>
		/// A null argument resets the controls for entering a new guide: first derivative, empty
		/// fields and active checked. A stored grade outside 1 to 3 is shown as first derivative.
		/// </summary>
		private void fillData(MCFctDerGuide mcFctDerGuide)
		//======================================
		{
			if (mcFctDerGuide == null)
			{
				radioButtonFirstDerivative.IsChecked = true;
				textBoxVariables.Text = string.Empty;
				textBoxDerivativeGuideline.Text = string.Empty;
				checkBoxActive.IsChecked = true;
			}
			else
			{
				if (mcFctDerGuide.gradeOfDerivative == 1)
				{
					radioButtonFirstDerivative.IsChecked = true;
				}
				else if (mcFctDerGuide.gradeOfDerivative == 2)
				{
					radioButtonSecondDerivative.IsChecked = true;
				}
				else if (mcFctDerGuide.gradeOfDerivative == 3)
				{
					radioButtonThirdDerivative.IsChecked = true;
				}
				else
				{
					radioButtonFirstDerivative.IsChecked = true;
				}

				textBoxVariables.Text = mcFctDerGuide.dependencyStr;
				textBoxDerivativeGuideline.Text = mcFctDerGuide.guideStr;
				checkBoxActive.IsChecked = mcFctDerGuide.active;
			}
		}

		/// <summary>
		/// Builds a new guide from the controls each time, so Set and Delete find the stored guide
		/// through Equals and not by reference. Grade is 0 when no radio button is checked, which
		/// validationCheck accepts only when there are no matches. The guide text passes through
		/// prepareForProcessing; the variables are taken as typed.
		/// </summary>
		private MCFctDerGuide getDataItem()
		//=================================
		{
			MCFctDerGuide mcFctDerGuide = new MCFctDerGuide();

			if (radioButtonFirstDerivative.IsChecked == true)
			{
				mcFctDerGuide.gradeOfDerivative = 1;
			}
			else if (radioButtonSecondDerivative.IsChecked == true)
			{
				mcFctDerGuide.gradeOfDerivative = 2;
			}
			else if (radioButtonThirdDerivative.IsChecked == true)
			{
				mcFctDerGuide.gradeOfDerivative = 3;
			}
			else
			{
				mcFctDerGuide.gradeOfDerivative = 0;
			}

			mcFctDerGuide.guideStr = MCExpression.prepareForProcessing(textBoxDerivativeGuideline.Text);
			mcFctDerGuide.dependencyStr = textBoxVariables.Text;
			mcFctDerGuide.active = checkBoxActive.IsChecked == true;

			return mcFctDerGuide;
		}

		/// <summary>
		/// Resets the shared state first, so a missing function or empty selection leaves nothing
		/// current. It then shows the first guide, the lowest grade after sorting, or blank fields.
		/// </summary>
		private void comboBoxFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				current_mcFct = null;
				current_index = -1;

				if (comboBoxFunction.SelectedItem != null)
				{
					string name = comboBoxFunction.SelectedItem.ToString();
					// Looks the name up in the local list, not the caller's, so edits made in this
					// dialog are what is shown.
					MCFct mcFct = localFctList.Find(x => string.Compare(x.name, name) == 0);

					if (mcFct == null)
					{
						return;
					}

					current_mcFct = mcFct;

					if (mcFct.mcFctDerGuideList != null && mcFct.mcFctDerGuideList.Count > 0)
					{
						fillData(mcFct.mcFctDerGuideList[0]);
						current_index = 0;
					}
					else
					{
						fillData(null);
						current_index = -1;
					}
				}
				checkForActivationMoveButtons();
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		private bool isThereOneBackwards()
		//================================
		{
			// False at index 0 and also at -1, when nothing stored is displayed.
			return current_mcFct != null && current_mcFct.mcFctDerGuideList != null && current_index > 0;
		}

		private bool isThereOneAhead()
		//=============================
		{
			// With three guides, index 1 gives true because 1 < 2, and index 2 gives false. With
			// -1 and a non-empty list it gives true, which Delete relies on to land on index 0.
			return current_mcFct != null && current_mcFct.mcFctDerGuideList != null && current_index < current_mcFct.mcFctDerGuideList.Count - 1;
		}

		private void checkForActivationMoveButtons()
		//==========================================

		{
			buttonBack.IsEnabled = isThereOneBackwards();
			buttonAhead.IsEnabled = isThereOneAhead();
		}

		private void buttonBack_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (isThereOneBackwards())
				{
					// The pre-decrement moves current_index before the list is read, so index and
					// display stay in step.
					fillData(current_mcFct.mcFctDerGuideList[--current_index]);
				}
				checkForActivationMoveButtons();
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		private void buttonAhead_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (isThereOneAhead())
				{
					fillData(current_mcFct.mcFctDerGuideList[++current_index]);
				}
				checkForActivationMoveButtons();
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Removes from the current function's local guide list the first guide equal to what the
		/// controls hold. It then clears the fields and shows the new first guide if one remains.
		/// </summary>
		private void buttonDelete_Click(object sender, RoutedEventArgs e)
		//=======================================================
		{
			try
			{
				MCFctDerGuide mcFctDerGuide = getDataItem();

				if (current_mcFct != null)
				{
					if (current_mcFct.mcFctDerGuideList != null)
					{
						current_mcFct.mcFctDerGuideList.Remove(mcFctDerGuide);
					}
				}

				fillData(null);
				// Starting from -1 means the pre-increment below lands on index 0 whenever the
				// list is not empty.
				current_index = -1;

				if (isThereOneAhead())
				{
					fillData(current_mcFct.mcFctDerGuideList[++current_index]);
				}

				checkForActivationMoveButtons();
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!" + "\r\n\r\nMessage: " + ex.Message, "Exception!");
				return;
			}
		}

		/// <summary>
		/// Validates the controls against the current function, then either overwrites an equal
		/// stored guide in place or appends a new one. current_index ends up pointing at the guide
		/// that was changed.
		/// </summary>
		private void buttonSet_Click(object sender, RoutedEventArgs e)
		//=======================================================
		{
			try
			{
				MCFctDerGuide mcFctDerGuide = getDataItem();

				if (!validationCheck(current_mcFct, mcFctDerGuide))
				{
					return;
				}

				// The first guide of a function creates its list.
				if (current_mcFct.mcFctDerGuideList == null)
				{
					current_mcFct.mcFctDerGuideList = new List<MCFctDerGuide>();
				}

				current_index = -1;
				for (int i = 0; i < current_mcFct.mcFctDerGuideList.Count; i++)
				{
					if (current_mcFct.mcFctDerGuideList[i].Equals(mcFctDerGuide))
					{
						current_index = i;
						// copyTo writes the control values into the stored object, so the list
						// keeps its original instance and position.
						mcFctDerGuide.copyTo(current_mcFct.mcFctDerGuideList[i]);
						break;
					}
				}
				// A new guide goes to the end of the list and is not sorted by grade until
				// fillComboBoxen runs again.
				if (current_index < 0)
				{
					current_mcFct.mcFctDerGuideList.Add(mcFctDerGuide);
					current_index = current_mcFct.mcFctDerGuideList.Count - 1;
				}
				checkForActivationMoveButtons();
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!" + "\r\n\r\nMessage: " + ex.Message, "Exception!");
				return;
			}
		}

		/// <summary>
		/// Local edits are dropped here; the caller's lists differ from the start only if Apply
		/// ran, and dialogDataChanged reports exactly that.
		/// </summary>
		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				localFctList.Clear();
				localMatList.Clear();
				localScalarList.Clear();

				DialogResult = dialogDataChanged;
				this.Close();
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Replaces the caller's contents with getCopy results, so edits made after Apply stay
		/// local until the next Apply or OK. The dialog stays open.
		/// </summary>
		private void buttonApply_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				pOrgFctList.Clear();
				pOrgMatList.Clear();
				pOrgScalarList.Clear();

				foreach (MCFct item in localFctList)
				{
					pOrgFctList.Add(item.getCopy());
				}

				foreach (MCMat item in localMatList)
				{
					pOrgMatList.Add(item.getCopy());
				}

				foreach (MCScalar item in localScalarList)
				{
					pOrgScalarList.Add(item.getCopy());
				}

				dialogDataChanged = true;
			}
			catch
			{
				System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
				return;
			}
		}

		/// <summary>
		/// Unlike Apply, this puts the local objects themselves into the caller's lists and then
		/// empties the local lists before closing.
		/// </summary>
		private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				pOrgFctList.Clear();
				pOrgMatList.Clear();
				pOrgScalarList.Clear();

				foreach (MCFct item in localFctList)
				{
					pOrgFctList.Add(item);
				}

				foreach (MCMat item in localMatList)
				{
					pOrgMatList.Add(item);
				}

				foreach (MCScalar item in localScalarList)
				{
					pOrgScalarList.Add(item);
				}

				localFctList.Clear();
				localMatList.Clear();
				localScalarList.Clear();

				DialogResult = true;
				this.Close();
			}
			catch
			{
				System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
				return;
			}
		}

		private void buttonViewListPreview_Click(object sender, RoutedEventArgs e)
		//=============================================================
		{
			try
			{
				// Passes the local list, so the preview shows edits that have not been applied
				// yet.
				MCWindowDefValueGuideOverwiew mcWindowDefValueGuideOverwiew = new MCWindowDefValueGuideOverwiew(localFctList);
				mcWindowDefValueGuideOverwiew.ShowDialog();
				// Dispose runs only after the modal window has closed, because ShowDialog blocks
				// until then.
				mcWindowDefValueGuideOverwiew.Dispose();
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		//==============================================================================

		{
			if (e.Key == System.Windows.Input.Key.F1)
			{
				System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Werte-Vorgaben");
			}
			else if (e.Key == System.Windows.Input.Key.Escape)
			{
				// Escape acts as Cancel, with no sender arguments.
				this.buttonCancel_Click(sender, null);
			}
		}

		/// <summary>
		/// Closing from the title bar otherwise gives no true result, so applied changes are
		/// reported here as well.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (dialogDataChanged)
			{
				DialogResult = true;
			}
		}
	}
}
