/*
 * Lets the user pick a matrix A, a right-hand side B, a solving method and a result name, then
 * solves A·X = B and stores X under that name. The dialog works on per-item copies of the caller's
 * scalar, matrix and function lists; only buttonOk_Click writes them back, and Cancel drops them.
 * Picking A rebuilds the list of fitting B matrices through updateData. The solve runs in a Task:
 * buttonAction_Click bundles the inputs in an MCObjPassed, actionWorker fills in the result code,
 * and showActionWorkerResult runs back on the UI thread through Dispatcher.Invoke. Every button
 * and the Closing handler first ask questionForCancellation, so nothing can change while a solve
 * is running unless MCTask allows it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelvaVel;
using System.Threading.Tasks;

namespace SelvaVel
{
	/// <summary>
	///     MCWindowOpSolveAxb
	/// </summary>
	public partial class MCWindowOpSolveAxb:Window
	{
		/// <summary>
		/// pOrg* hold the caller's lists and local* hold the copies the dialog edits. The caller's
		/// lists are only replaced in buttonOk_Click.
		/// </summary>
		private	List<MCScalar>				pOrgScalarList, localScalarList;				                
		private	List<MCMat>					pOrgMatList, localMatList;					                
		private	List<MCFct>					pOrgFctList, localFctList;					                
		/// <summary>
		/// Holds the entry currently picked in comboBoxMatrixA. It is found by name in
		/// localMatList, so it refers to the local copy, and it stays null until something is
		/// picked.
		/// </summary>
		private	MCMat						mcMatA;
		private	MCMat						mcMatB;
		/// <summary>
		/// Set by casting the combobox index to the enum, so the order of the combobox items must
		/// match the order of MCMatSolveAlg.
		/// </summary>
		private	MCMat.MCMatSolveAlg			algSolver;
		/// <summary>
		/// Edited by the parameters dialog. Each solve gets a new object built from it, so the
		/// solve already running keeps the values it started with.
		/// </summary>
		private	MCSolvingAxbIterativeParameters	mcIterativeParameters;
		/// <summary>
		/// The last solve task started, or null before the first one; questionForCancellation
		/// checks it.
		/// </summary>
		Task						actionWorker_Task;                                                
		/// <summary>
		/// Saved at startup so dialogIsEnabled can restore it after showing the wait cursor.
		/// </summary>
		Cursor						orgCursor;

		/// <summary>
		///     MCWindowOpSolveAxb
		/// </summary>
		/// <param name=" pOSL "> list of variable scalars </param>
		/// <param name=" pOML "> list of variable matrices </param>
		/// <param name=" pOFL "> list of defined user functions </param>
		public MCWindowOpSolveAxb(	List	<MCScalar>	pOSL,	
										    List	<MCMat>		pOML,	
										    List	<MCFct>		pOFL	)
		{                                                                   
			InitializeComponent();
			// Loads the window icon as an application resource through a pack URI.
			Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute));

			actionWorker_Task	= null;                                                               
			orgCursor	= this.Cursor;

			// Stays hidden until a solve produces an X that can be shown.
			buttonViewVectorX.Visibility		= Visibility.Hidden;                                                 

			// The main options give the initial solving method and the default iterative
			// parameters.
			MCOptions	mcOptions		= MCOptions.getMainOptionElement();
            
			pOrgFctList		= pOFL;
			pOrgMatList		= pOML;
			pOrgScalarList	= pOSL;

			localScalarList = new List	<MCScalar>();
			localMatList	= new List	<MCMat>();
			localFctList	= new List	<MCFct>();
            
			mcMatA			= null;
			mcMatB			= null;
            
			// A null caller list leaves the matching local list empty.
			if (pOrgScalarList != null) {

				foreach (MCScalar item in pOrgScalarList) {
					// Each item is copied with getCopy, so edits made through sub-dialogs reach
					// only the local lists until OK is pressed.
					localScalarList.Add(item.getCopy());
				}
			}
            
			if (pOrgMatList != null) {

				foreach (MCMat item in pOrgMatList) {
					localMatList.Add(item.getCopy() );
				}
			}

			if (pOrgFctList != null) {

				foreach (MCFct item in pOrgFctList) {
					localFctList.Add(item.getCopy() );
				}
			}
            
			// Starts from the iterative defaults stored in the options.
			mcIterativeParameters = new MCSolvingAxbIterativeParameters();                
			mcIterativeParameters.getIterativeParametersFromOptions(mcOptions);  

			// The index of each entry is the MCMatSolveAlg value: index 3 (GJP) is the fallback in
			// checkBoxSymbolic_Checked and in the method handler, and index 10, the symbolic
			// entry, is what the checkbox selects.
			comboBoxSolvingMethod.Items.Add("Gauss-Verfahren (G)");
			comboBoxSolvingMethod.Items.Add("Gauss-Jordan-Verfahren (GJ)");
			comboBoxSolvingMethod.Items.Add("Gauss-Pivot-Verfahren (GP)");
			comboBoxSolvingMethod.Items.Add("Gauss-Jordan-Pivot-Verfahren (GJP)");
			comboBoxSolvingMethod.Items.Add("Inversmatrix-Verfahren (Inv)");
			comboBoxSolvingMethod.Items.Add("Determinanten-Verfahren (Cramer)");
			comboBoxSolvingMethod.Items.Add("LR-Zerlegungs-Verfahren (LR)");
			comboBoxSolvingMethod.Items.Add("Jacobi-Verfahren (GSV) ohne Diag.");
			comboBoxSolvingMethod.Items.Add("Gauss-Seidel-Verfahren (ESV) o. Diag.");
			comboBoxSolvingMethod.Items.Add("Relaxations-Verfahren (SOR) o. Diag.");
			comboBoxSolvingMethod.Items.Add("symbolisches Verfahren (Cramer)");

			checkBoxSymbolic.Visibility						= Visibility.Visible;
			buttonIterativeParameters.Visibility			= Visibility.Hidden;

			// The stored enum value is cast back to an index; for example, a stored value of 6
			// selects the LR entry.
			comboBoxSolvingMethod.SelectedIndex		= (int)mcOptions.algSolver;
			// The handler does not use its arguments; calling it here makes the checkbox and the
			// parameters button match the initial method.
			comboBoxSolvingMethod_SelectionChanged(null, null);                                                                      

			textBoxVectorXName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
			textBoxVectorXName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);

			// Default name for the result matrix.
			textBoxVectorXName.Text = "xs";
		}

		/// <summary>
		///     methods of the MCWindowOpSolveAxb-dialog
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {

			// Fills the A list once the window exists; selecting index 0 raises
			// comboBoxMatrixA_SelectionChanged, which sets mcMatA and fills the B list.
			try	{
				updateComboBoxMatrixA();
				comboBoxMatrixA.SelectedIndex = 0;


			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Rebuilds the A list and then reselects the previous entry by its text. Clearing the
		/// items raises the selection handler with no selection, and that handler returns early.
		/// Setting the text back raises it again with the same name, which reloads mcMatA.
		/// </summary>
		private void updateComboBoxMatrixA() {
		  
			// An empty string stands for "nothing selected", so the reselect below matches no
			// entry.
			string selItemText = comboBoxMatrixA.SelectedItem?.ToString() ?? string.Empty;

			comboBoxMatrixA.Items.Clear();
			foreach (MCMat item in localMatList) {
				// Only matrices for which isQuadratic() holds are offered as A.
				if ( item.isQuadratic())
					comboBoxMatrixA.Items.Add(item.name);
			}
			comboBoxMatrixA.SelectedItem = selItemText;
		}

		/// <summary>
		/// A double click on the A or B combobox opens the matrix definition dialog on the local
		/// lists, with the clicked combobox's current name passed in.
		/// </summary>
		private void comboBoxes_MouseDoubleClick(object sender, MouseButtonEventArgs e) {                    
		  
			try	{
				// While a solve is running and the user does not cancel it, the edit is refused.
				if (questionForCancellation()) {                                                               
					return;
				}                                                                                              
				string	selItemText = ((ComboBox)sender).SelectedItem?.ToString() ?? string.Empty;
                
				MCWindowDefMatrix	mcWndDefMatrix = new MCWindowDefMatrix(	localScalarList, 
																			localMatList, 
																			localFctList,
																			selItemText);
				bool?			mcRc			= mcWndDefMatrix.ShowDialog();
				if (mcRc == true) {

					// After a confirmed edit the A list is rebuilt, and the handler is called
					// directly so mcMatA and the B list are looked up again from localMatList.
					updateComboBoxMatrixA();
					comboBoxMatrixA_SelectionChanged(null, null);                                              
				}
                
			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Looks up A by name and shows its size: for example, a 3x3 matrix gives "A (3x3)".
		/// updateData then refreshes the B list even when no matrix by that name is found.
		/// </summary>
		private void comboBoxMatrixA_SelectionChanged(object sender, SelectionChangedEventArgs e) {

			try	{
				if (comboBoxMatrixA.SelectedItem == null) {
					return;
				}
				string	selectedName = comboBoxMatrixA.SelectedItem.ToString();
				// Find returns the first matrix with that exact name, or null.
				mcMatA = localMatList.Find(x => (String.Compare(x.name, selectedName) == 0));
				if (mcMatA != null) {
					labelMatrixA.Content = "A (" + mcMatA.rows.ToString() + "x" + mcMatA.columns.ToString() + ")";
				}
				updateData();

			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Resets mcMatB before any check, so a cleared B list (for example, one emptied by
		/// updateData) leaves no old B for buttonAction_Click, which returns early while B is null.
		/// </summary>
		private void comboBoxMatrixB_SelectionChanged(object sender, SelectionChangedEventArgs e) {

			try	{
				mcMatB = null;                
				if (comboBoxMatrixB.SelectedItem == null) {
					return;
				}
				string	selectedName = comboBoxMatrixB.SelectedItem.ToString();
				mcMatB = localMatList.Find(x => (String.Compare(x.name, selectedName) == 0));
				if (mcMatB != null) {

					labelMatrixB.Content	= "B (" + mcMatB.rows.ToString()    + "x" + mcMatB.columns.ToString() + ")";
					// X has the row count of A and the column count of B: A 3x3 with B 3x2 gives
					// "x (3x2)". mcMatA is set here because the B list is only filled by
					// updateData once A is known.
					labelVectorX.Content	= "x (" + mcMatA.rows.ToString()    + "x" + mcMatB.columns.ToString() + ")";
				}
			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Stores the chosen method and makes the controls fit it: iterative methods show the
		/// parameters button and hide the symbolic checkbox, and the other methods show the
		/// checkbox, ticked only for the symbolic method.
		/// </summary>
		private void comboBoxSolvingMethod_SelectionChanged(object sender, SelectionChangedEventArgs e) {

			try	{
				// With no entry selected, index 3 (GJP) is used.
				algSolver = (MCMat.MCMatSolveAlg)((comboBoxSolvingMethod.SelectedItem != null) ? comboBoxSolvingMethod.SelectedIndex : 3);
                
				if (MCMat.isIterativeSolver(algSolver)) {

					// Changing IsChecked raises checkBoxSymbolic_Checked; unchecking falls back to
					// index 3 only while the symbolic entry is still selected, so the chosen
					// method stays.
					checkBoxSymbolic.IsChecked				= false;
					checkBoxSymbolic.Visibility				= Visibility.Hidden;
					buttonIterativeParameters.Visibility	= Visibility.Visible;

				} else if (MCMat.isSymbolicSolver(algSolver)) {

					buttonIterativeParameters.Visibility	= Visibility.Hidden;
					checkBoxSymbolic.Visibility				= Visibility.Visible;
					// Ticking raises checkBoxSymbolic_Checked, which selects index 10; that index
					// is already selected, so the two handlers do not keep calling each other.
					checkBoxSymbolic.IsChecked				= true;

				} else {
					buttonIterativeParameters.Visibility	= Visibility.Hidden;
					checkBoxSymbolic.Visibility				= Visibility.Visible;
					// Unticking for a plain direct method leaves the method as it is, because
					// checkBoxSymbolic_Checked only resets index 10.
					checkBoxSymbolic.IsChecked				= false;
				}

			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}                

		/// <summary>
		/// Fills the B list with every matrix whose row count equals A's column count, and keeps
		/// the earlier B selection if it still fits. For example, with A 3x3, matrices of 3x1 and
		/// 3x3 qualify but 2x3 does not.
		/// </summary>
		private void updateData() {

			string	selectedMatVar	= null;
			int		selIndex		= -1;
			// i counts only the added entries, so selIndex is a position in the combobox, not in
			// localMatList.
			int		i				= -1;;

			if (mcMatA == null) {
				return;
			}

			if (comboBoxMatrixB.SelectedItem != null) {

				selectedMatVar = comboBoxMatrixB.SelectedItem.ToString();
			}            

			// Clearing the items raises comboBoxMatrixB_SelectionChanged, which sets mcMatB to
			// null.
			comboBoxMatrixB.Items.Clear();
            
			foreach (MCMat item in localMatList) {

				if (item.rows == mcMatA.columns) {
					comboBoxMatrixB.Items.Add(item.name);
					i++;
					if (String.Compare(selectedMatVar, item.name) == 0) {
						selIndex = i;
					}
				}
			}

			// When the earlier B no longer fits, mcMatB stays null from the clear and the labels
			// lose their sizes.
			if (selIndex != -1) {
				comboBoxMatrixB.SelectedIndex = selIndex;
			} else {
				labelMatrixB.Content	= "B";
				labelVectorX.Content	= "x";
			}       
		}                 

		/// <summary>
		/// Checks the result name with MCExpression.isValidName; on any error code other than NONE,
		/// it shows the part of the text that failed and returns false.
		/// </summary>
		private	bool validationCheck(MCMat 	mcMat) {
            
			string	invalidStringPassed		= string.Empty;
			bool	isValid					= true;
            
			if (MCExpression.isValidName(mcMat.name, ref invalidStringPassed) != MCOptions.MCCheckIdentifierError.NONE) {               
				MessageBox.Show(	"Bitte prüfen Sie Ihre Eingaben! :" + "\r\n" +
									"\r\n" +
									invalidStringPassed, 
									"Fehler");
				isValid = false;
			}
            
			return isValid;
		}        

		/// <summary>
		/// Builds an empty matrix that carries only the prepared result name; it is used for the
		/// name check and the name lookup, not as the result.
		/// </summary>
		private	MCMat getDataItem() {
			return (new MCMat() { name	= MCExpression.getPreparedNameString(textBoxVectorXName.Text)});
		}

		/// <summary>
		/// Ticking selects the symbolic method at index 10, and the method handler runs in turn.
		/// Unticking changes the method only while the symbolic one is selected, falling back to
		/// index 3.
		/// </summary>
		private void checkBoxSymbolic_Checked(object sender, RoutedEventArgs e) {
            
			if (checkBoxSymbolic.IsChecked.GetValueOrDefault()) {
				comboBoxSolvingMethod.SelectedIndex = 10;
			} else if (comboBoxSolvingMethod.SelectedIndex == 10) {
				comboBoxSolvingMethod.SelectedIndex = 3;
			}
		}                

		private void buttonIterativeParameters_Click(object sender, RoutedEventArgs e) {

			try	{
				if (questionForCancellation()) {                                      
					return;
				}                                                                         

				// The dialog gets the shared parameter object; the next solve builds its own
				// parameter object from it.
				MCWindowOpSolveAxbNumericParameters	mcDialog = new MCWindowOpSolveAxbNumericParameters(mcIterativeParameters);
				mcDialog.ShowDialog();

			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}                                                                                                 

		/// <summary>
		/// Opens the data view for the local copy of A, found by the name shown in the combobox.
		/// </summary>
		private void buttonViewMatrixA_Click(object sender, RoutedEventArgs e) {

			try	{
				if (questionForCancellation()) {                                                
					return;
				}                                                                               
				if (comboBoxMatrixA.SelectedItem != null) {
					string	selectedTextMatVarA	= comboBoxMatrixA.SelectedItem.ToString();
                    
					MCMat	mcMat = localMatList.Find(x => (String.Compare(x.name, selectedTextMatVarA) == 0));
					if (mcMat != null) {
						MCWindowDefMatrixData mcWndDefMatData = new MCWindowDefMatrixData(	localScalarList, 
																							localMatList, 
																							localFctList,
																							mcMat);
						mcWndDefMatData.ShowDialog();
						// The view dialog is disposed once it is closed.
						mcWndDefMatData.Dispose();
					}
				}
                
			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Looks up X by the prepared text of the name box, the same way buttonAction_Click names
		/// the result. If no matrix has that name yet, nothing opens.
		/// </summary>
		private void buttonViewVectorX_Click(object sender, RoutedEventArgs e) {
            
			try	{
				if (questionForCancellation()) {                                   
					return;
				}                                                                  
				string	selectedTextMatVarX	= MCExpression.getPreparedNameString(textBoxVectorXName.Text);

				MCMat	mcMat = localMatList.Find(x => (String.Compare(x.name, selectedTextMatVarX) == 0));
				if (mcMat != null) {
					MCWindowDefMatrixData mcWndDefMatData = new MCWindowDefMatrixData(	localScalarList, 
																						localMatList, 
																						localFctList,
																						mcMat);
					mcWndDefMatData.ShowDialog();
					mcWndDefMatData.Dispose();
				}

			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Opens the data view for the local copy of the B entry shown in the combobox.
		/// </summary>
		private void buttonViewMatrixB_Click(object sender, RoutedEventArgs e) {
            
			try	{
				if (questionForCancellation()) {                                                
					return;
				}                                                                               
				if (comboBoxMatrixB.SelectedItem != null) {
					string	selectedTextMatVarB	= comboBoxMatrixB.SelectedItem.ToString();

					MCMat	mcMat = localMatList.Find(x => (String.Compare(x.name, selectedTextMatVarB) == 0));
					if (mcMat != null) {
						MCWindowDefMatrixData mcWndDefMatData = new MCWindowDefMatrixData(	localScalarList, 
																							localMatList, 
																							localFctList,
																							mcMat);
						mcWndDefMatData.ShowDialog();
						mcWndDefMatData.Dispose();
					}
				}
                
			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Locks the inputs and shows the wait cursor while a solve runs. The buttons stay enabled
		/// and rely on questionForCancellation instead.
		/// </summary>
		private	void dialogIsEnabled(bool isEn) {
          
			comboBoxMatrixA.IsEnabled					= isEn;
			comboBoxMatrixB.IsEnabled					= isEn;
			comboBoxSolvingMethod.IsEnabled				= isEn;
			checkBoxSymbolic.IsEnabled					= isEn;
			Cursor										= isEn ? orgCursor : Cursors.Wait;     
                                                                                            
			// Called on both changes: before the task starts, where the token is read right after,
			// and again when the result arrives.
			MCTask.resetCtsAndToken();                                                                  
		}

		/// <summary>
		/// True means the caller must stop; it passes the current task to MCTask, which decides.
		/// </summary>
		private	bool questionForCancellation() {                                                    
			return (MCTask.questionForCancellation (actionWorker_Task, String.Empty));
		}


		//*****************************************************************************************  
		//  AXB
		//*****************************************************************************************
		private void buttonAction_Click(object sender, RoutedEventArgs e) {

			try	{
				if (questionForCancellation()) {                                                    
					return;
				}                                                                                   
				MCMat			mcMatXItem;

				MCMat			mcFoundMatItemX	= null;

				// Returns without a message when the name box is empty or A or B is not chosen.
				if (textBoxVectorXName.Text.Length == 0 || mcMatA == null || mcMatB == null) {
					return;
				}				
				mcMatXItem = getDataItem();
				if (!validationCheck(mcMatXItem)) {
					return;
				}                
				// A matrix that already has the result name is reused as X, so the solve writes
				// into it. Otherwise a new matrix is made, and showActionWorkerResult adds it to
				// the list after the solve.
				mcFoundMatItemX		= localMatList.Find (x => String.Compare(x.name, mcMatXItem.name) == 0);
				if (mcFoundMatItemX == null) {
					mcFoundMatItemX = new MCMat (mcMatXItem.name);
				}

				// Hides the view button so it cannot show an outdated X during the new solve.
				buttonViewVectorX.Visibility		= Visibility.Hidden;                                              
                                                                                       
				MCExpressionEval	mcExpEval		= new MCExpressionEval(localScalarList, localMatList, localFctList);
                
				// Runs MCVarious.symbolicNumericGegencheck on A and B with an evaluator over the
				// local lists; a false result from either stops the solve before it starts.
				if (mcMatA != null && !MCVarious.symbolicNumericGegencheck(mcExpEval, mcMatA)) {
					return;
				}
				if (mcMatB != null && !MCVarious.symbolicNumericGegencheck(mcExpEval, mcMatB)) {
					return;
				}                

				// This object is the only input and output shared with the task, so the worker
				// never reads the dialog's fields.
				MCObjPassed		mcObjPassed = new MCObjPassed();                                             
				mcObjPassed.mcMatA_Passed		= mcMatA;
				mcObjPassed.mcMatB_Passed		= mcMatB;
				mcObjPassed.mcMatX				= mcFoundMatItemX;
				mcObjPassed.algSolver			= algSolver;
				mcObjPassed.iterativeParameters	= new MCSolvingAxbIterativeParameters(mcIterativeParameters);

				// Must come before StartNew: the token is reset here and is read in the next line.
				dialogIsEnabled (false);                                                                      
                
				actionWorker_Task = Task.Factory.StartNew(() => actionWorker(mcObjPassed), MCTask.cancellationToken);

			} catch {
				dialogIsEnabled (true);                                                                       
				MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
			}
		}

		//***********************
		// background worker
		private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);
		/// <summary>
		/// Runs on the UI thread through Dispatcher.Invoke and unlocks the dialog before it reports
		/// anything.
		/// </summary>
		private void showActionWorkerResult(MCObjPassed mcObjPassed) {
            
			try	{
				dialogIsEnabled (true);
                
				MCMat		mcFoundXMatItem	= mcObjPassed.mcMatX;
				MCMat.MCMatError	rc				= mcObjPassed.rc;

				if (mcFoundXMatItem != null && (rc == MCMat.MCMatError.NONE || rc == MCMat.MCMatError.ERROR_NOT_CONVERGENT_YET)) {

					// Only a solution, or the last step of an iterative method, is stored. X is
					// added to the local list only when no matrix of that name is listed yet.
					// A reused matrix is already in the list and must not be added twice.
					MCMat	mcFoundItem = localMatList.Find(x => (String.Compare(x.name, mcFoundXMatItem.name) == 0));

					if (mcFoundItem == null) {
						localMatList.Add(mcFoundXMatItem);
					}
                   
					// Rebuilds both lists so that the new X can appear as A (if square) or as B.
					updateComboBoxMatrixA();
					updateData();
				}

				// NONE shows the view button, EXCEPTION shows the exception text, and an
				// unfinished iterative run shows an info message. Every other code, including
				// CANCELED, is shown as an error code with excStr.
				if (rc == MCMat.MCMatError.NONE) {
					buttonViewVectorX.Visibility		= Visibility.Visible; ;

				} else if (rc == MCMat.MCMatError.EXCEPTION) {
					
					MessageBox.Show(	"Exception aufgetreten!" + "\r\n"+
										"\n" +
										"rc = [" + rc.ToString() + "]" + "\r\n" + 
										"[" + mcObjPassed.excStr + "]",
															 "Fehler");

				} else if (MCMat.isIterativeSolver(mcObjPassed.algSolver) && (rc == MCMat.MCMatError.ERROR_NOT_CONVERGENT_YET)) {
						
					MessageBox.Show(	"Die Operation konnte nicht zu Ende geführt werden!" +
										"\nrc = [" + rc.ToString() + "]" + "\r\n",
																				"Info");

				} else {
					
					MessageBox.Show(	"Berechnung kehrt mit Fehlercode zurück!" + "\r\n" +
										"\n" +
										"rc = [" + rc.ToString() + "]" + "\r\n" +
										mcObjPassed.excStr,
						                                                         "Fehler aufgetreten!");
				}

				// For iterative methods, the view button is shown whatever the result code, so the
				// last step can be opened.
				if (MCMat.isIterativeSolver(mcObjPassed.algSolver)) {
					buttonViewVectorX.Visibility		= Visibility.Visible;
				}

			} catch (Exception exp)	{
				MessageBox.Show(	"Exception aufgetreten!" + "\r\n" +
									"\r\n" +
									"[" + exp.Message + "]",
					                                            "Fehler");
			}
		}

		/// <summary>
		/// Runs on the task thread and touches no controls; it writes rc and excStr into the passed
		/// object and hands that object to the UI thread.
		/// </summary>
		private void actionWorker(object obj_para) {
            
			MCObjPassed 	mcObjPassed = (MCObjPassed)obj_para;

			try	{
				MCOptions					mcOptions		= MCOptions.getMainOptionElement();                
				MCExpressionSimplify	mcExpSimplify	= null;                                                      

				// A simplifier is only built for the symbolic method; the other methods get null.
				if (mcObjPassed.algSolver == MCMat.MCMatSolveAlg.SOLVE_TYPE_SYMBOLIC_DET) {

					mcExpSimplify = new MCExpressionSimplify(localScalarList, localMatList, localFctList);
				}

				// The solve writes its result into mcMatX, using the tolerance from the options
				// and the copied iterative parameters.
				mcObjPassed.rc = MCMat.solve(	mcObjPassed.mcMatA_Passed,          
                                                mcObjPassed.mcMatX,                 
                                                mcObjPassed.mcMatB_Passed,          
                                                mcObjPassed.algSolver,              
                                                mcOptions.toleranceForSolver,       
                                                mcExpSimplify,                      
                                                mcObjPassed.iterativeParameters.maxSteps,           
                                                mcObjPassed.iterativeParameters.deltaPercentage,    
                                                mcObjPassed.iterativeParameters.sorOmega); 

				// Any code other than NONE gets a fixed text in excStr, which the final branch of
				// showActionWorkerResult shows.
				if (mcObjPassed.rc != MCMat.MCMatError.NONE) { 																			
					mcObjPassed.excStr	= "Das Gleichungssystem konnte nicht vollständig gelöst werden!";

				} else if (mcExpSimplify != null) {                                                         
				
					// Only a successful symbolic solve is followed by the plausibility check on X.
					MCExpressionPlausibility	mcExpPlausibility = new MCExpressionPlausibility((MCExpression)mcExpSimplify, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
						                                
					mcExpPlausibility.checkPlausibility(mcObjPassed.mcMatX);
				}

			} catch (Exception exp)	{
				mcObjPassed.excStr	= exp.Message;
				// A cancellation becomes CANCELED; every other exception becomes EXCEPTION, and
				// its message is kept.
				mcObjPassed.rc	= MCTask.isOperationCanceledException (exp) ? MCMat.MCMatError.CANCELED : MCMat.MCMatError.EXCEPTION;
			}

			// This call sits outside the try block, so the dialog is unlocked whether the solve
			// succeeded or failed; Invoke waits until the UI handler has finished.
			Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), mcObjPassed);
		}        
		//***********************
		private class	MCObjPassed {
			public	MCMat						mcMatA_Passed;                           
			public	MCMat						mcMatB_Passed;                           
			public	MCMat						mcMatX;                  
			public	MCMat.MCMatSolveAlg			algSolver;               
			public	MCSolvingAxbIterativeParameters	iterativeParameters;
			public	MCMat.MCMatError            rc;
			public	string						excStr;
            
			public	MCObjPassed() {

				mcMatA_Passed		= null;
				mcMatB_Passed		= null;
				mcMatX				= null;
				algSolver			= MCMat.MCMatSolveAlg.SOLVE_TYPE_GJP;
				iterativeParameters	= null;
				rc					= MCMat.MCMatError.UNDEF;
				excStr				= string.Empty;
			}
		}        
		//*****************************************************************************************  


		private void buttonCancel_Click(object sender, RoutedEventArgs e) {

			try	{
				if (questionForCancellation()) {                                                                     
					return;
				}                                                                                                    
                
				mcMatA	= null;

				localScalarList.Clear();                                                                            
				localMatList.Clear();
				localFctList.Clear();

				Close();

			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Replaces the contents of the caller's lists with the local items, which are the same
		/// objects, so the caller gets every edit and the new X.
		/// </summary>
		private void buttonOk_Click(object sender, RoutedEventArgs e) {

			try	{
				if (questionForCancellation()) {                                                        
					return;
				}                                                                                       
				pOrgScalarList.Clear();                                                                 
				pOrgMatList.Clear();
				pOrgFctList.Clear();

				foreach (MCScalar item in localScalarList) {                                          
					pOrgScalarList.Add(item);
				}
				foreach (MCMat item in localMatList) {
					pOrgMatList.Add(item);
				}
				foreach (MCFct item in localFctList) {
					pOrgFctList.Add(item);
				}

				localScalarList.Clear();                                                                
				localMatList.Clear();
				localFctList.Clear();

				// Marks the dialog as confirmed for the caller of ShowDialog.
				DialogResult = true;                                                                    

				mcMatA	= null;                                                                     

				Close();

			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// F1 opens the help file at this topic, and Escape acts like the Cancel button.
		/// </summary>
		private void Window_KeyDown(object sender, KeyEventArgs e) {

			if (e.Key == Key.F1) {
				System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Lösen eines Gleichungssystems");

			} else if (e.Key == Key.Escape) {
				buttonCancel_Click(sender, null);
			}
		}

		/// <summary>
		/// Cancels closing while questionForCancellation reports a running solve that must not be
		/// stopped.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {

			try	{
				if (questionForCancellation()) {                                           
					e.Cancel = true;                                                               
				}                                                                                  
				//else do nothing - close-event will be further processed
                
			} catch (Exception exp)	{
				MessageBox.Show(	"Unbekannter, unerwarteter Fehler aufgetreten!" +
									"\r\n" +
									"\nMessage: [" + exp.Message + "]\r\n",
																			"Exception!",
																			MessageBoxButton.OKCancel,
																			MessageBoxImage.Warning);
			}
		}
	}
}
