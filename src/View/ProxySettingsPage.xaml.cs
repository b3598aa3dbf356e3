/*
 * Lets the user view, test and edit the HTTP proxy settings through the shared Proxy_VM instance.
 * The page works like the IMAP page but has no protocol selection. Loading calls LoadProxySettings
 * with ProxyType.HTTP and fills the controls. The radio buttons set the Enabled and UseRegistry
 * flags and enable or disable the fields. HandleUI controls both the test and save buttons.
 * Testing runs CheckProxySettings and reports the result in a message box through the main window.
 */
using SyviZa.Model;
using SyviZa.Tools;
using SyviZa.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyviZa.View
{
    public partial class ProxySettingsPage : Page
    {
        private MainWindow_VM _mainWindow_VM;
        private Proxy_VM _proxy_VM;

        public bool IsChanged { get; set; }

        public ProxySettingsPage(MainWindow_VM mainWindow_VM)
        {
            InitializeComponent();

            _mainWindow_VM = mainWindow_VM;

            // This is the same shared view model used by the IMAP page, so each page reloads its
            // own proxy type when it loads.
            _proxy_VM = Proxy_VM.Get();
            DataContext = _proxy_VM;

            DataObject.AddPastingHandler(tbxPort, this.PasteHandler);
        }

        private void SaveProxySettings_Click(object sender, RoutedEventArgs e)
        {
            _SaveProxySettings();
        }

        /// <summary>
        /// Saving does not write a protocol. It copies the server, port and credentials, persists
        /// them, clears IsChanged and disables the save button.
        /// </summary>
        private void _SaveProxySettings()
        {
            _proxy_VM.Server = tbxServer.Text;

            _proxy_VM.Port = tbxPort.Text;

            _proxy_VM.UserName = tbxUsername.Text;
            _proxy_VM.Password = passwordbox.Password;

            _proxy_VM.SaveProxySettings();

            IsChanged = false;
            btnSaveProxySettings.IsEnabled = false;
        }

        private void TestProxySettings_Click(object sender, RoutedEventArgs e)
        {
            // CheckProxySettings runs synchronously on the UI thread, and the wait cursor is shown
            // only for the length of that call.
            Cursor = Cursors.Wait;
            ProxyArgs proxyArgs = _proxy_VM.CheckProxySettings();
            Cursor = Cursors.Arrow;
            
            // Success needs a non-null result whose ErrorCode is 0. A null result falls into the
            // warning branch, where `?.` appends nothing after the localized prefix.
            if (proxyArgs != null && proxyArgs.ErrorCode == 0)
            {
                _mainWindow_VM.MainWindow.ShowMessage("Your HTTP proxy settings are valid.", "Test HTTP Settings", MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Information, MessageBoxDefaultButton.Button1, false, null);
            }
            else
            {
                _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgServerConnectionError_1"] + proxyArgs?.ErrorMsg, "Test HTTP Settings", MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false, null);
            }

        }

        private void HandleCheck(object sender, RoutedEventArgs e)
        {
            // This skips radio events that fire before the text box has been created.
            if (tbxServer != null)
            {
                if (rbtnNoProxy.IsChecked.GetValueOrDefault())
                {
                    _proxy_VM.Enabled = false;
                    _proxy_VM.UseRegistry = false;
                    tbxServer.IsEnabled = false;
                    tbxPort.IsEnabled = false;
                    tbxUsername.IsEnabled = false;
                    passwordbox.IsEnabled = false;
                }
                else if (rbtnUseProxy.IsChecked.GetValueOrDefault())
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
        /// Cancels a paste into the port box unless it carries a string that
        /// Validator.IsPositiveInteger accepts.
        /// </summary>
        private void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string paste = (string)e.DataObject.GetData(typeof(string));
                if (!Validator.IsPositiveInteger(paste))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void HandleUI()
        {
            // For a manual proxy, testing and saving both need a server that is not blank after
            // trimming. The other two options always enable both buttons.
            if (rbtnUseProxy.IsChecked.GetValueOrDefault())
            {
                btnCheckProxySettings.IsEnabled = tbxServer.Text.Trim() != "";
                btnSaveProxySettings.IsEnabled = tbxServer.Text.Trim() != "";
            }
            else
            {
                btnCheckProxySettings.IsEnabled = true;
                btnSaveProxySettings.IsEnabled = true;
            }

            IsChanged = true;
        }

        private void Handle_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Tab, Backspace and Space key-ups are marked handled so they stop routing, while the
            // page is still marked changed.
            if (e.Key == Key.Tab || e.Key == Key.Back || e.Key == Key.Space)
            {
                e.Handled = true;
            }
            HandleUI();
        }

        private void Handle_Click(object sender, RoutedEventArgs e)
        {
            HandleUI();
        }

        private void ProxySettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            IsChanged = false;

            _proxy_VM.LoadProxySettings(ProxyType.HTTP);
            // The three radio states come from the Enabled and UseRegistry flags, in the same way
            // as on the IMAP page.
            rbtnNoProxy.IsChecked = !_proxy_VM.Enabled;
            rbtnUseRegistry.IsChecked = _proxy_VM.UseRegistry;
            rbtnUseProxy.IsChecked = _proxy_VM.Enabled && !_proxy_VM.UseRegistry;
            tbxServer.Text = _proxy_VM.Server;
            // The port is converted with ToString before it is shown.
            tbxPort.Text = _proxy_VM.Port.ToString();
            tbxUsername.Text = _proxy_VM.UserName;
            passwordbox.Password = _proxy_VM.Password;

            // This registers the page as the selected page and adds it to the navigator. The
            // session list's open state is saved before the list is hidden, so it can be restored
            // when the page unloads.
            _mainWindow_VM.SetSelectedPage("ProxySettingsHttpPage");
            Navigator.Get().Add(this, _mainWindow_VM.SelectedSession, -1);

            _mainWindow_VM.SavSessionListIsOpen = _mainWindow_VM.SessionListIsOpen;
            _mainWindow_VM.ShowSessionList(false, true, false);

            FocusSelectedRadio();
        }

        private void FocusSelectedRadio()
        {
            // Focus goes to the first checked radio button in the order no proxy, registry,
            // manual. If none is checked, nothing is focused.
            RadioButton btn = rbtnNoProxy.IsChecked.GetValueOrDefault() ? rbtnNoProxy :
                            rbtnUseRegistry.IsChecked.GetValueOrDefault() ? rbtnUseRegistry :
                            rbtnUseProxy.IsChecked.GetValueOrDefault() ? rbtnUseProxy : null;

            if (btn == null)
            {
                return;
            }

            btn.Focus();
        }

        private void ProxySettingsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            btnSaveProxySettings.IsEnabled = false;
            // The HTTP proxy flag is true only for the manual-proxy option. The main window's
            // proxy section is then refreshed and the session list's earlier state restored.
            _mainWindow_VM.HasHttpProxy = rbtnUseProxy.IsChecked.GetValueOrDefault();
            _mainWindow_VM.Update_ProxySection();

            _mainWindow_VM.ShowSessionList(_mainWindow_VM.SavSessionListIsOpen, true, false);
        }

        /// <summary>
        /// If a manual proxy is enabled but the server box is empty, only UseRegistry is set on the
        /// view model. The radio buttons and Enabled are left unchanged.
        /// </summary>
        public void EnsureValidProxyConfiguration()
        {
            if (Proxy_VM.Get().Enabled && !Proxy_VM.Get().UseRegistry)
            {
                if (string.IsNullOrEmpty(tbxServer.Text))
                {
                    _proxy_VM.UseRegistry = true;
                }
            }
        }

        #region  --- Controls event -------------------------------

        private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects all of the text in the clicked TextBox.
            if (e.ClickCount == 3)
            {
                (sender as TextBox).SelectAll();
            }
        }

        private void TextboxPort_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys that Validator.IsCompatibleWithNumericKey rejects are swallowed before they
            // reach the port box.
            if (!Validator.IsCompatibleWithNumericKey(e.Key))
            {
                e.Handled = true;
            }
        }

        private void TextboxPort_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            HandleUI();
        }

        private void TextboxPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text is blocked unless Validator.IsPositiveInteger accepts it.
            e.Handled = !Validator.IsPositiveInteger(e.Text);
        }

        private void Passwordbox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The password is copied into the view model on every change, because PasswordBox does
            // not support binding its Password.
            _proxy_VM.Password = passwordbox.Password;
        }

        #endregion
    }
}
