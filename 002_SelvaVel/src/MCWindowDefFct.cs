using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace SelvaVel
{
	public partial class MCWindowDefFct : Window
	{
		List<MCScalar> pOrgScalarList;   // original scalar list
		List<MCMat> pOrgMatList;         // original matrix list
		List<MCFct> pOrgFctList;         // original scalar-function list (everything happens by refering on it)

		List<MCScalar> localScalarList;   // local scalar list, which contains changes done
		List<MCMat> localMatList;         // local matrix list, which contains changes done
		List<MCFct> localFctList;         // local scalar-function list, which contains changes done

		bool dialogDataChanged;              // flag changes of data

		Task actionWorker_Task;          // worker task

		System.Windows.Input.Cursor orgCursor;

		// use this class, to give an object pointer to the worker - this pointer can be typed and so object can contain results 
		private class MCObjPassed
		{
			/// <summary>
			/// The worker thread fills this object and showActionWorkerResult reads it on the UI
			/// thread after BeginInvoke. pt is the list entry itself, so results are written onto
			/// that entry.
			/// </summary>
			public MCFct pt = null;
			public MCSymTab result = null;               // contains scalar, matrix, definition of function
			public MCSymTab resultOfSimplify = null;
			public string targetName = string.Empty;
			public string excStr = string.Empty;

			// rc code
			public enum RCCode
			{
				/// <summary>
				/// UNDEF means no outcome yet. The worker sets NO_ERROR only if rc is still UNDEF
				/// at the end.
				/// </summary>
				UNDEF = -1,
				NO_ERROR = 0,
				EXCEPTION = 1,
				CANCELLED_BY_USER = 2
			}
			public RCCode rc = RCCode.UNDEF;
		}
		private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);


		// name of the function to select in the combo
		public MCWindowDefFct(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, string name = "")
		{
			InitializeComponent();

			System.Uri uri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
			this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(uri);

			actionWorker_Task = null;
			orgCursor = this.Cursor;

			// store original references
			pOrgScalarList = pOSL;
			pOrgMatList = pOML;
			pOrgFctList = pOFL;

			// create local lists
			localScalarList = new List<MCScalar>();
			localMatList = new List<MCMat>();
			localFctList = new List<MCFct>();

			// indicates changes on the form
			dialogDataChanged = false;

			textBoxDependencies.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
			textBoxDependencies.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
			textBoxFct.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
			textBoxFct.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
			textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
			textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

			// fill the local lists
			if(pOrgFctList!=null)
			{
				foreach (MCFct pt in pOrgFctList)
				{
					// The dialog edits copies, and the originals change only on Apply or OK.
					localFctList.Add(pt.getCopy());
				}
			}

			if(pOrgMatList!=null)
			{
				foreach (MCMat pt in pOrgMatList)
				{
					localMatList.Add(pt.getCopy());
				}
			}

			if(pOrgScalarList!=null)
			{
				foreach (MCScalar pt in pOrgScalarList)
				{
					localScalarList.Add(pt.getCopy());
				}

			}

			// fill and update the combobox by scalar and matrix names
			updateFunctionNameComboBox(name);

			// fill and display the function data
			updateScalarAndMatrixComboBoxen();

			// clear result 1 and 2
			labelResult1.Content = string.Empty;
			labelEqualResult2.Content = string.Empty;
			labelResult2.Content = string.Empty;
		}

		private void fillData(MCFct mcFct)
		{
			textBoxFct.Text = mcFct.fctStr;
			textBoxTarget.Text = mcFct.targetName;
			// type

			if(mcFct.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT)
			{
				checkBoxAbstract.IsChecked = true;
			}
			else
			{
				checkBoxAbstract.IsChecked = false;
			}

			textBoxDependencies.Text = mcFct.dependencyStr;
		}

		void updateFunctionNameComboBox(string name)
		{
			// This starts at -1 so that after the increment n is the index of the item just added.
			// With duplicate names the last match wins.
			int n = -1;
			comboBoxFctName.Items.Clear();

			foreach(MCFct mcFct in localFctList)
			{
				comboBoxFctName.Items.Add(mcFct.name);
				n++;

				if(string.Compare(mcFct.name, name) == 0)
				{
					comboBoxFctName.SelectedIndex = n;
				}
			}

			// No name matched, e.g. an empty name, so the first function is selected.
			if(comboBoxFctName.Items.Count>0 && comboBoxFctName.SelectedIndex<0)
			{
				comboBoxFctName.SelectedIndex = 0;
			}
		}

		void updateScalarAndMatrixComboBoxen()
		{
			int n = comboBoxScalar.SelectedIndex;
			int m = comboBoxMatrix.SelectedIndex;

			comboBoxScalar.Items.Clear();
			comboBoxMatrix.Items.Clear();

			foreach(MCScalar pS in localScalarList)
			{
				comboBoxScalar.Items.Add(pS.name);
			}

			foreach(MCMat pM in localMatList)
			{
				comboBoxMatrix.Items.Add(pM.name);
			}

			// The previous selection is kept while it is in range, else the last item is selected.
			// Index 4 with 3 names becomes 2. An empty list or no previous selection gives -1.
			comboBoxScalar.SelectedIndex = Math.Min(n, comboBoxScalar.Items.Count-1);
			comboBoxMatrix.SelectedIndex = Math.Min(m, comboBoxMatrix.Items.Count-1);
		}

		private void checkBoxAbstract_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				// An abstract function is edited only through its dependencies, so the definition
				// and target are locked.
				textBoxFct.IsEnabled = false;
				textBoxTarget.IsEnabled = false;

				textBoxDependencies.Focus();
			}
			catch (Exception Ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + Ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		private void checkBoxAbstract_Unchecked(object sender, RoutedEventArgs e)
		{
			try
			{
				textBoxFct.IsEnabled = true;
				textBoxTarget.IsEnabled = true;

				textBoxFct.Focus();
			}
			catch (Exception Ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + Ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		// extract function data
		private void comboBoxFctName_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// Every handler first calls questionForCancellation. A true result means it
				// returns without acting.
				if(questionForCancellation())
					return;

				MCFct mcFct = null;

				if (comboBoxFctName.SelectedItem != null)
				{
					string name = (string)comboBoxFctName.SelectedItem.ToString();

					mcFct = localFctList.Find(x => string.Compare(x.name, name) == 0);
					if(mcFct!=null)
					{
						fillData(mcFct);
					}
				}	

				// show result 1
				if (mcFct != null)
				{
					// Matrix and symbolic results are viewed through the button and scalar results
					// in the label. The type is the one stored by the last calculation.
					if (mcFct.mcFctType == MCFct.MCFctType.MATRIX || mcFct.mcFctType == MCFct.MCFctType.FUNCTION)
					{
						labelResult1.Visibility = Visibility.Hidden;
						buttonViewResult.Visibility = Visibility.Visible;
					}
					else
					{
						labelResult1.Visibility = Visibility.Visible;
						buttonViewResult.Visibility = Visibility.Hidden;
					}
				}
				else
				{
					labelResult1.Visibility = Visibility.Visible;
					buttonViewResult.Visibility = Visibility.Hidden;
				}

				// clear results
				labelResult1.Content = string.Empty;
				labelEqualResult2.Content = string.Empty;
				labelResult2.Content = string.Empty;
			}
			catch (Exception Ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + Ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		// -----------------------------------------------------------------------------------------------------
		// double click in combo scalar (call scalar definition dialog or domain edit dialog or domain display)
		// -----------------------------------------------------------------------------------------------------
		private void comboBoxScalar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if(questionForCancellation())
					return;

				string name = comboBoxScalar.SelectedItem?.ToString() ?? string.Empty;

				MCWindowDefScalar mCWindowDefScalar = new MCWindowDefScalar(localScalarList, localMatList, localFctList, name);
				mCWindowDefScalar.ShowDialog();

				updateScalarAndMatrixComboBoxen();
			}
			catch (Exception Ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + Ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		// -----------------------------------------------------------------------------------------------------
		// double click in combo matrix (call matrix edit dialog or matrix display dialog)
		// -----------------------------------------------------------------------------------------------------
		private void comboBoxMatrix_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if(questionForCancellation())
					return;

				string pstrToFind = comboBoxMatrix.SelectedItem?.ToString() ?? string.Empty;

				MCMat mcMat = localMatList.Find(x => string.Compare(x.name, pstrToFind) == 0);
				if(mcMat != null)
				{
					MCWindowDefMatrixData mCWindowMatrixData = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, mcMat);
					mCWindowMatrixData.ShowDialog();
					mCWindowMatrixData.Dispose();
				}
			}
			catch (Exception Ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + Ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		private MCFct getDataItem()
		{
			MCFct mcFct = new MCFct();

			mcFct.name = comboBoxFctName.SelectedItem?.ToString() ?? string.Empty;
			mcFct.fctStr = textBoxFct.Text;
			// The target name goes through getPreparedNameString, while the function name is taken
			// from the combo as it stands.
			mcFct.targetName = MCExpression.getPreparedNameString(textBoxTarget.Text);

			if(checkBoxAbstract.IsChecked==true)
			{
				mcFct.mcFctAbstract = MCFct.MCFctAbstract.IS_ABSTRACT;
			}
			else
			{
				mcFct.mcFctAbstract = MCFct.MCFctAbstract.IS_NOT_ABSTRACT;
			}

			mcFct.dependencyStr = textBoxDependencies.Text;

			return mcFct;
		}

		private void buttonNew_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(questionForCancellation())
					return;

				int n = localFctList.Count;
				string pstrDefinition = textBoxFct.Text;

				MCWindowDefFctName mCWindowDefFctName = new MCWindowDefFctName(localScalarList, localMatList, localFctList);

				if (mCWindowDefFctName.ShowDialog()==true)
				{
					// A changed count means the name dialog added a function. It is taken to be
					// appended, so the last index is selected.
					if(n != localFctList.Count)
					{
						// delete function combo items and add new ones
						comboBoxFctName.Items.Clear();
						foreach(MCFct pt in localFctList)
						{
							comboBoxFctName.Items.Add(pt.name);
						}

						// select new item on list (last index wg. append)
						comboBoxFctName.SelectedIndex = comboBoxFctName.Items.Count-1;

						// copy by reference return value
						textBoxFct.Text = pstrDefinition;
					}

					updateScalarAndMatrixComboBoxen();
				}
			}
			catch (Exception Ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + Ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		// -------------------------------------------
		// delete function definition

		private void buttonDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(questionForCancellation())
					return;

				int prevFctIndex = comboBoxFctName.SelectedIndex;

				MCFct mcFct = new MCFct(comboBoxFctName.Text);
				// List.Remove compares with Equals, so an entry goes only if MCFct equality
				// matches this object built from the name alone. Otherwise the list is left
				// unchanged.
				localFctList.Remove(mcFct);

				// delete all items, create items new based on function list, select new item
				comboBoxFctName.Items.Clear();
				foreach(MCFct pt in localFctList)
				{
					comboBoxFctName.Items.Add(pt.name);
				}
				// The old index is kept while it is still valid, else the last item is selected.
				// Deleting index 2 of 3 leaves 2 items and selects 1. An empty list gives -1.
				comboBoxFctName.SelectedIndex = prevFctIndex < comboBoxFctName.Items.Count ? prevFctIndex : comboBoxFctName.Items.Count-1;
			}
			catch (Exception Ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + Ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		// ----------------------------------------------
		// button view result was pushed
		// ----------------------------------------------
		private void buttonViewResult_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(questionForCancellation())
					return;

				MCFct mcFct = getDataItem();
				MCFct mcResultFct = localFctList.Find(x => String.Compare(x.name, mcFct.name) == 0);
				if(mcResultFct == null)
					return;

				// result is of expected type?
				if (mcResultFct.mcFctType == MCFct.MCFctType.MATRIX)     // show matrix
				{
					MCWindowDefMatrixData mCWindowDefMatrixData = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, mcResultFct.mcMat_result);
					mCWindowDefMatrixData.ShowDialog();
					mCWindowDefMatrixData.Dispose();
				}
				else if (mcResultFct.mcFctType == MCFct.MCFctType.FUNCTION)     // show function in a MCWindowDefFctResultFunction dialog
				{
					MCWindowDefFctResultFunction mCWindowDefFctResultFunction = new MCWindowDefFctResultFunction(mcResultFct.mcFctStr_result);
					mCWindowDefFctResultFunction.ShowDialog();
				}
				else // other types are not supported
				{
					MessageBox.Show("Funktionsergebnis ist nicht vom richtigen Typ!","Fehler");
				}
			}
			catch (Exception Ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + Ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}
		// ----------------------------------------------
		// end of input section
		// ----------------------------------------------

		void dialogIsEnabled(bool isEn)
		{
			comboBoxFctName.IsEnabled = isEn;                           // function name of result or target name

			if (isEn)
			{
				this.Cursor = orgCursor;                                    // restore cursor
			}
			else
			{
				this.Cursor = System.Windows.Input.Cursors.Wait;            // change cursor into busy type
			}

			// This runs on both disable and enable, so resetCtsAndToken has run before StartNew
			// reads MCTask.cancellationToken for a new calculation.
			MCTask.resetCtsAndToken();
		}

		private bool questionForCancellation()
		{
			return MCTask.questionForCancellation(actionWorker_Task, string.Empty);
		}

		private void buttonAction_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(questionForCancellation())
					return;

				string infoStr = string.Empty;

				buttonViewResult.Visibility = Visibility.Hidden;

				labelResult1.Visibility = Visibility.Visible;
				labelResult1.Content = string.Empty;
				labelEqualResult2.Content = string.Empty;
				labelResult2.Content = string.Empty;

				MCFct pt = getDataItem();                           // get actual data of dialog into a new function object
				if(MCVarious.validationCheck(localScalarList, localMatList, localFctList, pt) == true)  // check for correct input (syntax and used scalar, matrix, function)
				{
					// The calculation runs on the stored list entry with the selected name, not on
					// the text in the boxes. pt supplies only the name and the target name, so an
					// edited definition must be set before it is computed.
					MCFct result_pt = localFctList.Find(x => string.Compare(x.name, pt.name) == 0);
					if(result_pt == null)
						return;                                         // no result getable

					// This checks the stored entry, not the check box.
					if (result_pt.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT)
					{
						MessageBox.Show("Die Funktion ist abstrakt definiert. Der Wert\r\neiner solchen Funktion kann nicht berechnet werden!", "Fehler!");
						return;
					}

					// use a new helper object, to pass values via reference
					MCObjPassed objPassed = new MCObjPassed();
					objPassed.pt = result_pt;                   // pointer to result container
					objPassed.targetName = pt.targetName;           // name of target container, where to store result

					// disable dialog elements
					dialogIsEnabled(false);

					// start a new task
					actionWorker_Task = Task.Factory.StartNew(() =>
					{
						// call - is executed in a new thread, it's the action itself!
						this.actionWorker(objPassed);
					}, MCTask.cancellationToken);
				}
			}
			catch
			{
				dialogIsEnabled(true);
				MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
			}
		}

		private void showActionWorkerResult(MCObjPassed mcObjPassed)
		{
			try
			{
				// This runs on the UI thread after the worker has posted. The dialog is re-enabled
				// before the taskFinished check, so it never stays in the wait state, even on a
				// timeout.
				bool taskFinished = MCTask.waitForTask(actionWorker_Task, MCTask.MCCancelWaitErrorMsg.TIMING_ERROR_MSG);

				// enable dialog elements
				dialogIsEnabled(true);

				if(taskFinished == false)
					return;

				// check result code
				MCObjPassed.RCCode rc = mcObjPassed.rc;
				if (rc == MCObjPassed.RCCode.EXCEPTION)          // handle
				{
					labelResult1.Content = "kein Ergebnis!";
					MessageBox.Show("Exception aufgetreten!\r\n\nrc = [" + rc.ToString() + "]\r\n[" + mcObjPassed.excStr + "]", "Fehler");
					return;
				}

				// This catches every code other than NO_ERROR that is left after EXCEPTION, i.e.
				// CANCELLED_BY_USER and UNDEF.
				if ((int)rc != (int)MCObjPassed.RCCode.NO_ERROR) // display rc code and reason
				{
					labelResult1.Content = "kein Ergebnis!";
					MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = [" + rc.ToString() + "]\r\n" + mcObjPassed.excStr, "Fehler aufgetreten!");
					return;
				}

				MCSymTab result = mcObjPassed.result;
				MCSymTab resultOfSimplify = mcObjPassed.resultOfSimplify;
				string targetName = mcObjPassed.targetName;
				string excStr = mcObjPassed.excStr;
				MCFct pt = mcObjPassed.pt;

				// The evaluated result takes precedence. The simplified result is used only when
				// evaluation returned nothing.
				switch (resultOfSimplify != null && result == null ? resultOfSimplify.id : result.id)
				{
					case MCSymTab.MCExprId.MCScalar:
						pt.targetName = targetName;
						// A scalar result drops any earlier matrix result of this function.
						pt.mcMat_result = new MCMat();

						if (result != null)
						{
							pt.mcFctType = MCFct.MCFctType.SCALAR;
							pt.mcScalar_result = result.mcScalar.getCopy();
							pt.mcFctStr_result = string.Empty;
							
							// The result takes the target name. With an empty target it is only
							// shown and not placed in the scalar list.
							pt.mcScalar_result.name = pt.targetName;            // copy target name into datafield

							// check input and place it into definition list (if target name empty do nothing / function first placed on scan list / function calls scalar)
							if (pt.mcScalar_result.name.Length > 0 && MCVarious.validationCheck(localScalarList, localMatList, localFctList, pt.mcScalar_result) == true)
							{
								// The result is placed before it is shown because refreshing the
								// function combo fires SelectionChanged, which clears the result
								// labels and resets the view button.
								MCVarious.MCReg reg = MCVarious.placeMCScalarInList(localScalarList, localMatList, localFctList, pt.mcScalar_result);
								if (reg.fctListChanged == true)
								{
									// update the function activation item
									updateFunctionNameComboBox(pt.name);
								}

								// update the comboboxen (if scalar list or matrix list have changed)
								if (reg.scalarListChanged == true || reg.matListChanged == true)
								{
									updateScalarAndMatrixComboBoxen();
								}
							}

							// show result

							// complex result shows cartesian an polar

							if (pt.mcScalar_result.isReal())
							{
								labelResult1.Content = pt.mcScalar_result.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
							}
							else
							{
								// The main options object is shared. Its complex format is
								// switched to cartesian for the first label and polar for the
								// second, then restored so other displays keep the user's setting.
								MCOptions mcOptions = MCOptions.getMainOptionElement();

								// store actual format and set before temporarely cartesian and polar
								MCScalar.MCScalarComplexFormat storeComplexFormat = mcOptions.mcComplexFormat;

								// first block - cartesian complex
								mcOptions.mcComplexFormat = MCScalar.MCScalarComplexFormat.CARTESIAN;
								labelResult1.Content = pt.mcScalar_result.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);

								labelEqualResult2.Content = "=";

								// second block - polar complex
								mcOptions.mcComplexFormat = MCScalar.MCScalarComplexFormat.POLAR;
								labelResult2.Content = pt.mcScalar_result.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);

								// restore complex format of main options
								mcOptions.mcComplexFormat = storeComplexFormat;
							}
						}
						else if (resultOfSimplify != null)
						{
							// A symbolic result turns the function into type FUNCTION. With a
							// target name it is also placed as a new function of that name.
							pt.mcFctType = MCFct.MCFctType.FUNCTION;
							pt.mcScalar_result = new MCScalar();
							pt.mcFctStr_result = resultOfSimplify.simplified_Str;

							MCFct newPt = new MCFct(pt.targetName, pt.mcFctStr_result);

							// place it, if target name is empty do it later (scan from first definition, scalar or matrix)
							if (newPt.name.Length > 0 && MCVarious.validationCheck(localScalarList, localMatList, localFctList, newPt) == true)
							{
								MCVarious.MCReg reg = MCVarious.placeMCFctInList(localScalarList, localMatList, localFctList, newPt);
								if (reg.fctListChanged == true)
								{
									// update the function activation item
									updateFunctionNameComboBox(pt.name);
								}

								// update the comboboxen (if scalar list or matrix list have changed)
								if (reg.scalarListChanged == true || reg.matListChanged == true)
								{
									updateScalarAndMatrixComboBoxen();
								}
							}

							// function (display button view result)
							labelResult1.Visibility = Visibility.Hidden;
							buttonViewResult.Visibility = Visibility.Visible;
						}

						break;

					case MCSymTab.MCExprId.MCMatrix:
						pt.mcFctType = MCFct.MCFctType.MATRIX;
						pt.targetName = targetName;
						pt.mcScalar_result = new MCScalar();
						pt.mcFctStr_result = string.Empty;

						// function result of type matrix, store the matrix
						if (result != null)
						{
							// When a matrix of this name is already in the local list, getCopy is
							// taken before the name is overwritten below, so the listed matrix
							// keeps its name. A computed matrix is stored as it is.
							if(localMatList.Find(x => string.Compare(x.name, result.mcMat.name) == 0) != null)  // local matrix list earlier has result matrix
							{
								pt.mcMat_result = result.mcMat.getCopy();
							}
							else                                // local matrix list of result indicates a computed matrix
							{
								pt.mcMat_result = result.mcMat;
							}
						}
						else if(resultOfSimplify != null)
						{
							if(localMatList.Find(x => string.Compare(x.name, resultOfSimplify.mcMat.name) == 0) != null)  // local matrix list earlier has resultOfSimplify matrix
							{
								pt.mcMat_result = resultOfSimplify.mcMat.getCopy();
							}
							else                                        // local matrix list of resultOfSimplify indicates a computed matrix
							{
								pt.mcMat_result = resultOfSimplify.mcMat;
							}
						}

						pt.mcMat_result.name = pt.targetName;            // copy target name into datafield

						// place it, if target name is empty do it later (scan from first definition, scalar or matrix)
						if (pt.mcMat_result.name.Length > 0 && MCVarious.validationCheck(localScalarList, localMatList, localFctList, pt.mcMat_result) == true)
						{
							MCVarious.MCReg reg = MCVarious.placeMCMatInList(localScalarList, localMatList, localFctList, pt.mcMat_result);
							if (reg.fctListChanged == true)
							{
								// update the function activation item
								updateFunctionNameComboBox(pt.name);
							}

							// update the comboboxen (if scalar list or matrix list have changed)
							if (reg.scalarListChanged == true || reg.matListChanged == true)
							{
								updateScalarAndMatrixComboBoxen();
							}
						}

						// matrix
						labelResult1.Visibility = Visibility.Hidden;
						buttonViewResult.Visibility = Visibility.Visible;

						break;

					default:
						MessageBox.Show("kein Ergebnis!", "Fehler");
						labelResult1.Content = "kein Ergebnis!";

						break;
				}
			}
			catch (Exception Ex)
			{
				MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + Ex.Message + "]", "Fehler");
			}
		}

		// action worker ------------------------------------------------------
		// is executed in a new thread, calls again with Invoke a function which is executed in main thread,
		// so it can work with elements of dialog (e.g. show messagebox(es))
		private void actionWorker(object obj_para)
		{
			MCObjPassed objPassed = (MCObjPassed)obj_para;
			MCOptions mcOpt = MCOptions.getMainOptionElement();

			// store results
			MCSymTab eOk = null;
			MCSymTab sResult = null;
			string excssStr = string.Empty;

			MCFct pt = objPassed.pt;                                // take object of dialog, here we find function string

			objPassed.rc = MCObjPassed.RCCode.UNDEF;                 // initial type of rc

			// The evaluator works on the local lists, so edits not yet applied take part in the
			// calculation.
			MCExpressionEval exprEval = new MCExpressionEval(localScalarList, localMatList, localFctList);

			try
			{
				eOk = exprEval.eval(pt, 0);
			}
			catch (Exception e)
			{
				// This keeps the evaluation message, so the second catch reports it in preference
				// to a simplify exception.
				excssStr = excssStr.Length > 0 ? excssStr : e.Message;

				// Cancellation is reported at once. Any other evaluation exception is absorbed:
				// eOk stays null, rc stays UNDEF and simplification is tried instead.
				if (MCTask.isOperationCanceledException(e) == true)
				{
					objPassed.rc = MCObjPassed.RCCode.CANCELLED_BY_USER;
					this.Dispatcher.BeginInvoke(new showActionWorkerResultDelegate(showActionWorkerResult), objPassed);       // it's going to main thread, showActionWorkerResult will be called
					return;
				}
			}

            try
			{
				if (eOk == null)
				{
					// Simplification is tried only when evaluation gave no value, either because
					// it returned null or because it threw.
					MCExpressionSimplify simplify = new MCExpressionSimplify(exprEval);
					sResult = simplify.simplify(pt, 0);
				}

				if (sResult != null)
				{
					if (sResult.isScalar())
					{
						MCExpressionPlausibility plausibility = new MCExpressionPlausibility(exprEval, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
						// The plausibility check returns the string that replaces the simplified
						// one.
						sResult.simplified_Str = plausibility.checkPlausibility(sResult.simplified_Str);
					}
					else if(sResult.isMatrix())
					{
						MCExpressionPlausibility plausibility = new MCExpressionPlausibility(exprEval, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
						plausibility.checkPlausibility(sResult.mcMat);
					}
				}
			}
			catch (Exception e)
			{
				objPassed.excStr = (excssStr.Length > 0) ? excssStr : e.Message;
				objPassed.result = null;
				objPassed.resultOfSimplify = null;

				objPassed.rc = MCTask.isOperationCanceledException(e) == true ? MCObjPassed.RCCode.CANCELLED_BY_USER : MCObjPassed.RCCode.EXCEPTION;
			}

			// UNDEF here means the evaluation was not cancelled and simplification did not throw.
			// Only then are the results published.
			if (objPassed.rc == MCObjPassed.RCCode.UNDEF)          // worker calculation is done, everything ok
			{
				objPassed.result = eOk;
				objPassed.resultOfSimplify = sResult;
				objPassed.excStr = excssStr;

				objPassed.rc = (eOk == null && sResult == null) ? MCObjPassed.RCCode.EXCEPTION : MCObjPassed.RCCode.NO_ERROR;
			}

			// Controls may only be touched on the UI thread, so the outcome is posted through the
			// Dispatcher. The worker writes nothing to objPassed after this.
			this.Dispatcher.BeginInvoke(new showActionWorkerResultDelegate(showActionWorkerResult), objPassed);       // it's going to main thread, showActionWorkerResult will be called
		}

		// ----------------------------------------------------------
		// helper function apply current data - called by set/ok
		// ----------------------------------------------------------
		private bool applyCurrentData(object sender, RoutedEventArgs e)
		{
			bool success = true;
            MCFct mcFctSource = getDataItem();

			// A valid entry overwrites the function of the same name via copyTo, or is appended
			// when the name is new. Invalid input changes nothing and returns false.
			if(MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcFctSource))  // check for correct input (syntax and used scalar, matrix, function)
			{
				MCFct mcFctFound = localFctList.Find(x => string.Compare(x.name, mcFctSource.name) == 0);
				if (mcFctFound != null)
				{
					mcFctSource.copyTo(mcFctFound);
				}
				else
				{
					localFctList.Add(mcFctSource);
				}
			}
			else
			{
				success = false;
			}

			return success;
		}

		// -----  set fct -------
		private void buttonSet_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(questionForCancellation())
					return;

				applyCurrentData(sender, e);
			}
			catch
			{
				MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
			}
		}

		// ----- apply fct -------
		private void buttonApply_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(questionForCancellation())
					return;

				// apply data into destination
				pOrgFctList.Clear();
				pOrgMatList.Clear();
				pOrgScalarList.Clear();

				foreach (MCFct pt in localFctList)
				{
					// Apply hands over copies, so further edits here do not reach the originals
					// until the next Apply or OK.
					pOrgFctList.Add(pt.getCopy());
				}
				foreach (MCMat pt in localMatList)
				{
					pOrgMatList.Add(pt.getCopy());
				}
				foreach (MCScalar pt in localScalarList)
				{
					pOrgScalarList.Add(pt.getCopy());
				}

				// After the originals have been overwritten, Cancel and window closing report
				// true.
				dialogDataChanged = true;
			}
			catch
			{
				MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
			}

		}

		// --------- ok fct -----------
		// close dialog, prevent closing at error input in 
		private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(questionForCancellation())
					return;

				// apply data into destination
				pOrgFctList.Clear();
				pOrgMatList.Clear();
				pOrgScalarList.Clear();

				foreach (MCFct pt in localFctList)
				{
					// OK hands over the local objects themselves. The local lists are emptied
					// afterwards, and the objects remain in the original lists.
					pOrgFctList.Add(pt);
				}
				foreach (MCMat pt in localMatList)
				{
					pOrgMatList.Add(pt);
				}
				foreach (MCScalar pt in localScalarList)
				{
					pOrgScalarList.Add(pt);
				}

				localFctList.Clear();
				localMatList.Clear();
				localScalarList.Clear();

				DialogResult = true;
				this.Close();
			}
			catch
			{
				MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
			}
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(questionForCancellation())
					return;

				localFctList.Clear();
				localMatList.Clear();
				localScalarList.Clear();

				// This is true after an Apply, since the originals already hold the applied data.
				DialogResult = dialogDataChanged == false ? false : true;
				this.Close();
			}
			catch (Exception Ex)
			{
				MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + Ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		// help by F1
		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.F1)
			{
				System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Funktionen definieren");
			}
			else if(e.Key == System.Windows.Input.Key.Escape)
			{
				// The cancel handler does not read its event args, so null is passed.
				buttonCancel_Click(sender, null);
			}
		}

		// window closing test
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is refused while questionForCancellation returns true.
			if(questionForCancellation())
			{
				e.Cancel = true;
			}
			else
			{
				if(dialogDataChanged == true)
				{
					this.DialogResult = true;
				}
			}
		} 
	}

}
