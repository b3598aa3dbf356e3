/*
 * Edits the HTTP proxy settings as a step in the introductory flow, using the object from
 * Proxy_VM.Get as the DataContext and as the target of every handler. On Loaded it loads the HTTP
 * settings, sets the radio buttons from the Enabled and UseRegistry flags, and fills the text
 * boxes. Each radio change runs HandleCheck, which writes those flags back and sets which input
 * fields are editable. Key and click handlers call HandleUI, which keeps the Test and Close
 * buttons in step with the server text. Close copies the fields into the view model, saves them
 * and returns to the activation license page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Drawing;
using SyviZa.ViewModel;
using SyviZa.Tools;
using SyviZa.Model;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for ProxySettings_IntroPage.xaml
    /// </summary>
    public partial class ProxySettings_IntroPage : Page
    {
        MainWindow_VM _mainWindow_VM;
        Proxy_VM _proxy_VM;

        /// <summary>
        /// Keeps the main window view model only to move to the activation license page, mark the
        /// selected page and show message boxes.
        /// </summary>
        public ProxySettings_IntroPage(MainWindow_VM mainWindow_VM)
        {
            InitializeComponent();

            _mainWindow_VM = mainWindow_VM;

            _proxy_VM = Proxy_VM.Get();
            DataContext = _proxy_VM;

            // To validate the pasting of positive-integers only in tbxPort TextBox
            DataObject.AddPastingHandler(tbxPort, PasteHandler);
        }

        #region Page Level Event Handlers

        private void BtnGotoActivationLicensePage_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.LoadIntroActivationLicensePage();
        }

        private void TestProxySettings_Click(object sender, RoutedEventArgs e)
        {
            // CheckProxySettings runs on the UI thread, so the wait cursor stays up until it
            // returns.
            this.Cursor = Cursors.Wait;
            ProxyArgs args = _proxy_VM.CheckProxySettings();
            this.Cursor = Cursors.Arrow;

            // An ErrorCode of 0 means the test succeeded; any other code shows the returned
            // ErrorMsg, and no answer (null) only the message prefix.
            if (args != null && args.ErrorCode == 0)
                _mainWindow_VM.MainWindow.ShowMessage("Your HTTP proxy settings are valid.", "Test HTTP Settings", MessageBoxDlgButtons.OK, SystemIcons.Information,
                    MessageBoxDefaultButton.Button1, false, null);
            else
                _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgServerConnectionError_1"] + args?.ErrorMsg, "Test HTTP Settings", MessageBoxDlgButtons.OK, SystemIcons.Warning,
                    MessageBoxDefaultButton.Button1, false, null);
        }

        private void CloseProxySettings_Click(object sender, RoutedEventArgs e)
        {
            // Copies the current control values into the view model right before
            // SaveProxySettings, so what gets saved is exactly what the controls show.
            _proxy_VM.Server = tbxServer.Text;
            _proxy_VM.Port = tbxPort.Text;
            _proxy_VM.UserName = tbxUsername.Text;
            _proxy_VM.Password = passwordbox.Password;

            _proxy_VM.SaveProxySettings();
            // Close stays disabled after saving until the next key or click runs HandleUI again.
            btnCloseProxySettings.IsEnabled = false;
            _mainWindow_VM.LoadIntroActivationLicensePage();
        }

        /// <summary>
        /// RadioButton's 'Checked' event validation at page level
        /// </summary>
        void HandleCheck(object sender, RoutedEventArgs e)
        {
            // Checked can be raised while InitializeComponent is still building the page, before
            // the named controls exist, so those early calls do nothing.
            if (tbxServer != null)
            {
                // Mapping: no proxy gives Enabled=false and UseRegistry=false, manual gives true
                // and false, and the remaining registry choice gives true and true. The address
                // fields are editable only in manual mode.
                if ((bool)rbtnNoProxy.IsChecked)
                {
                    _proxy_VM.Enabled = false;
                    _proxy_VM.UseRegistry = false;
                    tbxServer.IsEnabled = false;
                    tbxPort.IsEnabled = false;
                    tbxUsername.IsEnabled = false;
                    passwordbox.IsEnabled = false;
                }
                else if ((bool)rbtnUseProxy.IsChecked)
                {
                    _proxy_VM.Enabled = true;
                    _proxy_VM.UseRegistry = false;
                    tbxServer.IsEnabled = true;
                    tbxPort.IsEnabled = true;
                    tbxUsername.IsEnabled = true;
                    passwordbox.IsEnabled = true;
                    tbxServer.Focus();
                }
                else
                {
                    // Reached when neither the no-proxy nor the manual button is checked, which
                    // here means the registry option.
                    _proxy_VM.Enabled = true;
                    _proxy_VM.UseRegistry = true;
                    tbxServer.IsEnabled = false;
                    tbxPort.IsEnabled = false;
                    tbxUsername.IsEnabled = false;
                    passwordbox.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Page Level Intialization on 'Loaded' Event
        /// </summary>
        void ProxySettings_IntroPage_Loaded(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SetSelectedPage("ProxySettings_IntroPage");
            _proxy_VM.LoadProxySettings(ProxyType.HTTP);

            // Setting IsChecked raises Checked, so HandleCheck runs from here, writes the flags
            // back and sets field enablement. For example, Enabled=true and UseRegistry=true check
            // only rbtnUseRegistry.
            rbtnNoProxy.IsChecked = !_proxy_VM.Enabled;
            rbtnUseRegistry.IsChecked = _proxy_VM.UseRegistry;
            rbtnUseProxy.IsChecked = _proxy_VM.Enabled && !_proxy_VM.UseRegistry;

            tbxServer.Text = _proxy_VM.Server;
            tbxPort.Text = _proxy_VM.Port.ToString();
            tbxUsername.Text = _proxy_VM.UserName;
            passwordbox.Password = _proxy_VM.Password;

            // Runs after the fields are filled, so focus ends on the chosen radio button even if
            // HandleCheck moved it to tbxServer.
            FocusSelectedRadio();
        }

        void FocusSelectedRadio()
        {
            // Checks NoProxy, then Registry, then UseProxy and takes the first one checked. If
            // none is checked, focus is left unchanged.
            RadioButton rb = (bool)rbtnNoProxy.IsChecked ? rbtnNoProxy :
                             (bool)rbtnUseRegistry.IsChecked ? rbtnUseRegistry :
                             (bool)rbtnUseProxy.IsChecked ? rbtnUseProxy : null;
            if (rb != null)
                rb.Focus();
        }

        /// <summary>
        /// On tbxPort textBox's PasteHandler event for Validating positive integer values only  
        /// </summary>
        void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            // A paste goes through only if the clipboard offers a string and that string passes
            // IsPositiveInteger. Non-text data is always refused.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string clipstring = (string)e.DataObject.GetData(typeof(string));
                if (!Validator.IsPositiveInteger(clipstring))
                    e.CancelCommand();
            }
            else
            {
                e.CancelCommand();
            }
        }
        #endregion  // Page Level Event Handlers.

        #region OnControl Level Events

        /// <summary>
        /// PreviewKeyUp event handler for Disabling 'Tab', 'backSpace' and 'Space' Keys on tbxServer, tbxUsername and passwordbox entries.
        /// </summary>
        void Handle_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Tab, Backspace and Space are only marked handled on key up. HandleUI still runs for
            // every key, so the buttons follow each edit of the server text.
            if (e.Key == Key.Tab || e.Key == Key.Back || e.Key == Key.Space)
                e.Handled = true;

            HandleUI();
        }

        void Handle_Click(object sender, RoutedEventArgs e)
        {
            HandleUI();
        }

        void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects the whole text box.
            if (e.ClickCount == 3)
                (sender as TextBox).SelectAll();
        }

        void TextboxPort_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Filters keys here, typed text in PreviewTextInput and pasted text in PasteHandler,
            // so each entry route into the port box is checked.
            if (!Validator.IsCompatibleWithNumericKey(e.Key))
                e.Handled = true;
        }

        void TextboxPort_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            HandleUI();
        }

        /// <summary>
        /// To validate positive integer value in TextBox control
        /// </summary>
        void TextboxPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Validator.IsPositiveInteger(e.Text);
        }

        void Passwordbox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be data-bound, so each
            // change is copied to the view model by hand.
            _proxy_VM.Password = passwordbox.Password;
        }


        /// <summary>
        /// For all control's validation to enable and diable controls.
        /// </summary>
        void HandleUI()
        {
            // In manual mode, a server of "   " trims to "" and disables both buttons, while any
            // non-blank server enables them. In the other two modes both buttons are always
            // enabled.
            if ((bool)rbtnUseProxy.IsChecked)
            {
                btnCheckProxySettings.IsEnabled = (tbxServer.Text.Trim() != "");
                btnCloseProxySettings.IsEnabled = (tbxServer.Text.Trim() != "");
            }
            else
            {
                btnCheckProxySettings.IsEnabled = true;
                btnCloseProxySettings.IsEnabled = true;
            }
        }

        #endregion // OnControl Level Events.
    }
}
