using System.Windows;
using System.Windows.Controls;
using SyviZa.ViewModel;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for IntroQuickSelectionPage.xaml
    /// </summary>
    public partial class IntroQuickLicenseSelectionPage : Page
    {
        private MainWindow_VM _mainWindow_VM;

        public IntroQuickLicenseSelectionPage(MainWindow_VM mainWindow_VM)
        {
            InitializeComponent();

            _mainWindow_VM = mainWindow_VM;
            DataContext = _mainWindow_VM;
        }

        private void ButtonContinueTrial_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.LoadMainPage();
        }

        private void ButtonGotoIntroLicenseSelectionPage_Click(object sender, RoutedEventArgs e)
        {
            // The Skip buttons of the selection and activation pages bind to this flag, which is
            // cleared again when the main page is loaded.
            _mainWindow_VM.ShowSkipButton = true;
            _mainWindow_VM.LoadIntroLicenseSelectionPage();
        }

        private void IntroQuickLicenseSelectionPage_Loaded(object sender, RoutedEventArgs e)
        { buttonContinueTrial.Focus(); }
    }
}
