/*
 * Dialog that renames one named symbol of the model it is given: a scalar, matrix, function,
 * vector-analysis element or dataset. The constructor keeps references to the model's five lists
 * and builds working lists from getCopy of their entries, plus copies of the static
 * coordinate-system list. Every rename acts only on these working lists. The symbol-type combo box
 * fills the name combo box, and the rename button checks the old and new names before changing
 * them, and can also replace the old name inside all other objects. Apply and OK write a pending
 * rename back into the model's lists, and Window_Closing reports any written change through
 * DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Forms; // needed for helpfile
using MessageBox = System.Windows.MessageBox;

namespace SelvaVel
    {
    /// <summary>
    /// Interaktionslogik für MCWindowDefSymbolRename.xaml
    /// </summary>
    public partial class MCWindowDefSymbolRename : Window
        {
        /// <summary>
        /// Values 0 to 4 are used as indexes into symbolTypeStrArray, the symbol-type combo box and
        /// the per-kind counter array in buttonDoRename_Click, so their order must match. UNDEF
        /// equals -1, the SelectedIndex a combo box reports when nothing is selected.
        /// </summary>
        public enum MCListTypeIndex
            {
            UNDEF       = -1,
            SCALAR      = 0,
            MATRIX      = 1,
            FCT         = 2,
            VAELEMENT   = 3, // for (differential) geometric VA-elements
            DATASET     = 4
            }

        /// <summary>
        /// References to the model's own lists, not copies, so the Clear and Add calls in Apply and
        /// OK change the model directly. A null list is skipped when copying in resetLocalLists,
        /// but Apply and OK call Clear on all five without a null check.
        /// </summary>
        private List<MCScalar>  pOrgScalarList      = null;
        private List<MCMat>     pOrgMatList         = null;
        private List<MCFct>     pOrgFctList         = null;
        private List<VAElement> pOrgVAList          = null;
        private List<MCDataset> pOrgDatasetList     = null;

        /// <summary>
        /// Display texts for the symbol-type combo box, in the same order as the MCListTypeIndex
        /// values 0 to 4, because the selected index is cast straight to that enum.
        /// </summary>
        private String[]        symbolTypeStrArray  =  {   "Skalar",
                                                              "Matrix / Vektor",
                                                              "Funktion",
                                                              "VektorAnalysis-Element",
                                                              "Datenreihe"  };

        /// <summary>
        /// Working lists that every rename edits. They are rebuilt from the model lists by
        /// resetLocalLists and only reach the model through Apply or OK.
        /// </summary>
        private List<MCScalar>  localScalarList     = new List<MCScalar>();
        private List<MCMat>     localMatList        = new List<MCMat>();
        private List<MCFct>     localFctList        = new List<MCFct>();
        private List<VAElement> localVAList         = new List<VAElement>();
        private List<MCDataset> localDatasetList    = new List<MCDataset>();
        /// <summary>
        /// Copies of the static MCVarious.vaCoordSys_List in the same order. Apply and OK rely on
        /// that order, because index i here is written back to index i of the static list.
        /// </summary>
        private List<VACoordSys> localCoordSysList  = new List<VACoordSys>();


        /// <summary>
        /// Set once Apply or OK has written the working lists into the model. Window_Closing turns
        /// it into DialogResult = true, so the caller learns that the model changed even if the
        /// dialog is later left with Cancel or Escape.
        /// </summary>
        private Boolean dialogDataChanged  = false;
        /// <summary>
        /// True while the working lists hold a rename that has not yet been written back. Apply
        /// does nothing and OK only closes while it is false; a failed validation or an exception
        /// resets it to false.
        /// </summary>
        private Boolean actionDone         = false;


        /// <summary>
        /// mcLTI selects the initial symbol kind and selectedName the entry to preselect.
        /// selectedName must belong to the list of that kind to be selected.
        /// </summary>
        public MCWindowDefSymbolRename( MCAnaModel mcAnaModel,
                                        String     selectedName,
                                        MCListTypeIndex mcLTI )
            {
            this.InitializeComponent();
            Uri iconUri = new Uri( "pack://application:,,,/MCAna_Icon09.png" );
            this.Icon = BitmapFrame.Create(iconUri);

            // Only the list references are stored here. Their entries are copied into the working
            // lists by resetLocalLists below.
            this.pOrgScalarList     = mcAnaModel.mcScalarList;
            this.pOrgMatList        = mcAnaModel.mcMatList;
            this.pOrgFctList        = mcAnaModel.mcFctList;
            this.pOrgVAList         = mcAnaModel.mcVAElementList;
            this.pOrgDatasetList    = mcAnaModel.mcDatasetList;

            // These replace the lists created by the field initializers, so each constructor run
            // starts from fresh, empty working lists.
            this.localScalarList    = new List<MCScalar>();
            this.localMatList       = new List<MCMat>();
            this.localFctList       = new List<MCFct>();
            this.localVAList        = new List<VAElement>();
            this.localDatasetList   = new List<MCDataset>();
            this.localCoordSysList  = new List<VACoordSys>();

            this.dialogDataChanged  = false;
            this.actionDone         = false;

            // Both small and capital Greek letters are offered in the new-name text box.
            this.textBoxNewName.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL );
            this.textBoxNewName.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL );

            // The working lists are filled before the type combo box gets its selection. Any name
            // list built from a type selection therefore draws on filled lists, and the name combo
            // box holds items before selectedName is assigned to it.
            this.resetLocalLists();
            this.updateComboBox_symbolType( mcLTI );
            this.comboBoxSymbolName.SelectedItem = selectedName;
            // File-wide replacement starts switched on; it only has effect for scalars, matrices
            // and functions.
            this.checkBoxChangeInCompleteFile.IsChecked = true;
            }


        /// <summary>
        /// Discards every working change and rebuilds the working lists from getCopy of the current
        /// model entries. A model list that is null leaves its working list empty. Because Apply
        /// also rewrites the model, this restores the state of the last Apply, not of the dialog's
        /// opening.
        /// </summary>
        private void resetLocalLists()
            {
            this.localScalarList.Clear();
            this.localMatList.Clear();
            this.localFctList.Clear();
            this.localVAList.Clear();
            this.localDatasetList.Clear();
            this.localCoordSysList.Clear();

            if ( this.pOrgScalarList != null )
                foreach ( MCScalar sS in this.pOrgScalarList )
                    {
                    this.localScalarList.Add( sS.getCopy() );
                    }

            if ( this.pOrgMatList != null )
                foreach ( MCMat sM in this.pOrgMatList )
                    {
                    this.localMatList.Add( sM.getCopy() );
                    }

            if ( this.pOrgFctList != null )
                foreach ( MCFct sF in this.pOrgFctList )
                    {
                    this.localFctList.Add( sF.getCopy() );
                    }

            if ( this.pOrgVAList != null )
                foreach ( VAElement sV in this.pOrgVAList )
                    {
                    this.localVAList.Add( sV.getCopy() );
                    }

            if ( this.pOrgDatasetList != null )
                foreach ( MCDataset sD in this.pOrgDatasetList )
                    {
                    this.localDatasetList.Add( sD.getCopy() );
                    }

            // The static coordinate-system list is read without a null check. The result of
            // getCopy is cast back to VACoordSys to fit the typed list.
            foreach ( VACoordSys vaCoordSys in MCVarious.vaCoordSys_List )
                {
                this.localCoordSysList.Add( (VACoordSys)vaCoordSys.getCopy() );
                }
            }


        /// <summary>
        /// Rebuilds the type entries in array order so that an item's index equals its
        /// MCListTypeIndex value, then selects the given kind. UNDEF gives -1, which leaves no
        /// entry selected.
        /// </summary>
        private void updateComboBox_symbolType( MCListTypeIndex mcListTypeIndex )
            {
            this.comboBoxSymbolType.Items.Clear();

            foreach ( String sStr in this.symbolTypeStrArray )
                {
                this.comboBoxSymbolType.Items.Add( sStr );
                }

            this.comboBoxSymbolType.SelectedIndex = (int)mcListTypeIndex;
            }


        /// <summary>
        /// Casts the selected index straight to the enum, so no selection yields UNDEF.
        /// </summary>
        private MCListTypeIndex getTypeIndex()
            {
            return (MCListTypeIndex)this.comboBoxSymbolType.SelectedIndex;
            }


        private void setTypeIndex( MCListTypeIndex mcListTypeIndex )
            {
            this.comboBoxSymbolType.SelectedIndex = (int)mcListTypeIndex;
            }


        /// <summary>
        /// Fills the name combo box with the names of the working list for the given kind. UNDEF
        /// matches no case and leaves the combo box empty. nameToSelect must not be null because
        /// its Length is read. An empty string selects the first entry instead of a name.
        /// </summary>
        private void updateComboBox_symbolName( MCListTypeIndex mcListTypeIndex, String nameToSelect )
            {
            this.comboBoxSymbolName.Items.Clear();

            switch ( mcListTypeIndex )
                {
                case MCListTypeIndex.SCALAR:
                    foreach ( MCScalar sS in this.localScalarList )
                        {
                        this.comboBoxSymbolName.Items.Add( sS.name );
                        }
                    break;

                case MCListTypeIndex.MATRIX:
                    foreach ( MCMat sM in this.localMatList )
                        {
                        this.comboBoxSymbolName.Items.Add( sM.name );
                        }
                    break;

                case MCListTypeIndex.FCT:
                    foreach ( MCFct sF in this.localFctList )
                        {
                        this.comboBoxSymbolName.Items.Add( sF.name );
                        }
                    break;

                case MCListTypeIndex.VAELEMENT:
                    foreach ( VAElement sV in this.localVAList )
                        {
                        this.comboBoxSymbolName.Items.Add( sV.name );
                        }
                    break;

                case MCListTypeIndex.DATASET:
                    foreach ( MCDataset sD in this.localDatasetList )
                        {
                        this.comboBoxSymbolName.Items.Add( sD.name );
                        }
                    break;
                }

            // Callers pass String.Empty after a type change and the old or new name after a
            // rename, so the combo box shows the symbol just handled.
            if ( nameToSelect.Length > 0 )
                {
                this.comboBoxSymbolName.SelectedItem = nameToSelect;
                }
            else
                {
                this.comboBoxSymbolName.SelectedIndex = 0;
                }
            }


        // callbacks, events
        private void comboBoxSymbolType_SelectionChanged( Object sender, SelectionChangedEventArgs e )
            {
            try
                {
                // Selecting a kind rebuilds the name list from the working lists and selects its
                // first entry.
                MCListTypeIndex mcListTypeIndex = this.getTypeIndex();

                this.updateComboBox_symbolName( mcListTypeIndex, String.Empty );
                // File-wide replacement is handled only in the scalar, matrix and function branch
                // of the rename handler, so the checkbox is enabled only for those three kinds.
                if ( mcListTypeIndex == MCListTypeIndex.SCALAR ||
                     mcListTypeIndex == MCListTypeIndex.MATRIX ||
                     mcListTypeIndex == MCListTypeIndex.FCT        )
                    {
                    this.checkBoxChangeInCompleteFile.IsEnabled = true;
                    }
                else
                    {
                    this.checkBoxChangeInCompleteFile.IsEnabled = false;
                    }
                }
            catch ( Exception ex )
                {
                System.Windows.MessageBox.Show(  "Unbekannter, unerwarteter Fehler aufgetreten!" +
                                                 "\r\n\nMessage: [" + ex.Message + "]\r\n",
                                                 "Exception!",
                                                 MessageBoxButton.OKCancel,
                                                 MessageBoxImage.Error );
                }
            }


        // callbacks, buttons
        private void buttonDoRename_Click( Object sender, RoutedEventArgs e )
            {
            // Declared outside the try so the catch block can restore the name combo box for the
            // same kind and old name.
            MCListTypeIndex mcListTypeIndex = MCListTypeIndex.UNDEF;

            String prevName = String.Empty;
            String newName  = String.Empty;
            String sErrMsg  = String.Empty;
            int    nFound   = 0;


            try
                {
                mcListTypeIndex = this.getTypeIndex();
                // The old name is taken from the combo box text, not from its selected item.
                prevName = this.comboBoxSymbolName.Text;
                // The typed text is first normalised by MCExpression.getPreparedNameString, and
                // that result is what is compared, checked and stored.
                newName  = MCExpression.getPreparedNameString( this.textBoxNewName.Text );
                sErrMsg  = String.Empty;

                // Renaming to the same name is a silent no-op: no message, and actionDone is
                // unchanged.
                if ( String.Compare( newName, prevName ) == 0 )
                    {
                    return;
                    }

                // Scalars, matrices and functions are checked as one group, so the old name is
                // looked up across all three working lists, not only the selected one.
                if ( mcListTypeIndex == MCListTypeIndex.SCALAR ||
                     mcListTypeIndex == MCListTypeIndex.MATRIX ||
                     mcListTypeIndex == MCListTypeIndex.FCT        )
                    {
                    nFound = 0;
                    // Counts exact, case-sensitive matches of the old name in all three lists.
                    // Example: "a" defined as a scalar and as a function gives nFound = 2.
                    nFound += (from item in this.localScalarList
                               where String.Compare(item.name, prevName) == 0
                               select item).Count();
                    nFound += (from item in this.localMatList
                               where String.Compare(item.name, prevName) == 0
                               select item).Count();
                    nFound += (from item in this.localFctList
                                   where String.Compare(item.name, prevName) == 0
                                   select item).Count();

                    // Zero matches always aborts. Several matches abort only when file-wide
                    // replacement is checked, because then every occurrence of the name would be
                    // replaced. With the checkbox cleared, the rename continues and renames only
                    // the first match in the selected kind's list.
                    if ( nFound != 1 )
                        {
                        if ( nFound > 1 )
                            {
                            if ( this.checkBoxChangeInCompleteFile.IsChecked == true )
                                {
                                MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                                  "\r\n\nDer ausgewählte umzubenennende Bezeichner [" + prevName +
                                                  "] ist mehrfach, [" + nFound.ToString() + "] Mal, vergeben und kann (dateiweit) nicht automatisch und eindeutig umbenannt werden!",
                                                  "Hinweis",
                                                  MessageBoxButton.OKCancel,
                                                  MessageBoxImage.Exclamation );
                                return;
                                }
                            }

                        if ( nFound < 1 )
                            {
                            MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                              "\r\n\nDer ausgewählte umzubenennende Bezeichner [" + prevName + "] kann nicht gefunden werden!",
                                              "Hinweis",
                                              MessageBoxButton.OKCancel,
                                              MessageBoxImage.Exclamation );
                            return;
                            }
                        }

                    // A non-zero result from MCExpression.isValidName means the new name is
                    // rejected. sErrMsg receives the reason shown to the user.
                    if ( (int)MCExpression.isValidName( newName, ref sErrMsg, null, 16 ) != 0 )
                        {
                        MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe! Der eingegebene Bezeichner [" + newName + "] entspricht nicht den Gültigkeitsvorgaben und ist nicht verwendbar:" +
                                          "\r\n\n" + sErrMsg,
                                          "Hinweis",
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Exclamation );
                        return;
                        }

                    // Contains compares through the element type's Equals against a freshly built
                    // object that carries newName. The new name is tested against scalars,
                    // matrices and functions whatever kind is selected, so these three kinds never
                    // share a name after a rename.
                    if ( this.localScalarList.Contains( new MCScalar( newName, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL) ) )
                        {
                        MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                          "\r\n\nDer eingegebene Bezeichner [" + newName +
                                          "] ist bereits für einen Skalar vergeben und kann nicht ein zweites Mal benutzt werden. Der Vorgang kann nicht durchgeführt werden!",
                                          "Hinweis",
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Exclamation );
                        return;
                        }

                    if ( this.localMatList.Contains( new MCMat(newName) ) )
                        {
                        MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                          "\r\n\nDer eingegebene Bezeichner [" + newName +
                                          "] ist bereits für eine Matrix oder einen Vektor vergeben und kann nicht ein zweites Mal benutzt werden. Der Vorgang kann nicht durchgeführt werden!",
                                          "Hinweis",
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Exclamation );
                        return;
                        }

                    if ( this.localFctList.Contains( new MCFct(newName) ) )
                        {
                        MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                          "\r\n\nDer eingegebene Bezeichner [" + newName +
                                          "] ist bereits für eine Funktion vergeben und kann nicht ein zweites Mal benutzt werden. Der Vorgang kann nicht durchgeführt werden!",
                                          "Hinweis",
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Exclamation );
                        return;
                        }

                    // After the rename, only one of these three references can be non-null,
                    // according to the selected kind. It is the object whose own name was changed,
                    // and it is passed to validation afterwards.
                    MCScalar mcScalarFound = null;
                    MCMat    mcMatFound    = null;
                    MCFct    mcFctFound    = null;
                    // Counts changed objects per kind, indexed by MCListTypeIndex. nFound is reset
                    // and from here on counts single occurrences instead of name matches.
                    int[]    nFoundArr     = new int[5];

                    nFound         = 0;
                    // Set before the rename is known to succeed. The validation failure path below
                    // sets it back to false.
                    this.actionDone = true;

                    if ( mcListTypeIndex == MCListTypeIndex.SCALAR )
                        {
                        // Find renames only the first match. The definition itself counts as one
                        // occurrence and one object of its kind.
                        mcScalarFound = this.localScalarList.Find( x => String.Compare( x.name, prevName ) == 0 );
                        if ( mcScalarFound != null )
                            {
                            mcScalarFound.name = newName;
                            nFound++;
                            nFoundArr[(int)MCListTypeIndex.SCALAR] += 1;
                            }
                        }
                    else if ( mcListTypeIndex == MCListTypeIndex.MATRIX )
                        {
                        mcMatFound = this.localMatList.Find( x => String.Compare( x.name, prevName ) == 0 );
                        if ( mcMatFound != null )
                            {
                            mcMatFound.name = newName;
                            nFound++;
                            nFoundArr[(int)MCListTypeIndex.MATRIX] += 1;
                            }
                        }
                    else if ( mcListTypeIndex == MCListTypeIndex.FCT )
                        {
                        mcFctFound = this.localFctList.Find( x => String.Compare( x.name, prevName ) == 0 );
                        if ( mcFctFound != null )
                            {
                            mcFctFound.name = newName;
                            nFound++;
                            nFoundArr[(int)MCListTypeIndex.FCT] += 1;
                            }
                        }

                    // File-wide replacement asks every working object to exchange the old name for
                    // the new one. Each object with at least one replacement adds its count to
                    // nFound and one to its kind's slot. Example: renaming scalar r used twice in
                    // function f and once in matrix M gives nFound = 1 + 2 + 1 = 4 and one object
                    // each for scalars, functions and matrices.
                    if ( this.checkBoxChangeInCompleteFile.IsChecked == true )
                        {
                        foreach ( MCScalar mcScalar in this.localScalarList )
                            {
                            int renameCnt;

                            renameCnt = mcScalar.exchangeSymbolFromTo( prevName, newName );
                            if ( renameCnt > 0 )
                                {
                                nFound += renameCnt;
                                nFoundArr[(int)MCListTypeIndex.SCALAR] += 1;
                                }
                            }

                        foreach ( MCMat mcMat in this.localMatList )
                            {
                            int renameCnt;

                            renameCnt = mcMat.exchangeSymbolFromTo( prevName, newName );
                            if ( renameCnt > 0 )
                                {
                                nFound += renameCnt;
                                nFoundArr[(int)MCListTypeIndex.MATRIX] += 1;
                                }
                            }

                        foreach ( MCFct mcFct in this.localFctList )
                            {
                            int renameCnt;

                            renameCnt = mcFct.exchangeSymbolFromTo( prevName, newName );
                            if ( renameCnt > 0 )
                                {
                                nFound += renameCnt;
                                nFoundArr[(int)MCListTypeIndex.FCT] += 1;
                                }
                            }

                        foreach ( VAElement mcVAElement in this.localVAList )
                            {
                            // Coordinate systems stored among the VA elements are skipped here.
                            // Coordinate systems are handled through localCoordSysList in the next
                            // loop.
                            if ( mcVAElement.getVAElementType() != VAElement.VAElement_Type.COORD_SYS )
                                {
                                int renameCnt;

                                renameCnt = mcVAElement.exchangeSymbolFromTo( prevName, newName );
                                if ( renameCnt > 0 )
                                    {
                                    nFound += renameCnt;
                                    nFoundArr[(int)MCListTypeIndex.VAELEMENT] += 1;
                                    }
                                }
                            }

                        foreach ( VACoordSys mcVACoordSys in this.localCoordSysList )
                            {
                            // Only user-defined coordinate systems are changed, and their hits
                            // count in the VA-element slot.
                            if ( mcVACoordSys.getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED )
                                {
                                int renameCnt;

                                renameCnt = mcVACoordSys.exchangeSymbolFromTo( prevName, newName );
                                if ( renameCnt > 0 )
                                    {
                                    nFound += renameCnt;
                                    nFoundArr[(int)MCListTypeIndex.VAELEMENT] += 1;
                                    }
                                }
                            }

                        foreach ( MCDataset mcDataset in this.localDatasetList )
                            {
                            int renameCnt;

                            renameCnt = mcDataset.exchangeSymbolFromTo( prevName, newName );
                            if ( renameCnt > 0 )
                                {
                                nFound += renameCnt;
                                nFoundArr[(int)MCListTypeIndex.DATASET] += 1;
                                }
                            }
                        }

                    // Validation runs only on the renamed object, together with all three working
                    // lists. If no object was renamed, all three references are null and bValOk
                    // stays false, so the failure path is taken.
                    Boolean bValOk = false;

                    if (        mcScalarFound != null )
                        {
                        bValOk = MCVarious.validationCheck( this.localScalarList,
                                                            this.localMatList,
                                                            this.localFctList,
                                                            mcScalarFound );
                        }
                    else if (   mcMatFound    != null )
                        {
                        bValOk = MCVarious.validationCheck( this.localScalarList,
                                                            this.localMatList,
                                                            this.localFctList,
                                                            mcMatFound );
                        }
                    else if (   mcFctFound    != null )
                        {
                        bValOk = MCVarious.validationCheck( this.localScalarList,
                                                            this.localMatList,
                                                            this.localFctList,
                                                            mcFctFound );
                        }

                    // On failure, every working change since the last Apply is discarded, not just
                    // this rename. The name list then shows the old name again.
                    if ( !bValOk )
                        {
                        this.resetLocalLists();
                        this.updateComboBox_symbolName( mcListTypeIndex, prevName );
                        this.actionDone = false;

                        MessageBox.Show(  "Die Änderung des Bezeichners [" + prevName +
                                          "] in [" + newName + "] lieferte einen Fehler!" +
                                          "\r\n\nEs wurde der ursprüngliche Zustand bis zum letzten \"übernehmen\" wiederhergestellt!",
                                          "Hinweis",
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Exclamation );
                        return;
                        }

                    this.updateComboBox_symbolName( mcListTypeIndex, newName );

                    // The total sums the five working lists. localCoordSysList is not included,
                    // although its hits are counted in the VA-element slot.
                    int nTotal = this.localScalarList.Count +
                                 this.localMatList.Count    +
                                 this.localFctList.Count    +
                                 this.localVAList.Count     +
                                 this.localDatasetList.Count;

                    int nSubTotal = 0;

                    // nSubTotal is the number of changed objects over all kinds; nFound is the
                    // number of occurrences.
                    for (int i = 0; i < nFoundArr.Length; i++)
                        {
                        nSubTotal += nFoundArr[i];
                        }

                    string sMsg = "\r\nEs wurden [" + nFound.ToString() + "] Vorkommen in [" + nSubTotal.ToString() +
                                  "] Objekten von insgesamt [" + nTotal.ToString() + "] Objekten dateiweit umbenannt!\r\n";

                    sMsg += "\r\nBetroffen sind speziell:" +
                            "\r\n\t[" + nFoundArr[(int)MCListTypeIndex.SCALAR]     .ToString() + "] Skalare," +
                            "\r\n\t[" + nFoundArr[(int)MCListTypeIndex.MATRIX]     .ToString() + "] Matrizen," +
                            "\r\n\t[" + nFoundArr[(int)MCListTypeIndex.FCT]        .ToString() + "] Funktionen," +
                            "\r\n\t[" + nFoundArr[(int)MCListTypeIndex.DATASET]    .ToString() + "] Datenreihen und" +
                            "\r\n\t[" + nFoundArr[(int)MCListTypeIndex.VAELEMENT]  .ToString() + "] VA-Elemente.";

                    MessageBox.Show(  sMsg,
                                      "Information!",
                                      MessageBoxButton.OK,
                                      MessageBoxImage.Information );
                    }
                else
                if ( mcListTypeIndex == MCListTypeIndex.VAELEMENT )
                    {
                    // Vector-analysis elements are checked only against their own list. More than
                    // one match always aborts here, because file-wide replacement does not apply
                    // to this kind.
                    nFound = 0;
                    nFound += (from item in this.localVAList
                               where String.Compare(item.name, prevName) == 0
                               select item).Count();

                    if ( nFound != 1 )
                        {
                        if ( nFound > 1 )
                            {
                            MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                              "\r\n\nDer ausgewählte umzubenennende Bezeichner [" + prevName +
                                              "] ist mehrfach, [" + nFound.ToString() + "] Mal, als Element der Vektor-Analysis vergeben und kann nicht eindeutig umbenannt werden!",
                                              "Hinweis",
                                              MessageBoxButton.OKCancel,
                                              MessageBoxImage.Exclamation );
                            }
                        else
                            {
                            MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                              "\r\n\nDer ausgewählte umzubenennende Bezeichner [" + prevName +
                                              "] kann nicht als Element der Vektor-Analysis gefunden und daher auch nicht umbenannt werden!",
                                              "Hinweis",
                                              MessageBoxButton.OKCancel,
                                              MessageBoxImage.Exclamation );
                            }
                        return;
                        }

                    if ( (int)MCExpression.isValidName( newName, ref sErrMsg, null, 16 ) != 0 )
                        {
                        MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe! Der eingegebene Bezeichner [" + newName + "] entspricht nicht den Gültigkeitsvorgaben und ist nicht verwendbar:" +
                                          "\r\n\n" + sErrMsg,
                                          "Hinweis",
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Exclamation );
                        return;
                        }

                    // The new name must not be used by a VA element other than a coordinate
                    // system. Coordinate systems are checked in the next loop instead.
                    foreach ( VAElement sV in this.localVAList )
                        {
                        if  (    sV.getVAElementType() != VAElement.VAElement_Type.COORD_SYS
                             && String.Compare( sV.name, newName ) == 0                     )
                            {
                            MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                              "\r\n\nDer eingegebene Bezeichner [" + newName +
                                              "] ist bereits für ein Element der Vektor-Analysis vergeben und kann nicht ein zweites Mal benutzt werden. Der Vorgang kann nicht durchgeführt werden!",
                                              "Hinweis",
                                              MessageBoxButton.OKCancel,
                                              MessageBoxImage.Exclamation );
                            return;
                            }
                        }

                    // Here every coordinate system in the working copy of the static list counts,
                    // predefined ones included.
                    foreach ( VACoordSys sV in this.localCoordSysList )
                        {
                        if  ( String.Compare( sV.name, newName ) == 0 )
                            {
                            MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                              "\r\n\nDer eingegebene Bezeichner [" + newName +
                                              "] ist bereits für ein Koordinatensystem der Vektor-Analysis vergeben und kann nicht ein zweites Mal benutzt werden. Der Vorgang kann nicht durchgeführt werden!",
                                              "Hinweis",
                                              MessageBoxButton.OKCancel,
                                              MessageBoxImage.Exclamation );
                            return;
                            }
                        }

                        VAElement mcVAElementFound = null;

                        // A matching user-defined coordinate system in the static-list copy is
                        // renamed first. mcVAElementFound is then reused for the lookup in
                        // localVAList.
                        mcVAElementFound = this.localCoordSysList.Find( x => String.Compare( x.name, prevName ) == 0 );
                        if ( mcVAElementFound != null  &&
                             ((VACoordSys)mcVAElementFound).getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED )
                            {
                            this.actionDone     = true;
                            mcVAElementFound.name = newName;
                            }

                        mcVAElementFound = this.localVAList.Find( x => String.Compare( x.name, prevName ) == 0 );
                        if ( mcVAElementFound != null )
                            {
                            // With ||, the cast to VACoordSys runs only when the element's type is
                            // COORD_SYS. Other elements are always renamed, and coordinate systems
                            // only when they are user-defined.
                            if  (    mcVAElementFound.getVAElementType() != VAElement.VAElement_Type.COORD_SYS
                                  || ((VACoordSys)mcVAElementFound).getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED )
                                {
                                this.actionDone     = true;
                                mcVAElementFound.name = newName;
                                }
                            }

                        // This check sees only the result from localVAList, because the variable
                        // was reassigned after the coordinate-system lookup.
                        if ( mcVAElementFound == null )
                            {
                            MessageBox.Show(  "Das Umbenennen des Elements [" + prevName + "] nach [" + newName + "] lieferte einen Fehler!\r\n",
                                              "Hinweis",
                                              MessageBoxButton.OKCancel,
                                              MessageBoxImage.Exclamation );
                            return;
                            }

                        this.updateComboBox_symbolName( mcListTypeIndex, newName );

                        // The message reports the element type of the entry found in localVAList.
                        MessageBox.Show(  "\r\nDas Vektoranalysis-Element [" + prevName + "] vom Typ [" + mcVAElementFound.getVAElementType().ToString()
                                        + "] wurde zu [" + newName + "] umbenannt!\r\n",
                                          "Information!",
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Information );
                    }
                else
                if ( mcListTypeIndex == MCListTypeIndex.DATASET )
                    {
                    // Datasets form their own name space: the old name is counted and the new name
                    // is tested only within the dataset list. Datasets use MCDataset.isValidName,
                    // not the expression name rules.
                    nFound = 0;
                    nFound += (from item in this.localDatasetList
                               where String.Compare(item.name, prevName) == 0
                               select item).Count();

                    if ( nFound != 1 )
                        {
                        if ( nFound > 1 )
                            {
                            MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                              "\r\n\nDer ausgewählte umzubenennende Bezeichner [" + prevName +
                                              "] ist mehrfach, [" + nFound.ToString() + "] Mal, als Datenreihe vergeben und kann nicht eindeutig umbenannt werden!",
                                              "Hinweis",
                                              MessageBoxButton.OKCancel,
                                              MessageBoxImage.Exclamation );
                            }
                        else
                            {
                            MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                              "\r\n\nDer ausgewählte umzubenennende Bezeichner [" + prevName + "] kann nicht als Datenreihe gefunden und daher auch nicht umbenannt werden!",
                                              "Hinweis",
                                              MessageBoxButton.OKCancel,
                                              MessageBoxImage.Exclamation );
                            }
                        return;
                        }

                    if ( !MCDataset.isValidName( newName, ref sErrMsg ) )
                        {
                        MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe! Der eingegebene Bezeichner [" + newName + "] entspricht nicht den Gültigkeitsvorgaben und ist nicht als Bezeichner einer Datenreihe verwendbar:" +
                                          "\r\n\n" + sErrMsg,
                                          "Hinweis",
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Exclamation );
                        return;
                        }

                    // Like the checks above, Contains depends on MCDataset's Equals, tested
                    // against a probe object built from newName.
                    if ( this.localDatasetList.Contains(new MCDataset(newName) ) )
                        {
                        MessageBox.Show(  "Bitte prüfen Sie Ihre Eingabe!" +
                                          "\r\n\nDer eingegebene Bezeichner [" + newName +
                                          "] ist bereits für eine Datenreihe vergeben und kann nicht ein zweites Mal benutzt werden. Der Vorgang kann nicht durchgeführt werden!",
                                          "Hinweis",
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Exclamation );
                        return;
                        }

                    MCDataset mcDatasetFound = null;
                    // Only the dataset's own name changes. Datasets are not renamed inside other
                    // objects.
                    mcDatasetFound = this.localDatasetList.Find( x => String.Compare( x.name, prevName ) == 0 );
                    if ( mcDatasetFound != null )
                        {
                        this.actionDone     = true;
                        mcDatasetFound.name = newName;
                        this.updateComboBox_symbolName( mcListTypeIndex, newName );

                        MessageBox.Show(  "\r\nDie Datenreihe [" + prevName +
                                          "] wurde zu [" + newName + "] umbenannt!\r\n",
                                          "Information!",
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Information );
                        }
                    else
                        {
                        MessageBox.Show(  "Das Umbenennen der Datenreihe [" + prevName + "] nach [" + newName + "] lieferte einen Fehler!\r\n",
                                          "Hinweis",
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Exclamation );
                        return;
                        }
                    }
                }

            catch ( Exception ex )
                {
                // Any exception thrown while renaming discards all working changes since the last
                // Apply. The inner try ignores a second failure during that restore, so the
                // handler itself cannot throw.
                MessageBox.Show(  "Unbekannter, unerwarteter Fehler aufgetreten!" +
                                  "\r\n\nMessage: [" + ex.Message + "]" +
                                  "\r\n\nEs wird der ursprüngliche Zustand bis zum letzten \"übernehmen\" wiederhergestellt!",
                                  "Exception!",
                                  MessageBoxButton.OKCancel,
                                  MessageBoxImage.Error);

                try
                    {
                    this.resetLocalLists();
                    this.updateComboBox_symbolName( mcListTypeIndex, prevName );
                    this.actionDone = false;
                    }
                catch
                    {
                    }
                }
            }


        /// <summary>
        /// Drops the working lists and closes. The model keeps whatever an earlier Apply or OK
        /// wrote. Escape also comes here, with null event arguments.
        /// </summary>
        private void buttonCancel_Click( Object sender, RoutedEventArgs e )
            {
            try
                {
                this.localScalarList.Clear();
                this.localMatList.Clear();
                this.localFctList.Clear();
                this.localVAList.Clear();
                this.localDatasetList.Clear();
                this.localCoordSysList.Clear();

                this.Close();
                }
            catch ( Exception ex )
                {
                MessageBox.Show(  "Unbekannter, unerwarteter Fehler aufgetreten!" +
                                  "\r\n\nMessage: [" + ex.Message + "]\r\n",
                                  "Exception!",
                                  MessageBoxButton.OKCancel,
                                  MessageBoxImage.Warning );
                }
            }


        /// <summary>
        /// Writes a pending rename into the model and keeps the dialog open for further renames.
        /// Each model list is cleared and refilled with getCopy of the working entries, so later
        /// edits to the working lists do not reach the model until the next Apply or OK.
        /// </summary>
        private void buttonApply_Click( Object sender, RoutedEventArgs e )
            {
            MCScalar mcScalarObj;
            MCMat    mcMatObj;
            MCFct    mcFctObj;
            MCDataset mcDatasetObj;

            try
                {
                if ( !this.actionDone )
                    {
                    return;
                    }
                this.pOrgScalarList.Clear();
                this.pOrgMatList.Clear();
                this.pOrgFctList.Clear();
                this.pOrgVAList.Clear();
                this.pOrgDatasetList.Clear();

                foreach ( MCScalar sS in this.localScalarList )
                    {
                    mcScalarObj = sS.getCopy();
                    this.pOrgScalarList.Add( mcScalarObj );
                    }

                foreach ( MCMat sM in this.localMatList )
                    {
                    mcMatObj = sM.getCopy();
                    this.pOrgMatList.Add( mcMatObj );
                    }

                foreach ( MCFct sF in this.localFctList )
                    {
                    mcFctObj = sF.getCopy();
                    this.pOrgFctList.Add( mcFctObj );
                    }

                foreach ( MCDataset sD in this.localDatasetList )
                    {
                    mcDatasetObj = sD.getCopy();
                    this.pOrgDatasetList.Add( mcDatasetObj );
                    }

                // Works by index because localCoordSysList was copied from the static list in
                // order. A user-defined entry is copied into the existing static object with
                // copyTo, or appended when the index is past the end. The static object, not a
                // copy, is then added to the model's VA list.
                for ( int i = 0; i < this.localCoordSysList.Count; i++ )
                    {
                    if ( this.localCoordSysList[i].getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED )
                        {
                        if ( i < MCVarious.vaCoordSys_List.Count )
                            {
                            this.localCoordSysList[i].copyTo( MCVarious.vaCoordSys_List[i] );
                            }
                        else
                            {
                            MCVarious.vaCoordSys_List.Add( this.localCoordSysList[i] );
                            }

                        this.pOrgVAList.Add( MCVarious.vaCoordSys_List[i] );
                        }
                    }

                // Non-coordinate-system VA elements follow, as copies. The model's VA list
                // therefore holds the user-defined coordinate systems first and then the other
                // elements.
                foreach ( VAElement sV in this.localVAList )
                    {
                    if ( sV.isCoordSys() == false )
                        {
                        VAElement mcVAElementObj = sV.getCopy();
                        this.pOrgVAList.Add( mcVAElementObj );
                        }
                    }

                // Marks the model as changed for Window_Closing, and clears the pending flag so
                // that a second Apply does nothing until the next rename.
                this.dialogDataChanged = true;
                this.actionDone        = false;
                }
            catch ( Exception ex )
                {
                MessageBox.Show(  "Bitte überprüfen Sie Ihre Eingaben! :\r\n\n" + ex.Message, "Exception" );
                }
            }


        /// <summary>
        /// Like Apply, but hands the working objects themselves to the model instead of copies,
        /// then closes. Without a pending rename it just closes, and nothing new is written.
        /// </summary>
        private void buttonOk_Click( Object sender, RoutedEventArgs e )
            {
            try
                {
                if ( !this.actionDone )
                    {
                    this.Close();
                    return;
                    }
                this.pOrgScalarList.Clear();
                this.pOrgMatList.Clear();
                this.pOrgFctList.Clear();
                this.pOrgVAList.Clear();
                this.pOrgDatasetList.Clear();

                foreach ( MCScalar sS in this.localScalarList )
                    {
                    this.pOrgScalarList.Add( sS );
                    }

                foreach ( MCMat sM in this.localMatList )
                    {
                    this.pOrgMatList.Add( sM );
                    }

                foreach ( MCFct sF in this.localFctList )
                    {
                    this.pOrgFctList.Add( sF );
                    }

                foreach ( MCDataset sD in this.localDatasetList )
                    {
                    this.pOrgDatasetList.Add( sD );
                    }

                // The same index-aligned write-back as in Apply: user-defined coordinate systems
                // update or extend the static list, and the static objects are added to the
                // model's VA list.
                for ( int i = 0; i < this.localCoordSysList.Count; i++ )
                    {
                    if ( this.localCoordSysList[i].getVACoordSysType() == VACoordSys.VACoordSys_Type.USER_DEFINED )
                        {
                        if ( i < MCVarious.vaCoordSys_List.Count )
                            {
                            this.localCoordSysList[i].copyTo( MCVarious.vaCoordSys_List[i] );
                            }
                        else
                            {
                            MCVarious.vaCoordSys_List.Add( this.localCoordSysList[i] );
                            }

                        this.pOrgVAList.Add( MCVarious.vaCoordSys_List[i] );
                        }
                    }

                foreach ( VAElement sV in this.localVAList )
                    {
                    if ( sV.isCoordSys() == false )
                        {
                        this.pOrgVAList.Add( sV );
                        }
                    }

                // Clearing the working lists removes only this dialog's references. The objects
                // now belong to the model lists.
                this.localScalarList.Clear();
                this.localMatList.Clear();
                this.localFctList.Clear();
                this.localVAList.Clear();
                this.localDatasetList.Clear();
                this.localCoordSysList.Clear();

                this.dialogDataChanged = true;
                this.actionDone        = false;

                this.Close();
                }

            catch ( Exception ex )
                {
                MessageBox.Show(  "Bitte überprüfen Sie Ihre Eingaben! :\r\n\n" + ex.Message, "Exception" );
                }
            }


        /// <summary>
        /// F1 opens the compiled help file at a keyword index entry through the Windows Forms Help
        /// class. Escape behaves like the Cancel button.
        /// </summary>
        private void Window_KeyDown( object sender, System.Windows.Input.KeyEventArgs e )
            {
            if ( e.Key == Key.F1 )
                {
                Help.ShowHelp( null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Umbenennen von Elementen" );
                }
            else
            if ( e.Key == Key.Escape )
                {
                this.buttonCancel_Click( sender, null );
                }
            }


        /// <summary>
        /// DialogResult becomes true only if Apply or OK wrote into the model at some point;
        /// otherwise the dialog closes with its result unset.
        /// </summary>
        private void Window_Closing( Object sender, CancelEventArgs e )
            {
            if ( this.dialogDataChanged )
                {
                this.DialogResult = true;
                }
            }
        }
    }
