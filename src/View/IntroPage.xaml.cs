using SyviZa.ViewModel;
using System.Windows;

namespace SyviZa.View
{
	/// <summary>
	/// Interaction logic for IntroContainerPage.xaml
	/// </summary>
	public partial class IntroPage
	{
		#region [ Declarations ]

		private MainWindow_VM _mainWindow_VM;

		#endregion

		#region [ Constructors ]

		public IntroPage(MainWindow_VM mainWindow_VM)
		{
			InitializeComponent();

			// The main window VM is the data context here, so bindings on this page resolve
			// against it directly.
			_mainWindow_VM = mainWindow_VM;
			// the page VM provides strings to the UIelements like texboxes and labels
			this.DataContext = _mainWindow_VM;
		}

		#endregion

		#region [ EventHandlers ]

		#region [ Window events ]

		/// <summary>
		/// Loading the intro page swaps the standard menu for the start menu; nothing here switches
		/// it back.
		/// </summary>
		private void IntroPage_Loaded(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.ShowStartMenu = true;
			_mainWindow_VM.ShowStandardMenu = false;
		}

		#endregion

		#endregion

	}
}
