/*
 * Shows a read-only table of the derivative guides for each abstract function in the list it is
 * given. On load, every function marked abstract gets a label built from its name and dependency
 * string. It then gets one row per guide, in grade order 1, 2, then 3, or a single inactive, empty
 * row if it has no guide list. The rows go into an observable collection that becomes the grid's
 * data context, and Dispose clears and drops that collection.
 */
namespace SelvaVel
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;
	using System.Windows.Forms;
	using System.Collections.ObjectModel;

	/// <summary>
	/// One grid row: the function label, the guide's active flag, its grade as text, its derivative
	/// variables and its guide expression.
	/// </summary>
	public class MCGuideOverwiewItem
	//==============================
	{
		public string bezeichner { get; set; }
		public bool active { get; set; }
		public string grade { get; set; }
		public string dependency { get; set; }
		public string guide { get; set; }

		public MCGuideOverwiewItem()
		{
			this.bezeichner = string.Empty;
			this.active = false;
			this.grade = string.Empty;
			this.dependency = string.Empty;
			this.guide = string.Empty;
		}

		public MCGuideOverwiewItem(string bez, bool ac, string gr, string dep, string gu)
		{
			this.bezeichner = bez;
			this.active = ac;
			this.grade = gr;
			this.dependency = dep;
			this.guide = gu;
		}
	}

	/// <summary>
	/// Interaktionslogik für MCWindowDefValueGuideOverwiew.xaml
	/// </summary>
	public partial class MCWindowDefValueGuideOverwiew : Window, IDisposable
	{
		private List<MCFct> pOrgFctList;
		private ObservableCollection<MCGuideOverwiewItem> dataCollection;
		private bool disposed = false;

		/// <summary>
		/// The disposed flag keeps repeated calls from clearing the collection twice and from
		/// suppressing finalization more than once.
		/// </summary>
		public void Dispose()
		{
			if (!this.disposed) 
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);           
				this.disposed = true;
			}
		}

		/// <summary>
		/// Only the disposing path touches the collection; the finalizer passes false, so nothing
		/// managed is used there.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				dataCollection?.Clear();
				dataCollection = null;
			}
		}
		~MCWindowDefValueGuideOverwiew()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Keeps the caller's list reference, not a copy, and reads it only when the window loads.
		/// </summary>
		public MCWindowDefValueGuideOverwiew(List<MCFct> pOFL)
		{
			InitializeComponent();

			Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
			this.Icon = BitmapFrame.Create(iconUri);

			pOrgFctList = pOFL;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				dataCollection = new ObservableCollection<MCGuideOverwiewItem>();
				foreach (MCFct mcFct in pOrgFctList)
				{
					if (mcFct.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT)
					{
						// For a function named f with dependency string "x, y" the label reads "f(
						// x, y )", and every row of that function repeats it.
						string bezeichner = mcFct.name + "( " + mcFct.dependencyStr + " )";
						
						if (mcFct.mcFctDerGuideList == null)
						{
							dataCollection.Add(new MCGuideOverwiewItem(bezeichner, false, string.Empty, string.Empty, string.Empty));
						}
						else
						{
							// The outer loop over grades orders the rows without sorting the list:
							// guides with grades 2, 1, 2 produce rows for 1, 2, 2. A guide whose
							// grade is outside 1 to 3 gets no row.
							for (int i = 1; i <= 3; i++)
							{
								foreach (MCFctDerGuide mcFctDerGuide in mcFct.mcFctDerGuideList)
								{
									if (mcFctDerGuide.gradeOfDerivative == i)
									{
										dataCollection.Add(new MCGuideOverwiewItem(bezeichner, mcFctDerGuide.active, mcFctDerGuide.gradeOfDerivative.ToString(), mcFctDerGuide.dependencyStr, mcFctDerGuide.guideStr));
									}
								}
							}
						}
					}
				}
				dataGridGuideOverwiew.DataContext = dataCollection;
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			}
		}

		private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.Close();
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
				// Escape goes through the OK handler, so it closes the window the same way.
				this.buttonOk_Click(sender, null);
			}
		}
	}
}
