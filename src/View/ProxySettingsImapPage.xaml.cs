/*
 * Lets the user view and edit the IMAP proxy settings held by the shared Proxy_VM instance.
 * Loading the page pulls the IMAP settings into the view model and copies them into the controls.
 * The radio buttons switch the view model between no proxy, registry proxy and manual proxy, and
 * enable or disable the input controls to match. Edits go through HandleUI, which marks the page
 * changed and decides whether saving is allowed. Saving copies the control values back into the
 * view model and persists them. Unloading reports the manual-proxy choice and the saved
 * session-list state back to the main window view model.
 */
using SyviZa.Model;
using SyviZa.Tools;
using SyviZa.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyviZa.View
{
    public partial class ProxySettingsImapPage : Page
    {
        private MainWindow_VM _mainWindow_VM;
        private Proxy_VM _proxy_VM;

        public bool IsChanged { get; set; }

        public ProxySettingsImapPage(MainWindow_VM mainWindow_VM)
        {
            InitializeComponent();

            _mainWindow_VM = mainWindow_VM;

            // Proxy_VM.Get() returns an instance that this page shares with the HTTP proxy page,
            // so LoadProxySettings in the Loaded handler must run before the controls are filled.
            _proxy_VM = Proxy_VM.Get();
            DataContext = _proxy_VM;

            // Both flags gate CmbxProtocol_SelectionChanged, so filling the combo box during
            // loading does not rewrite the port.
            _in_ProxySettingsPage_Loaded = false;
            _is_ProxySettingsPage_Loaded = false;

            // Pasting into the port box goes through PasteHandler, alongside the key-down and
            // text-input filters below.
            DataObject.AddPastingHandler(tbxPort, this.PasteHandler);
        }

        private void SaveProxySettingsImap_Click(object sender, RoutedEventArgs e)
        {
            _SaveProxySettingsImap();
        }

        /// <summary>
        /// The combo box must have a selection here, because its value is converted with ToString
        /// before SaveProxySettings runs. Saving clears IsChanged and disables the save button
        /// until HandleUI runs again.
        /// </summary>
        private void _SaveProxySettingsImap()
        {
            _proxy_VM.Server = tbxServer.Text;
            _proxy_VM.Port = tbxPort.Text;
            _proxy_VM.Protocol = cmbxProtocol.SelectedValue.ToString();
            _proxy_VM.UserName = tbxUsername.Text;
            _proxy_VM.Password = passwordbox.Password;

            _proxy_VM.SaveProxySettings();

            IsChanged = false;
            btnSaveProxySettings.IsEnabled = false;
        }

        private void HandleCheck(object sender, RoutedEventArgs e)
        {
            // The null check skips radio events that fire before the text box exists, for example
            // while InitializeComponent is still running.
            if (tbxServer != null)
            {
                if (rbtnNoProxy.IsChecked.GetValueOrDefault())
                {
                    _proxy_VM.Enabled = false;
                    _proxy_VM.UseRegistry = false;
                    tbxServer.IsEnabled = false;
                    tbxPort.IsEnabled = false;
                    cmbxProtocol.IsEnabled = false;
                    tbxUsername.IsEnabled = false;
                    passwordbox.IsEnabled = false;
                }
                else if (rbtnUseProxy.IsChecked.GetValueOrDefault())
                {
                    _proxy_VM.Enabled = true;
                    _proxy_VM.UseRegistry = false;
                    tbxServer.IsEnabled = true;
                    tbxPort.IsEnabled = true;
                    cmbxProtocol.IsEnabled = true;
                    tbxUsername.IsEnabled = true;
                    passwordbox.IsEnabled = true;
                    tbxServer.Focus();
                }
                else
                {
                    // The registry option leaves the proxy enabled but disables every manual
                    // field.
                    _proxy_VM.Enabled = true;
                    _proxy_VM.UseRegistry = true;
                    tbxServer.IsEnabled = false;
                    tbxPort.IsEnabled = false;
                    cmbxProtocol.IsEnabled = false;
                    tbxUsername.IsEnabled = false;
                    passwordbox.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// A paste is cancelled when it carries no string data, or when Validator.IsPositiveInteger
        /// rejects the text.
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
            if (rbtnUseProxy.IsChecked.GetValueOrDefault())
            {
                // For a manual proxy, saving needs a non-blank server and a protocol other than
                // "(None)". For example, a server of "  " trims to "" and disables the button. The
                // protocol is read from the view model, not from the combo box.
                btnSaveProxySettings.IsEnabled = tbxServer.Text.Trim() != "" && Proxy_VM.Get().Protocol != "(None)";
            }
            else
            {
                btnSaveProxySettings.IsEnabled = true;
            }

            // Any edit that reaches this method marks the page changed, even when saving stays
            // disabled.
            IsChanged = true;
        }

        private void Handle_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Marking Tab, Backspace and Space as handled stops their key-up from routing further,
            // but the page state is still updated.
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
            // This flag stays true while the controls are being filled, so selection changes
            // raised by setting the protocol are ignored.
            _in_ProxySettingsPage_Loaded = true;

            IsChanged = false;

            _proxy_VM.LoadProxySettings(ProxyType.IMAP);
            // The radio state is derived from the flags: Enabled false selects "no proxy",
            // UseRegistry true selects the registry option, and Enabled with UseRegistry false
            // selects the manual proxy.
            rbtnNoProxy.IsChecked = !_proxy_VM.Enabled;
            rbtnUseRegistry.IsChecked = _proxy_VM.UseRegistry;
            rbtnUseProxy.IsChecked = _proxy_VM.Enabled && !_proxy_VM.UseRegistry;
            tbxServer.Text = _proxy_VM.Server;
            tbxPort.Text = _proxy_VM.Port;
            cmbxProtocol.SelectedValue = _proxy_VM.Protocol;
            tbxUsername.Text = _proxy_VM.UserName;
            passwordbox.Password = _proxy_VM.Password;

            _mainWindow_VM.SetSelectedPage("ProxySettingsImapPage");
            Navigator.Get().Add(this, _mainWindow_VM.SelectedSession, -1);

            // The open state of the session list is stored before the list is hidden, so the
            // Unloaded handler can restore it.
            _mainWindow_VM.SavSessionListIsOpen = _mainWindow_VM.SessionListIsOpen;
            _mainWindow_VM.ShowSessionList(false, true, false);

            FocusSelectedRadio();

            // From this point on, protocol changes made by the user may adjust the port.
            _is_ProxySettingsPage_Loaded = true;
            _in_ProxySettingsPage_Loaded = false;
        }

        private void FocusSelectedRadio()
        {
            // The first checked radio button wins, in the order no proxy, registry, manual. If
            // none is checked, focus is left unchanged.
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
            // Only the manual-proxy choice counts as having an IMAP proxy. The registry option
            // reports false.
            _mainWindow_VM.HasImapProxy = rbtnUseProxy.IsChecked.GetValueOrDefault();
            _mainWindow_VM.Update_ProxySection();

            _mainWindow_VM.ShowSessionList(_mainWindow_VM.SavSessionListIsOpen, true, false);
        }

        /// <summary>
        /// If a manual proxy is selected but the server text is empty or the protocol is "(None)",
        /// the registry option is checked on the radio button.
        /// </summary>
        public void EnsureValidProxyConfiguration()
        {
            if (Proxy_VM.Get().Enabled && !Proxy_VM.Get().UseRegistry)
            {
                if (string.IsNullOrEmpty(tbxServer.Text) || Proxy_VM.Get().Protocol == "(None)")
                {
                    rbtnUseRegistry.IsChecked = true;
                }
            }
        }

        #region  --- Controls event -------------------------------

        private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects all of the text. The `as` cast yields null when the sender is
            // not a TextBox.
            if (e.ClickCount == 3)
            {
                (sender as TextBox).SelectAll();
            }
        }

        private void TextboxPort_PreviewKeyDown(object sender, KeyEventArgs e)
        {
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
            e.Handled = !Validator.IsPositiveInteger(e.Text);
        }

        private void Passwordbox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property, so it is copied into the view
            // model on each change instead of through binding.
            _proxy_VM.Password = passwordbox.Password;
        }

        private void CmbxProtocol_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // This records the protocol before a mouse selection, so SelectionChanged can compare
            // against it. Selections made without the mouse keep the last recorded value, which is
            // null until the first click.
            _savLocalProtocol = cmbxProtocol.SelectedValue?.ToString();
        }

        private void CmbxProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbxProtocol.SelectedValue != null && !_in_ProxySettingsPage_Loaded && _is_ProxySettingsPage_Loaded)
            {
                string tempLocalProtocol = cmbxProtocol.SelectedValue.ToString();

                // At most one of the two rules changes the port, because each rule requires a
                // different new protocol. For example, going from "Tunnel" with port "443" to
                // "SOCKS5" sets "1080". Going from "SOCKS4" with port "1080" to "Tunnel" sets
                // "443". A custom port such as "8080" is never replaced.
                if (tempLocalProtocol != _savLocalProtocol)
                {
                    if (_savLocalProtocol == "(None)" || _savLocalProtocol == "Tunnel")
                    {
                        if (tbxPort.Text == "" || tbxPort.Text == "0" || tbxPort.Text == "443")
                        {
                            if (tempLocalProtocol == "SOCKS4" || tempLocalProtocol == "SOCKS5")
                            {
                                tbxPort.Text = "1080";
                            }
                        }
                    }

                    if (_savLocalProtocol == "(None)" || _savLocalProtocol == "SOCKS4" || _savLocalProtocol == "SOCKS5")
                    {
                        if (tbxPort.Text == "" || tbxPort.Text == "0" || tbxPort.Text == "1080")
                        {
                            if (tempLocalProtocol == "Tunnel")
                            {
                                tbxPort.Text = "443";
                            }
                        }
                    }
                }

                HandleUI();
            }
        }

        #endregion


        #region  --- from .xaml.cs
        private bool _in_ProxySettingsPage_Loaded;
        private bool _is_ProxySettingsPage_Loaded;
        private string _savLocalProtocol;
        #endregion
    }
}
