/*
 * Code-behind for the activation page shown during the intro flow, where the user enters an
 * activation code and password or chooses another route. Continue uses the same empty-field check
 * and SetLicense call as the regular activation page, but performs no navigation of its own
 * afterwards. Other buttons skip to the main page, go to the license selection page, or open the
 * intro proxy settings page. Unlike the regular page, it neither registers with Navigator nor
 * changes the session list. The show-password handlers swap the password box and a plain text copy
 * in the same way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SyviZa.ViewModel;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for ActivationLicense_IntroPage.xaml
    /// </summary>
    public partial class ActivationLicense_IntroPage : Page
    {
        /// <summary>
        /// Shared view model, set once in the constructor and used as the binding source.
        /// </summary>
        MainWindow_VM _mainWindow_VM;

        public ActivationLicense_IntroPage( MainWindow_VM mainWindow_VM )
        {
            InitializeComponent();
            _mainWindow_VM = mainWindow_VM;
            this.DataContext = _mainWindow_VM;
        }

        private void ButtonSkip_Click( object sender, RoutedEventArgs e )
        {
            // The skip path calls LoadMainPage with false and never calls SetLicense.
            _mainWindow_VM.LoadMainPage( false );
        }

        private void ButtonGotoIntroLicenseSelectionPage_Click( object sender, RoutedEventArgs e )
        {
            _mainWindow_VM.LoadIntroLicenseSelectionPage();
        }


        private void BtnContinue_Click( object sender, RoutedEventArgs e )
        {
            // A field holding only spaces counts as filled.
            if( tbxActivationCode.Text == "" || passwordboxActivation.Password == "" )
            {
                _mainWindow_VM.MainWindow.ShowMessage( App.Localized[ "msgFillInAllFields" ] ?? "", "Activation License", MessageBoxDlgButtons.OK,
                     System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false );
                e.Handled = false;
                return;
            }
            // After SetLicense this handler stops; any page change has to come from the view
            // model.
            _mainWindow_VM.SetLicense( default( A4MEdition ), tbxActivationCode.Text, passwordboxActivation.Password );
        }

        private void ButtonShowProxySettingsPage_Click( object sender, RoutedEventArgs e )
        {
            _mainWindow_VM.LoadProxySettings_IntroPage();
        }

        private void BackFromProxySettings_Click( object sender, RoutedEventArgs e )
        {
            // Coming back from proxy settings leads to the license selection page, not to this
            // page.
            _mainWindow_VM.LoadIntroLicenseSelectionPage();
        }

        private void ActivationLicense_IntroPage_Loaded( object sender, RoutedEventArgs e )
        {
            _mainWindow_VM.SetSelectedPage( "ActivationLicense_IntroPage" );
            // Puts the cursor in the code field, which is the first field to fill in.
            this.tbxActivationCode.Focus();
        }

        private void passwordboxActivation_Changed( object sender, RoutedEventArgs e )
        {
            // The reveal icon appears only while the password has at least one character.
            this.stpPasswordVisibility.Visibility = passwordboxActivation.Password.Length > 0 ? Visibility.Visible : Visibility.Hidden;
        }

        private void ImgHide_MouseLeave( object sender, MouseEventArgs e )
        {
            this.HidePassword();
        }

        private void ImgShow_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            ShowPassword();
        }

        private void ImgHide_PreviewMouseUp( object sender, MouseButtonEventArgs e )
        {
            this.HidePassword();
        }

        private void ShowPassword()
        {
            this.txtVisiblePasswordbox.Visibility = Visibility.Visible;
            this.passwordboxActivation.Visibility = Visibility.Collapsed;
            // The visible text is a one-time copy made when the icon is pressed.
            this.txtVisiblePasswordbox.Text = this.passwordboxActivation.Password;
        }

        private void HidePassword()
        {
            this.txtVisiblePasswordbox.Visibility = Visibility.Collapsed;
            this.passwordboxActivation.Visibility = Visibility.Visible;
            this.passwordboxActivation.Focus();
        }

        // select the whole text on a triple click
        private void TextBox_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            // Triple click selects the whole code, so it can be replaced in one paste.
            if( e.ClickCount == 3 )
                ( sender as TextBox ).SelectAll();
        }
    }
}
