/*
 * Code-behind for a page where the user enters an activation code and password and passes them to
 * the shared main window view model. Continue checks that both fields hold text, calls SetLicense,
 * then opens the last session settings tab if a project is open, or the home page if not. While
 * loaded, the page registers itself with Navigator and hides the session list; it saves the list's
 * previous open state first, and Unloaded restores that state. Pressing the show icon swaps the
 * password box for a plain text box holding a copy of the password; releasing or leaving the icon
 * swaps them back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SyviZa.ViewModel;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for ActivationLicensePage.xaml
    /// </summary>
    public partial class ActivationLicensePage : Page
    {
        /// <summary>
        /// Shared view model, set once in the constructor; it is the binding source and the target
        /// of every handler.
        /// </summary>
        MainWindow_VM _mainWindow_VM;

        public ActivationLicensePage( MainWindow_VM mainWindow_VM )
        {
            InitializeComponent();
            _mainWindow_VM = mainWindow_VM;
            this.DataContext = _mainWindow_VM;
        }

        private void BtnContinue_Click( object sender, RoutedEventArgs e )
        {
            // Only truly empty fields are rejected, so a code of a single space gets through to
            // SetLicense.
            if( tbxActivationCode.Text == "" || passwordboxActivation.Password == "" )
            {
                _mainWindow_VM.MainWindow.ShowMessage( App.Localized[ "msgFillInAllFields" ] ?? "", "Activation License", MessageBoxDlgButtons.OK,
                     System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false );
                e.Handled = false;
                return;
            }
            // The edition passed is the enum's default value; HasProjectOpened is read only after
            // SetLicense returns.
            _mainWindow_VM.SetLicense( default( A4MEdition ), tbxActivationCode.Text, passwordboxActivation.Password );
            if( _mainWindow_VM.HasProjectOpened )
                _mainWindow_VM.OpenLastSessionSettingsTab();
            else
                _mainWindow_VM.LoadHomePage();
        }

        private void ActivationLicensePage_Loaded( object sender, RoutedEventArgs e )
        {
            _mainWindow_VM.SetSelectedPage( "ActivationLicensePage" );
            Navigator.Get().Add( this, _mainWindow_VM.SelectedSession, -1 );
            // Must run before ShowSessionList hides the list, or the saved value would always be
            // the hidden state.
            _mainWindow_VM.SavSessionListIsOpen = _mainWindow_VM.SessionListIsOpen;
            _mainWindow_VM.ShowSessionList( false, true, false );
            this.tbxActivationCode.Focus();
        }

        private void passwordboxActivation_Changed( object sender, RoutedEventArgs e )
        {
            // Hidden rather than Collapsed, so the icon keeps its layout space while the password
            // is empty.
            this.stpPasswordVisibility.Visibility = passwordboxActivation.Password.Length > 0 ? Visibility.Visible : Visibility.Hidden;
        }

        private void ActivationLicensePage_Unloaded( object sender, RoutedEventArgs e )
        {
            _mainWindow_VM.ShowSessionList( _mainWindow_VM.SavSessionListIsOpen, true, false );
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
            // The copy is taken once per press; the password box is collapsed meanwhile, so no
            // typing can change it.
            this.txtVisiblePasswordbox.Text = this.passwordboxActivation.Password;
        }

        private void HidePassword()
        {
            this.txtVisiblePasswordbox.Visibility = Visibility.Collapsed;
            this.passwordboxActivation.Visibility = Visibility.Visible;
            // Focus goes back to the password box so typing continues in the real field.
            this.passwordboxActivation.Focus();
        }

        private void BackwardNav_Click( object sender, RoutedEventArgs e )
        {
            if( _mainWindow_VM.HasProjectOpened )
                _mainWindow_VM.BackwardNav();
            else
                _mainWindow_VM.LoadHomePage();
        }

        // select the whole text on a triple click
        private void TextBox_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            // ClickCount reaches 3 on a triple click; the cast assumes this handler is attached
            // only to TextBoxes.
            if( e.ClickCount == 3 )
                ( sender as TextBox ).SelectAll();
        }
    }
}
