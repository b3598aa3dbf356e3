using System.Windows;
using System.Collections.Generic;
using System;
using SyviZa.ViewModel;
using System.Windows.Controls;
using SyviZa.Tools;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Interop;
using System.Text.RegularExpressions;
using System.IO;

namespace SyviZa.View
{
	/// <summary>
	/// Interaction logic for IMAPEditor.xaml
	/// </summary>
	public partial class IMAPEditor : Window
	{
		private IMAPEditor_VM _iMAPEditor_VM;
		private SSL _selectedSourceSSL;
		private CancellationTokenSource _cancellationTokenSource;
		private Task<int> _oauthTask;
		private Process _externalProcess;
		public IMAPEditor(Window window, IMAPEditor_VM iMAPEditor_VM)
		{
			InitializeComponent();

			_iMAPEditor_VM = iMAPEditor_VM;
			DataContext = _iMAPEditor_VM;
			// Starts false; setting Text on the next line fires TextChanged, which runs validation
			// and recomputes it.
			_iMAPEditor_VM.IsValidEmailAddress = false;
			tbxSourceEmailAddress.Text = iMAPEditor_VM.EmailAddress;
			// Only non-empty passwords are copied, so PasswordChanged does not fire for nothing.
			if (iMAPEditor_VM.SecuredPassword != null && iMAPEditor_VM.SecuredPassword != "")
			{
				pwdSourceIMAPPassword.Password = iMAPEditor_VM.SecuredPassword;
			}
			Owner = window;
			ShowInTaskbar = false;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			IconHelper.RemoveIcon(this);
			IconHelper.RemoveMinMaxIcons(this);
			SyviZa.Tools.DarkModeHelper.InitCaptionDarkMode(this);
		}

		private void BtnOKContinue_Click(object sender, RoutedEventArgs e)
		{
			// The bindings use UpdateSourceTrigger=Explicit, so view-model values stay stale until
			// this push. It must come before SaveIMAPFile and before the OAuth launch reads
			// ServerHost and EmailAddress.
			UpdateBoundSources();
			// The password is passed directly because a PasswordBox has no binding.
			_iMAPEditor_VM.SaveIMAPFile(pwdSourceIMAPPassword.Password);
			_iMAPEditor_VM.CanceledByUser = false;
			// For OAuth2 the dialog stays open until the authenticator finishes. Every other mode
			// closes at once with exit code 1.
			if (_selectedSourceSSL == SSL.OAUTH2)
			{
                LaunchOAuthProcessAsync();
            }
			else
			{
				_ProcessResult(1);
			}
		}

        #region OAuth2
        /// <summary>
        /// Enables or disables the User Interface elements.
        /// </summary>
        /// <param name="isEnabled">True to enable the UI elements, false to disable them.</param>
        private void _SetUserInterfaceState(bool isEnabled)
		{
			Control[] elements = new Control[]
			{
				this.tbxSourceEmailAddress,
				this.tbxSourceIMAPUsername,
				this.pwdSourceIMAPPassword,
				this.tbxSourceIMAPserverName,
				this.tbxSourceIMAPPort,
				this.cmbSourceSSL,
				this.chbxLogIMAPCommunications,
				this.btnAutoComplete,
				this.btnOKContinue,
				this.lblSourceEmailAddress,
				this.lblSourceIMAPUsername,
				this.lblSourceIMAPPassword,
				this.lblSourceIMAPserverName,
				this.lblSourceIMAPPort,
				this.lblSourceSSL
			};
			foreach (var element in elements)
			{
				element.IsEnabled = isEnabled;
			}
		}

        /// <summary>
        /// Asynchronous method for launching the OAuth Authentication Process
        /// </summary>
        public async void LaunchOAuthProcessAsync()
        {
			_SetUserInterfaceState(false);
			//create main windows handle string representation
			string mainWindowHandle = "0";
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				// The main window handle, not this dialog's handle, is passed to the authenticator
				// as -clientHandle. Dispatcher.Invoke keeps the WindowInteropHelper call on the UI
				// thread.
				mainWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle.ToString();
			});

			// Create the CancellationTokenSource
			_cancellationTokenSource = new CancellationTokenSource();

			try
			{
				// Method to handle OAuth process in a separate thread
				_oauthTask = Task.Run(() => AddOAuth2Async(
					_iMAPEditor_VM.ServerHost,
					_iMAPEditor_VM.EmailAddress,
					mainWindowHandle,
					_cancellationTokenSource.Token));

				// Awaiting resumes on the UI thread, so _ProcessResult can set DialogResult. A
				// cancelled or failed task skips it, and the dialog stays open.
				int exitCode = await _oauthTask;
				_ProcessResult(exitCode);
			}
			catch (OperationCanceledException)
			{
				HandleOAuthCancellation();
			}
			catch (Exception ex)
			{
				HandleOAuthError(ex);
			}
			finally
			{
				
				// Runs on success, cancel and error alike. After success, DialogResult is already
				// set and the window is closing.
				_SetUserInterfaceState(true);
				_cancellationTokenSource?.Dispose();
				_cancellationTokenSource = null;
			}
		}

		/// <summary>
		/// Handles launch of the oauth executable, it calls the same executable as with command line
		/// </summary>
		/// <param name="serverHost"></param>
		/// <param name="email"></param>
		/// <param name="windowHandle"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		/// <exception cref="OperationCanceledException"></exception>
		private int AddOAuth2Async(string serverHost, string email, string windowHandle, CancellationToken cancellationToken)
		{
			//Create command line for OATH executable
			string args = "-local";
			args += " -imap";


			// Empty strings leave out the -email and -server switches. A null value is not empty,
			// so it still adds the switch, and QuoteArgumentValue turns it into "".
			if (email != "")
			{
				args += " -email:" + QuoteArgumentValue(email);
			}
			if (serverHost != "")
			{
				args += " -server:" + QuoteArgumentValue(serverHost);
			}

			// The token folder path is quoted but not cleaned like the values above.
			args += " -tokenFolder:\"" + App.OAuthTokensFolderPath + "\"" + " -clientHandle:" + windowHandle;

			args += " " + App.A4MAuthenticatorDisplayArg;

			// Launch the external process
			var startInfo = new ProcessStartInfo
			{
				CreateNoWindow = false,
				FileName = App.A4MAuthenticatorExeName,
				Arguments = args,
				UseShellExecute = false
			};

			_externalProcess = Process.Start(startInfo);

			try
			{
				// Wait for the process to complete or for cancellation
				while (!_externalProcess.HasExited)
				{
					// Polling in 100 ms steps is what lets cancellation take effect. A blocking
					// WaitForExit would ignore the token until the authenticator exits by itself.
					cancellationToken.ThrowIfCancellationRequested();
					_externalProcess.WaitForExit(100); // Allow responsiveness
				}

				_iMAPEditor_VM.ExitCode = _externalProcess.ExitCode;
				return _externalProcess.ExitCode;
			}
			catch (OperationCanceledException)
			{
				// The external process is killed here because cancelling the token only stops this
				// loop. The rethrow lets LaunchOAuthProcessAsync reach its cancellation branch.
				_externalProcess?.Kill();
				throw;
			}
		}

		/// <summary>
		/// Wraps a command line argument value in quotes so it stays a single argument
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static string QuoteArgumentValue(string value)
		{
			// Strips double quotes and backslashes instead of escaping them, so the value can
			// never close the surrounding quotes early or escape the closing one. Example: a"b\c
			// becomes "abc". Null becomes "".
			return "\"" + (value ?? "").Replace("\"", "").Replace("\\", "") + "\"";
		}

		/// <summary>
		/// Method to kill the A4MAuthenticator process when we press cancel button
		/// </summary>
		private void CancelOAuthProcess()
		{
			// Cancel is signalled before Kill, so the polling loop sees a cancelled token rather
			// than a normal exit with an exit code.
			_cancellationTokenSource?.Cancel();
			try
			{
				_externalProcess?.Kill();
			}
			catch (Exception)
			{
				// Ignored exception
			}
			finally
			{
				// The IMAP file was already written by SaveIMAPFile when OK was pressed, so
				// cancelling removes it. This runs even when no OAuth process was started.
				if (!string.IsNullOrEmpty(_iMAPEditor_VM.LastImapFilePath)) File.Delete(_iMAPEditor_VM.LastImapFilePath);//delete imap file 
			}
		}

		private void _ProcessResult(int exitCode)
		{
			_iMAPEditor_VM.ExitCode = exitCode;
			DialogResult = true;
		}


		private void HandleOAuthCancellation()
		{
		}

		private void HandleOAuthError(Exception ex)
		{
		}

        /// <summary>
        /// Event Handler for when the Cancel Button has been Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
			CancelOAuthProcess();
        }
        #endregion


        /// <summary>
        /// Handler for when the window is closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IMAPEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing with the authenticator still running kills it and deletes the saved file, as
			// Cancel does.
			if (_externalProcess != null && !_externalProcess.HasExited)
			{
				CancelOAuthProcess();
			}
		}

		/// <summary>
		/// Handling RegExp for checking if the string contains digits only
		/// </summary>
		private static readonly Regex _regex = new Regex("[^0-9]+"); //regex that matches disallowed text

		/// <summary>
		/// Handler for pressing Auto Complete button (gets configuration from email address)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnAutoComplete_Click(object sender, RoutedEventArgs e)
		{
			Cursor = Cursors.Wait;
			_iMAPEditor_VM.LoadImapConfig(tbxSourceEmailAddress.Text);
			tbxSourceIMAPUsername.Text = _iMAPEditor_VM.UserName;
			tbxSourceIMAPserverName.Text = _iMAPEditor_VM.ServerHost;
			tbxSourceIMAPPort.Text = _iMAPEditor_VM.ServerPort;
			if (string.IsNullOrEmpty(pwdSourceIMAPPassword.Password))
			{
				// With an empty password, the view model's UseOAuth2 decides the mode. A password
				// already entered always selects Auto.
				cmbSourceSSL.SelectedValue = _iMAPEditor_VM.UseOAuth2 ? SSL.OAUTH2.ToString() : SSL.Auto.ToString();
				if (cmbSourceSSL.SelectedValue.ToString() == SSL.Auto.ToString())
				{
					pwdSourceIMAPPassword.Focus();
				}
			}
			else
			{
				cmbSourceSSL.SelectedValue = SSL.Auto.ToString();
				pwdSourceIMAPPassword.Focus();
			}
			Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Handler for when the window is loaded
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void IMAPEditor_Loaded(object sender, RoutedEventArgs e)
		{
			if (_iMAPEditor_VM.EmailAddress != null)
			{
				//Put focus on tbxSourceEmailAddress with caret at the end:
				Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
				new Action(() => { tbxSourceEmailAddress.CaretIndex = _iMAPEditor_VM.EmailAddress.Length; tbxSourceEmailAddress.Focus(); }));
			}
		}

		/// <summary>
		/// Handler for when selection has been changed in the SSL combobox dialog
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CmbSourceSSL_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// When HasExpiryDate is set, picking a mode changes neither the stored mode, the
			// password state, the button text nor the port. The OK state is still recomputed.
			if (!_iMAPEditor_VM.HasExpiryDate && ((ComboBox)sender).SelectedItem != null)
			{
				KeyValuePair<SSL, string> sslStringPair = (KeyValuePair<SSL, string>)((ComboBox)sender).SelectedItem;
				_selectedSourceSSL = sslStringPair.Key;
				pwdSourceIMAPPassword.IsEnabled = _selectedSourceSSL != SSL.OAUTH2;
                // Change btnOKContinue text based on _selectedSourceSSL
                btnOKContinue.Content = _selectedSourceSSL == SSL.OAUTH2 ? "Continue" : "OK";
                // The port is changed only when empty or still at the other mode's default, so a
                // custom port is kept. Example: 993 becomes 143 when switching to None, but 1993
                // stays.
                if (_selectedSourceSSL == SSL.None && (tbxSourceIMAPPort.Text == "" || tbxSourceIMAPPort.Text == "993"))
				{
					tbxSourceIMAPPort.Text = "143";
				}
				else if
					((_selectedSourceSSL == SSL.SSL_TLS || _selectedSourceSSL == SSL.OAUTH2) && (tbxSourceIMAPPort.Text == "" || tbxSourceIMAPPort.Text == "143"))
				{
					tbxSourceIMAPPort.Text = "993";
				}
			}
			_iMAPEditor_VM.AreAllFieldsFilled = CheckIfAllFieldsAreFilled();
		}

		/// <summary>
		/// Handler for when the text of tbxSourceEmailAddress has been changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TbxSourceEmailAddress_TextChanged(object sender, TextChangedEventArgs e)
		{
			_iMAPEditor_VM.IsValidEmailAddress = Validator.IsValidEmailAddress(tbxSourceEmailAddress.Text);
			_iMAPEditor_VM.ShowEmailAddressError = !_iMAPEditor_VM.IsValidEmailAddress && !string.IsNullOrWhiteSpace(tbxSourceEmailAddress.Text);            
			_iMAPEditor_VM.AreAllFieldsFilled = CheckIfAllFieldsAreFilled();
        }

		/// <summary>
		/// Handler for when the text of any textbox has been changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CommonTextChanged(object sender, System.EventArgs e)
		{
			_iMAPEditor_VM.AreAllFieldsFilled = CheckIfAllFieldsAreFilled();
		}

		/// <summary>
		/// Method to check if all fields are filled with text required
		/// </summary>
		/// <returns>boolean with validation status</returns>
		private bool CheckIfAllFieldsAreFilled()
		{
			bool allFieldFilled = false;
			// The password and port are not required, because OAuth2 needs no password.
			if (_iMAPEditor_VM.IsValidEmailAddress &&
				!string.IsNullOrEmpty((tbxSourceIMAPUsername.Text)) &&
				!string.IsNullOrEmpty((tbxSourceIMAPserverName.Text)))
			{
				allFieldFilled = true;
			}
			return allFieldFilled;
		}

		/// <summary>
		/// Method that updates all UI editable elements bindings
		/// </summary>
		public void UpdateBoundSources()
		{
			tbxSourceEmailAddress.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			tbxSourceIMAPUsername.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			tbxSourceIMAPserverName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			tbxSourceIMAPPort.GetBindingExpression(TextBox.TextProperty).UpdateSource();
		}
	}
}
