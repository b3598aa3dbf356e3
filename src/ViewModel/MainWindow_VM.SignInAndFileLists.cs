/*
 * Runs an external authenticator helper to add or revalidate a mail account, then refreshes the
 * token lists from its result. It also keeps the session settings page's combo boxes for IMAP
 * files, fields files and OAuth tokens filtered by file extension, and deletes selected user files
 * and token files. The authenticator methods dim the main window, disable the settings page and
 * block until the child process exits; the new token path comes back through
 * TmpOAuthTokenFilePath, which is cleared before each start. Each change on disk is followed by
 * reloading an A4MFileManager dictionary, then reapplying the view filter, then fixing the
 * selection, and every combo box that pointed at a removed file is reset to index 0.
 */
using MVVM;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using System;
using System.Windows.Interop;
using MessageBox = System.Windows.Forms.MessageBox;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using WpfMessageBox = System.Windows.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using SyviZa.Interfaces;
using SyviZa.Tools;


namespace SyviZa.ViewModel
{
	public partial class MainWindow_VM : Base_VM, INavigatorObserver
	{
		#region A4MAuthenticator

		/// <summary>
		/// Starts the helper for the source or target side of the selected session. With revalidate
		/// set, the address taken from the current token file name is passed so the helper works on
		/// that account. After the helper exits, code 1 selects the returned token and rebuilds the
		/// source folder tree, any other nonzero code goes to DisplayErrorMessages, and 0 only
		/// restores the window.
		/// </summary>
		private void _AddEmailAddress(bool isSource, bool revalidate = false)
		{
			if (SelectedSession is null)
				return;

			var currentOAuthTokenFullFileName = isSource ? SelectedSession.SessionSettings.SourceOAuthTokenFullFileName : SelectedSession.SessionSettings.TargetOAuthTokenFullFileName;

			// avoid going through A4MAuthenticator when the only reason to do so is to revalidate existing authentication
			if (revalidate && currentOAuthTokenFullFileName == "(None)")
				return;

			// Checked before the window is dimmed, so this early return leaves the UI as it was.
			// The message is the executable name placed between two localized halves.
			if (File.Exists(App.A4MAuthenticatorExeName) == false)
			{
				var message = App.Localized["msgReinstallApplication_MissingFile_1B"] ?? "";
				message += App.A4MAuthenticatorExeName;
				message += App.Localized["msgReinstallApplication_MissingFile_2B"];
				MainWindow.ShowMessage(message, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
				return;
			}

			// These gates read SourceMailFormat for both sides, whichever value isSource has.
			if (SelectedSession.SessionSettings.SourceMailFormat == MailFormat.Gmail)
			{
				// The client ID and secret are only required when GoogleCredentials is false;
				// either one blank or whitespace stops the method.
				if (SyviZaSettings_VM.Get().GoogleCredentials == false)
				{
					if (String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientID) || String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientSecret))
					{
						MainWindow.ShowMessage(App.Localized["msgGoogleAPICredentialsMissing"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
						return;
					}
				}

				if (SelectedSession.CheckIfSourceMailFormatIsValidAndShowErrors() == false)
					return;
			}
			else if (SelectedSession.SessionSettings.SourceMailFormat == MailFormat.Microsoft365)
			{
				if (SelectedSession.CheckIfSourceMailFormatIsValidAndShowErrors() == false)
					return;
			}

			// The window is dimmed and the page disabled before the blocking wait. DoEvents lets
			// WPF draw that state, because the UI thread cannot render again until the helper
			// exits.
			MainWindow.Opacity = 0.5;
			SessionSettingsPage.IsEnabled = false;
			App.DoEvents();

			// The service argument follows the side being added. For example, a Gmail target gives
			// "-local -service:Google", and any format other than Gmail or Microsoft365 gives
			// "-local" with no service.
			var mailFormat = isSource ? SelectedSession.SessionSettings.SourceMailFormat : SelectedSession.SessionSettings.TargetMailFormat;

			string args;
			switch (mailFormat)
			{
				case MailFormat.Gmail:
					args = "-local -service:Google";
					break;
				case MailFormat.Microsoft365:
					args = "-local -service:Microsoft";
					break;
				default:
					args = "-local";
					break;
			}

			// Revalidation adds an address only when the token file still exists and its name
			// without extension is a valid address. Otherwise the helper starts without -email, as
			// if a new account were being added.
			if (revalidate)
			{
				// Built by joining with the separator character. Elsewhere in this class the same
				// folder is joined with Path.Combine.
				var fullFilePath = App.OAuthTokensFolderPath + Path.DirectorySeparatorChar + currentOAuthTokenFullFileName;
				if (File.Exists(fullFilePath))
				{
					var emailAddress = A4MFileManager.ExtractA4MFileNameWithoutExtension(currentOAuthTokenFullFileName);
					if (Validator.IsValidEmailAddress(emailAddress))
					{
						args += " -email:" + emailAddress + " -keepvisible";
					}
				}
			}

			if (A4MLicense.IsEnterpriseEdition)
			{
				args += " -rw";
			}

			// The main window's handle goes to the helper as -clientHandle, so the helper's
			// WM_COPYDATA reply reaches the window that sets TmpOAuthTokenFilePath.
			var hwndSource = new WindowInteropHelper(System.Windows.Application.Current?.MainWindow).Handle;
			// The token folder is wrapped in quotes so that a path containing spaces reaches the
			// helper as a single argument.
			args += " -tokenFolder:\"" + App.OAuthTokensFolderPath + "\"" + " -clientHandle:" + hwndSource.ToString();

			args += " " + App.A4MAuthenticatorDisplayArg;

			// With UseShellExecute false, the executable is started directly, and the started
			// process object is kept so WaitForExit and ExitCode can be used.
			var processStartInfo = new System.Diagnostics.ProcessStartInfo
			{
				CreateNoWindow = false,
				FileName = App.A4MAuthenticatorExeName,
				Arguments = args,
				UseShellExecute = false
			};

			// Cleared before each start; the main window sets it from the helper's WM_COPYDATA reply.
			TmpOAuthTokenFilePath = null;
			try
			{
				// This blocks the UI thread until the helper closes. The window was dimmed and the
				// settings page disabled beforehand, so the user can't change the session while
				// waiting. If the start fails, the window is restored and the method returns
				// without reading an exit code.
				ProcessA4MAuthenticator = System.Diagnostics.Process.Start(processStartInfo);
				ProcessA4MAuthenticator.WaitForExit();
			}
			catch (Win32Exception)
			{
				ProcessA4MAuthenticator = null;
				SessionSettingsPage.IsEnabled = true;
				MainWindow.Opacity = 1.0;
				return;
			}

			// The page is re-enabled on every path once the helper has exited, while the opacity
			// is restored only at the end of the method.
			SessionSettingsPage.IsEnabled = true;

			// The exit code is read while the process reference is still held; the shared field is
			// then cleared so it does not point at a finished process.
			var exitCode = ProcessA4MAuthenticator.ExitCode;
			ProcessA4MAuthenticator = null;

			if (exitCode != 0)
			{
				if (exitCode == 1)
				{
					// The main window sets TmpOAuthTokenFilePath from the helper's reply. When it is
					// null, the source tree is still rebuilt but no list item gets selected.
					if (TmpOAuthTokenFilePath != null)
					{
						UpdateUI_OAuthTokens(Path.GetFileName(TmpOAuthTokenFilePath), isSource);
					}

					// we need to reload the source folder tree since new authentication may provide access to a different set of mailboxes/folders.
					SelectedSession.CloseSourceFolderTreeConsole(ClosingMode.BackgroundQuit);
					SelectedSession.ResetSourceFolderTree(false);
					if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
					{
						SelectedSession.BuildSourceFolderTree();
					}
				}
				else
				{
					DisplayErrorMessages(exitCode);
				}
			}
			MainWindow.Opacity = 1.0;
		}

		/// <summary>
		/// Follows the same launch-and-wait sequence as _AddEmailAddress, with these differences.
		/// The service comes from isGoogleAccount rather than the session format, and there is no
		/// revalidation or Microsoft365 format check. On exit code 1 the token is stored in the
		/// Google or Microsoft V6 file name setting, and the source folder tree is not rebuilt.
		/// </summary>
		public void AddV6EmailAddress(bool isGoogleAccount)
		{
			if (SelectedSession is null)
				return;

			if (File.Exists(App.A4MAuthenticatorExeName) == false)
			{
				var message = App.Localized["msgReinstallApplication_MissingFile_1B"] ?? "";
				message += App.A4MAuthenticatorExeName;
				message += App.Localized["msgReinstallApplication_MissingFile_2B"];
				MainWindow.ShowMessage(message, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
				return;
			}

			// As in _AddEmailAddress, the credential and format checks apply only when the source
			// format is Gmail, whatever isGoogleAccount says.
			if (SelectedSession.SessionSettings.SourceMailFormat == MailFormat.Gmail)
			{
				if (SyviZaSettings_VM.Get().GoogleCredentials == false)
				{
					if (String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientID) || String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientSecret))
					{
						MainWindow.ShowMessage(App.Localized["msgGoogleAPICredentialsMissing"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
						return;
					}
				}

				if (SelectedSession.CheckIfSourceMailFormatIsValidAndShowErrors() == false)
					return;
			}

			MainWindow.Opacity = 0.5;
			SessionSettingsPage.IsEnabled = false;
			App.DoEvents();
			string args;
			// This default is always replaced by one of the two branches below.
			args = "-local";

			if (isGoogleAccount)
			{
				args = "-local -service:Google";
			}
			else
			{
				args = "-local -service:Microsoft";
			}

			if (A4MLicense.IsEnterpriseEdition)
			{
				args += " -rw";
			}

			var hwndSource = new WindowInteropHelper(System.Windows.Application.Current?.MainWindow).Handle;
			args += " -tokenFolder:\"" + App.OAuthTokensFolderPath + "\"" + " -clientHandle:" + hwndSource.ToString();

			args += " " + App.A4MAuthenticatorDisplayArg;

			var processStartInfo = new System.Diagnostics.ProcessStartInfo
			{
				CreateNoWindow = false,
				FileName = App.A4MAuthenticatorExeName,
				Arguments = args,
				UseShellExecute = false
			};

			// Cleared so that a path left over from an earlier run cannot be selected when this
			// helper sends no reply.
			TmpOAuthTokenFilePath = null;
			try
			{
				ProcessA4MAuthenticator = System.Diagnostics.Process.Start(processStartInfo);
				ProcessA4MAuthenticator.WaitForExit();
			}
			catch (Win32Exception)
			{
				ProcessA4MAuthenticator = null;
				SessionSettingsPage.IsEnabled = true;
				MainWindow.Opacity = 1.0;
				return;
			}

			SessionSettingsPage.IsEnabled = true;

			var exitCode = ProcessA4MAuthenticator.ExitCode;
			ProcessA4MAuthenticator = null;

			if (exitCode != 0)
			{
				if (exitCode == 1)
				{
					if (TmpOAuthTokenFilePath != null)
					{
						ReloadOAuthTokenListsAndSelect(Path.GetFileName(TmpOAuthTokenFilePath), isGoogleAccount);
					}
				}
				else
				{
					DisplayErrorMessages(exitCode);
				}
			}
			MainWindow.Opacity = 1.0;
		}
		#endregion A4MAuthenticator

		#region IMAP token functions

		/// <summary>
		/// Switches the chosen side to IMAP and selects ImapFullFileName after both IMAP
		/// dictionaries are reloaded and refiltered. The other side's file name is captured first
		/// and then written back with a change notification, so that side's combo box keeps its
		/// selection after its items are rebuilt.
		/// </summary>
		public void UpdateUI_ImapFiles(string ImapFullFileName, bool isSource)
		{
			var currentSourceImapFileName = SelectedSession.SessionSettings.SourceImapFullFileName;
			var currentTargetImapFileName = SelectedSession.SessionSettings.TargetImapFullFileName;

			if (isSource)
			{
				SelectedSession.SessionSettings.SourceMailFormat = MailFormat.IMAP;
				A4MFileManager.LoadSourceImapFileDictionary();
				A4MFileManager.LoadTargetImapFileDictionary();
				RefreshSourceImapFiles();
				RefreshTargetImapFiles();
				SelectedSession.SessionSettings.SourceImapFullFileName = ImapFullFileName;
				SelectedSession.SessionSettings.TargetImapFullFileName = currentTargetImapFileName;
				SelectedSession.SessionSettings.Notify_TargetImapFullFileName();
			}
			else
			{
				SelectedSession.SessionSettings.TargetMailFormat = MailFormat.IMAP;
				A4MFileManager.LoadSourceImapFileDictionary();
				A4MFileManager.LoadTargetImapFileDictionary();
				RefreshSourceImapFiles();
				RefreshTargetImapFiles();
				SelectedSession.SessionSettings.TargetImapFullFileName = ImapFullFileName;
				SelectedSession.SessionSettings.SourceImapFullFileName = currentSourceImapFileName;
				SelectedSession.SessionSettings.Notify_SourceImapFullFileName();
			}
		}

		/// <summary>
		/// Filters the default collection view behind the side's IMAP combo box. It keeps "(None)"
		/// and any key that contains ImapIniExt; the match is Contains, so the extension may appear
		/// anywhere in the name. Nothing happens before the settings page exists or when the items
		/// source has no view.
		/// </summary>
		public void RefreshImapFiles(bool isSource)
		{
			if (SessionSettingsPage == null)
				return;

			var cbxImapAddress = (isSource == true ? SessionSettingsPage.cbxSourceImapAddress : SessionSettingsPage.cbxTargetImapAddress);

			var view = (CollectionView)CollectionViewSource.GetDefaultView(cbxImapAddress.ItemsSource);
			if (view == null)
				return;

			var extension = App.ImapIniExt;
			view.Filter = (o) =>
			{
				if (o is KeyValuePair<string, string> item)
				{
					return (item.Key == "(None)" || item.Key.Contains(extension));
				}

				return false;
			};

			view.Refresh();
		}

		public void RefreshSourceImapFiles()
		{
			RefreshImapFiles(true);
		}

		public void RefreshTargetImapFiles()
		{
			RefreshImapFiles(false);
		}

		#endregion IMAP token functions

		#region fields file functions
		/// <summary>
		/// The dictionary is loaded for the current target format and filtered before the name is
		/// assigned, so the new file is already in the list when the binding looks for it.
		/// </summary>
		public void UpdateUI_FieldsFiles(string fieldsFileFullName)
		{
			A4MFileManager.LoadFieldsFileDictionary(SelectedSession.SessionSettings.TargetMailFormat);
			RefreshTargetFieldsFiles();
			SelectedSession.SessionSettings.FieldsFileFullName = fieldsFileFullName;
		}

		public void RefreshTargetFieldsFiles()
		{
			if (SessionSettingsPage == null)
				return;

			// Null when there is no selected session or it has no settings, in which case the
			// filter is left as it was.
			var mailFormat = SelectedSession?.SessionSettings?.TargetMailFormat;
			if (mailFormat == null)
				return;

			// A null extension means this format has no fields files, and the current filter is
			// kept.
			var extension = A4MFileManager.GetA4MFieldsFileExt(mailFormat.Value);
			if (extension == null)
				return;

			var view = (CollectionView)CollectionViewSource.GetDefaultView(SessionSettingsPage.cmbxTargetFieldsFileName.ItemsSource);
			if (view == null)
				return;

			view.Filter = (o) =>
			{
				if (o is KeyValuePair<string, string> item)
				{
					return (item.Key == "(None)" || item.Key.Contains(extension));
				}

				return false;
			};

			view.Refresh();
		}
		#endregion fields file functions

		#region script file functions
		/// <summary>
		/// Finds the selected file's name and folder from its type: scripts are in the user scripts
		/// folder, fields files in the fields subfolder of the user templates folder, search lists
		/// and tokenization files in their own folders. The file is not erased; it is renamed to a
		/// .bak backup, its dictionary is reloaded and its combo box is set to index 0.
		/// </summary>
		public void DeleteA4MFile(A4MFileManager.A4MFileType a4MFileType, bool showMessage = true)
		{
			string fullName = null;
			string filePath = null;

			if (a4MFileType == A4MFileManager.A4MFileType.ModifierScript)
			{
				fullName = SelectedSession.SessionSettings.ModifierScriptFullName;
				filePath = Path.Combine(App.UserScriptsFolderPath, fullName);
			}
			else if (a4MFileType == A4MFileManager.A4MFileType.FilterScript)
			{
				fullName = SelectedSession.SessionSettings.ScriptFileFullName;
				filePath = Path.Combine(App.UserScriptsFolderPath, fullName);
			}
			else if (a4MFileType == A4MFileManager.A4MFileType.FieldsFile)
			{
				fullName = SelectedSession.SessionSettings.FieldsFileFullName;
				filePath = Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName, fullName);
			}
			else if (a4MFileType == A4MFileManager.A4MFileType.SearchListFile)
			{
				fullName = SelectedSession.SessionSettings.SearchListFile;
				filePath = Path.Combine(App.SearchListsFolderPath, fullName);
			}
			else if (a4MFileType == A4MFileManager.A4MFileType.TokenizationFile)
			{
				fullName = ProjectSettings_VM.Get().TokenizationFile;
				filePath = Path.Combine(App.TokenizationFolderPath, fullName);
			}

			// fullName stays null only for a type that none of the branches above handles, and
			// then nothing is done.
			if (fullName != null)
			{
				if (File.Exists(filePath))
				{
					if(showMessage)
					{
						var fileName = A4MFileManager.ExtractA4MFileNameWithoutExtension(fullName);
						var message = App.Localized["qstRemoveItem_Part_1"] + fileName + App.Localized["qstRemoveItem_Part_2"];
						// The dialog defaults to its second button, so pressing Enter answers No
						// and keeps the file.
						if (MainWindow.ShowMessage(message, "Remove", MessageBoxDlgButtons.YesNo, SystemIcons.Warning, MessageBoxDefaultButton.Button2) == MessageBoxDlgResult.No)
								return;
					}

					// ChangeExtension replaces only the last extension, so "name.ext" becomes
					// "name.bak". Deleting an earlier backup first is needed because File.Move
					// fails when the destination exists; File.Delete does nothing when the path is
					// missing.
					var backupPath = Path.ChangeExtension(filePath, ".bak");
					File.Delete(backupPath);
					File.Move(filePath, backupPath);

					// The dictionary is reloaded before the combo box is reset to index 0, so the
					// removed entry has already left the list when the first entry is selected.
					if (a4MFileType == A4MFileManager.A4MFileType.ModifierScript)
					{
						A4MFileManager.LoadModifierScriptDictionary();
						SessionSettingsPage.cmbxModifierScript.SelectedIndex = 0;
					}
					else if (a4MFileType == A4MFileManager.A4MFileType.FilterScript)
					{
						A4MFileManager.LoadFilterScriptDictionary();
						SessionSettingsPage.cmbxFilterScript.SelectedIndex = 0;
					}
					else if (a4MFileType == A4MFileManager.A4MFileType.FieldsFile)
					{
						A4MFileManager.LoadFieldsFileDictionary(SelectedSession.SessionSettings.TargetMailFormat);
						RefreshTargetFieldsFiles();
						SessionSettingsPage.cmbxTargetFieldsFileName.SelectedIndex = 0;
					}
					else if (a4MFileType == A4MFileManager.A4MFileType.SearchListFile)
					{
						A4MFileManager.LoadSearchListFileDictionary();
						SessionSettingsPage.cmbxSearchList.SelectedIndex = 0;
					}
					else if (a4MFileType == A4MFileManager.A4MFileType.TokenizationFile)
					{
						A4MFileManager.LoadTokenizationFileDictionary();
						ProjectSettingsPage.cmbxWordList.SelectedIndex = 0;
					}
				}
				else if ((a4MFileType == A4MFileManager.A4MFileType.ModifierScript && SessionSettingsPage.cmbxModifierScript.SelectedIndex != 0) || 
					(a4MFileType == A4MFileManager.A4MFileType.FilterScript && SessionSettingsPage.cmbxFilterScript.SelectedIndex != 0))
				{
					MainWindow.ShowMessage("This is an installed file and cannot be removed.", App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Information);
				}
			}
		}
		#endregion script file functions

		#region IMAP token file functions
		/// <summary>
		/// Deletes the selected IMAP file for one side after an optional confirmation, then reloads
		/// both IMAP lists. The chosen side is reset to index 0, and the other side is reset too if
		/// it named the same file. The OAuth token paired with the IMAP file is then removed
		/// through _DeleteOAuthTokenFile.
		/// </summary>
		public void DeleteIMAPTokenFile(bool isSource, bool showMessage = true)
		{
			var selectedImapFileName = isSource ? SelectedSession.SessionSettings.SourceImapFullFileName : SelectedSession.SessionSettings.TargetImapFullFileName;
			var filePath = string.Format("{0}{1}{2}", App.ImapFilesFolderPath, Path.DirectorySeparatorChar, selectedImapFileName);
			if (File.Exists(filePath))
			{
				if (showMessage)
				{
					var fileName = A4MFileManager.ExtractA4MFileNameWithoutExtension(selectedImapFileName);
					var message = App.Localized["qstRemoveItem_Part_1"] + fileName + App.Localized["qstRemoveItem_Part_2"];
					if (MainWindow.ShowMessage(message, "Remove", MessageBoxDlgButtons.YesNo, SystemIcons.Warning, MessageBoxDefaultButton.Button2) == MessageBoxDlgResult.No)
						return;
				}

				// Set before the delete is attempted, and it stays set even if the delete then
				// fails.
				SelectedSession.StopBuildSourceTree = true;

				try
				{
					// Checked again because the file can disappear while the confirmation is open.
					// In that case a not-found message is shown and the lists are still refreshed
					// below.
					if (File.Exists(filePath))
					{
						File.Delete(filePath);
					}
					else
					{
						MainWindow.ShowMessage(App.Localized["msgFileNotFound"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
					}
				}
				catch (IOException exception)
				{
					// Both failure cases return before any list or selection changes, so the UI
					// still shows the file that could not be removed.
					MainWindow.ShowMessage(App.Localized["msgErrorDuringSuppression"] + exception.Message, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
					return;
				}
				catch (UnauthorizedAccessException exception)
				{
					MainWindow.ShowMessage(App.Localized["msgAccessDenied"] + exception.Message, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
					return;
				}

				if (isSource)
				{
					// Captured before the reload so it can be compared with the removed name
					// afterwards.
					var targetImapFullFileName = SelectedSession.SessionSettings.TargetImapFullFileName;

					// notify observers that the token file binded to source address has changed
					A4MFileManager.LoadSourceImapFileDictionary();
					A4MFileManager.LoadTargetImapFileDictionary();
					RefreshSourceImapFiles();
					RefreshTargetImapFiles();

					SessionSettingsPage.cbxSourceImapAddress.SelectedIndex = 0;

					if (targetImapFullFileName == selectedImapFileName)
					{
						SessionSettingsPage.cbxTargetImapAddress.SelectedIndex = 0;
					}

					SelectedSession.SessionSettings.Notify_TargetImapFullFileName();
				}
				else
				{
					var sourceImapFullFileName = SelectedSession.SessionSettings.SourceImapFullFileName;

					// notify observers that the token file binded to mail address has changed
					A4MFileManager.LoadSourceImapFileDictionary();
					A4MFileManager.LoadTargetImapFileDictionary();
					RefreshSourceImapFiles();
					RefreshTargetImapFiles();

					SessionSettingsPage.cbxTargetImapAddress.SelectedIndex = 0;

					if (sourceImapFullFileName == selectedImapFileName)
					{
						SessionSettingsPage.cbxSourceImapAddress.SelectedIndex = 0;
					}

					SelectedSession.SessionSettings.Notify_SourceImapFullFileName();
				}

				// The paired token name is made by replacing ImapIniExt with
				// IMAPOAuthTokenFileExt; Replace changes every occurrence in the name, not just
				// the trailing one.
				var OAuthTokenfullFileName = selectedImapFileName.Replace(App.ImapIniExt, A4MFileManager.IMAPOAuthTokenFileExt);
				var OAuthTokenFilePath = Path.Combine(App.OAuthTokensFolderPath, OAuthTokenfullFileName);
				_DeleteOAuthTokenFile(isSource, OAuthTokenFilePath, OAuthTokenfullFileName);
			}
		}

		/// <summary>
		/// Removes an OAuth token file without asking and silently returns if the delete fails. On
		/// success it reloads the V6 and OAuth lists and resets each combo box that pointed at the
		/// removed name. The chosen side is always reset, and the other side only when it held the
		/// same name.
		/// </summary>
		private void _DeleteOAuthTokenFile(bool isSource, string OAuthTokenFilePath, string OAuthTokenFullFileName)
		{
			if (File.Exists(OAuthTokenFilePath))
			{
				SelectedSession.StopBuildSourceTree = true;
				try
				{
					File.Delete(OAuthTokenFilePath);
				}
				catch (IOException)
				{
					return;
				}
				catch (UnauthorizedAccessException)
				{
					return;
				}

				// The V6 names are read before the dictionaries are reloaded, so the comparisons
				// below use the selection that was in place when the file was removed.
				var currentSourceMicrosoftV6FileName = SelectedSession.SessionSettings.SourceMicrosoftV6FileName;
				var currentSourceGoogleV6FileName = SelectedSession.SessionSettings.SourceGoogleV6FileName;

				if (isSource)
				{
					// Captured before ReloadTargetOAuthTokens, which would already have changed a
					// missing name to "(None)". A comparison made after the reload could then
					// never match.
					var targetOAuthTokenFullFileName = SelectedSession.SessionSettings.TargetOAuthTokenFullFileName;

					// notify observers that the token file binded to source address has changed
					A4MFileManager.LoadMicrosoftV6Dictionary();
					A4MFileManager.LoadGoogleV6Dictionary();
					ReloadSourceOAuthTokens();
					ReloadTargetOAuthTokens();

					SessionSettingsPage.cbxSourceMailAddress.SelectedIndex = 0;

					if (targetOAuthTokenFullFileName == OAuthTokenFullFileName)
					{
						SessionSettingsPage.cbxTargetMailAddress.SelectedIndex = 0;
					}

					if (currentSourceMicrosoftV6FileName == OAuthTokenFullFileName)
					{
						SessionSettingsPage.cbxSourceMicrosoftV6.SelectedIndex = 0;
					}

					if (currentSourceGoogleV6FileName == OAuthTokenFullFileName)
					{
						SessionSettingsPage.cbxSourceGoogleV6.SelectedIndex = 0;
					}
				}
				else
				{
					var sourceOAuthTokenFullFileName = SelectedSession.SessionSettings.SourceOAuthTokenFullFileName;

					// notify observers that the token file binded to mail address has changed
					A4MFileManager.LoadMicrosoftV6Dictionary();
					A4MFileManager.LoadGoogleV6Dictionary();
					ReloadSourceOAuthTokens();
					ReloadTargetOAuthTokens();

					if (sourceOAuthTokenFullFileName == OAuthTokenFullFileName)
					{
						SessionSettingsPage.cbxSourceMailAddress.SelectedIndex = 0;
					}

					SessionSettingsPage.cbxTargetMailAddress.SelectedIndex = 0;

					if (currentSourceMicrosoftV6FileName == OAuthTokenFullFileName)
					{
						SessionSettingsPage.cbxSourceMicrosoftV6.SelectedIndex = 0;
					}

					if (currentSourceGoogleV6FileName == OAuthTokenFullFileName)
					{
						SessionSettingsPage.cbxSourceGoogleV6.SelectedIndex = 0;
					}
				}
			}
		}
		#endregion // IMAP token file functions

		#region OAuth token functions
		/// <summary>
		/// Sets the side's mail format from the token file's extension; a name that matches neither
		/// extension leaves the format unchanged. Both lists are reloaded after the format change
		/// because their filters depend on the format. For the source side, the new name is
		/// assigned only after the reload, since ReloadSourceOAuthTokens would change a name
		/// missing from its dictionary to "(None)".
		/// </summary>
		public void UpdateUI_OAuthTokens(string OAuthTokenFullFileName, bool isSource)
		{
			var currentSourceMailAddressFileName = SelectedSession.SessionSettings.SourceOAuthTokenFullFileName;
			var currentTargetMailAddressFileName = SelectedSession.SessionSettings.TargetOAuthTokenFullFileName;

			if (isSource)
			{
				if (OAuthTokenFullFileName.EndsWith(A4MFileManager.GoogleOAuthTokenFileExt))
				{
					SelectedSession.SessionSettings.SourceMailFormat = MailFormat.Gmail;
				}
				else if (OAuthTokenFullFileName.EndsWith(A4MFileManager.MicrosoftOAuthTokenFileExt))
				{
					SelectedSession.SessionSettings.SourceMailFormat = MailFormat.Microsoft365;
				}
				ReloadSourceOAuthTokens();
				ReloadTargetOAuthTokens();

				SelectedSession.SessionSettings.SourceOAuthTokenFullFileName = OAuthTokenFullFileName;
				// The other side's name was read before the reload. When it was "(None)", that
				// combo box is set to index 0 explicitly so its selection is not left empty after
				// its items change.
				if (currentTargetMailAddressFileName == "(None)")
				{
					SessionSettingsPage.cbxTargetMailAddress.SelectedIndex = 0;
				}
			}
			else
			{
				if (OAuthTokenFullFileName.EndsWith(A4MFileManager.GoogleOAuthTokenFileExt))
				{
					SelectedSession.SessionSettings.TargetMailFormat = MailFormat.Gmail;
				}
				else if (OAuthTokenFullFileName.EndsWith(A4MFileManager.MicrosoftOAuthTokenFileExt))
				{
					SelectedSession.SessionSettings.TargetMailFormat = MailFormat.Microsoft365;
				}

				ReloadSourceOAuthTokens();
				ReloadTargetOAuthTokens();

				if (currentSourceMailAddressFileName == "(None)")
				{
					SessionSettingsPage.cbxSourceMailAddress.SelectedIndex = 0;
				}
				SelectedSession.SessionSettings.TargetOAuthTokenFullFileName = OAuthTokenFullFileName;
			}
		}

		/// <summary>
		/// Filters the side's mail-address combo box so it shows only "(None)" and tokens whose key
		/// contains the extension for that side's format. For IMAP and other formats the extension
		/// is empty, and the existing filter is left in place.
		/// </summary>
		private void RefreshOAuthTokens(bool isSource)
		{
			if (SessionSettingsPage == null)
				return;

			var mail_format = isSource ? SelectedSession?.SessionSettings?.SourceMailFormat : SelectedSession?.SessionSettings?.TargetMailFormat;
			if (mail_format == null)
				return;

			var extension = _GetOAuthExtension(mail_format.Value);
			if (string.IsNullOrEmpty(extension))
				return;

			var cbxMailAddress = (isSource == true ? SessionSettingsPage.cbxSourceMailAddress : SessionSettingsPage.cbxTargetMailAddress);

			var view = (CollectionView)CollectionViewSource.GetDefaultView(cbxMailAddress.ItemsSource);
			if (view == null)
				return;

			view.Filter = (o) =>
			{
				if (o is KeyValuePair<string, string> item)
				{
					return (item.Key == "(None)" || item.Key.Contains(extension));
				}

				return false;
			};

			view.Refresh();
		}

		private string _GetOAuthExtension(MailFormat mailFormat)
		{
			switch (mailFormat)
			{
				case MailFormat.Gmail:
					return A4MFileManager.GoogleOAuthTokenFileExt;
				case MailFormat.Microsoft365:
					return A4MFileManager.MicrosoftOAuthTokenFileExt;
				default:
					return String.Empty;
			}
		}

		public void RefreshSourceOAuthTokens()
		{
			RefreshOAuthTokens(isSource: true);
		}

		public void RefreshTargetOAuthTokens()
		{
			RefreshOAuthTokens(isSource: false);
		}

		/// <summary>
		/// Loads the dictionary and reapplies the filter, then clears a stale selection. For
		/// example, if the setting names a token that is no longer in the dictionary, it becomes
		/// "(None)"; empty and "(None)" values are left as they are.
		/// </summary>
		public void ReloadSourceOAuthTokens()
		{
			A4MFileManager.LoadSourceOAuthTokenDictionary();
			RefreshSourceOAuthTokens();

			if (SelectedSession != null)
			{
				var sourceOAuthTokenFullFileName = SelectedSession.SessionSettings.SourceOAuthTokenFullFileName;
				if (!String.IsNullOrEmpty(sourceOAuthTokenFullFileName) &&
					sourceOAuthTokenFullFileName != "(None)" &&
					!A4MFileManager.SourceOAuthTokenFileDictionary.ContainsKey(sourceOAuthTokenFullFileName))
				{
					SelectedSession.SessionSettings.SourceOAuthTokenFullFileName = "(None)";
				}
			}
		}

		public void ReloadTargetOAuthTokens()
		{
			A4MFileManager.LoadTargetOAuthTokenDictionary();
			RefreshTargetOAuthTokens();

			if (SelectedSession != null)
			{
				var targetOAuthTokenFullFileName = SelectedSession.SessionSettings.TargetOAuthTokenFullFileName;
				if (!String.IsNullOrEmpty(targetOAuthTokenFullFileName) &&
					targetOAuthTokenFullFileName != "(None)" &&
					!A4MFileManager.TargetOAuthTokenFileDictionary.ContainsKey(targetOAuthTokenFullFileName))
				{
					SelectedSession.SessionSettings.TargetOAuthTokenFullFileName = "(None)";
				}
			}
		}

		/// <summary>
		/// The OAuth lists and the matching V6 dictionary are reloaded before the name is assigned,
		/// so the new token is already an item when the V6 setting selects it. SelectedSession must
		/// not be null here.
		/// </summary>
		public void ReloadOAuthTokenListsAndSelect(string OAuthTokenFullFileName, bool isGoogleAccount)
		{
			ReloadSourceOAuthTokens();
			ReloadTargetOAuthTokens();

			if (isGoogleAccount)
			{
				A4MFileManager.LoadGoogleV6Dictionary();
				SelectedSession.SessionSettings.SourceGoogleV6FileName = OAuthTokenFullFileName;
			}
			else
			{
				A4MFileManager.LoadMicrosoftV6Dictionary();
				SelectedSession.SessionSettings.SourceMicrosoftV6FileName = OAuthTokenFullFileName;
			}
		}

		/// <summary>
		/// Deletes the selected token for one side after confirmation, then reloads the V6 and
		/// OAuth lists.
		/// </summary>
		public void DeleteOAuthTokenFile(bool isSource)
		{
			var OAuthTokenFullFileName = isSource ? SelectedSession.SessionSettings.SourceOAuthTokenFullFileName : SelectedSession.SessionSettings.TargetOAuthTokenFullFileName;
			var OAuthTokenFilePath = Path.Combine(App.OAuthTokensFolderPath, OAuthTokenFullFileName);
			if (File.Exists(OAuthTokenFilePath))
			{
				var MailAddress = A4MFileManager.ExtractA4MFileNameWithoutExtension(OAuthTokenFullFileName);
				var message = App.Localized["qstRemoveItem_Part_1"] + MailAddress + App.Localized["qstRemoveItem_Part_2"];
				if (MainWindow.ShowMessage(message, "Remove", MessageBoxDlgButtons.YesNo, SystemIcons.Warning, MessageBoxDefaultButton.Button2) == MessageBoxDlgResult.No)
					return;

				SelectedSession.StopBuildSourceTree = true;
				try
				{
					File.Delete(OAuthTokenFilePath);
				}
				catch (IOException exception)
				{
					MainWindow.ShowMessage(App.Localized["msgErrorDuringSuppression"] + exception.Message, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
					return;
				}
				catch (UnauthorizedAccessException exception)
				{
					MainWindow.ShowMessage(App.Localized["msgAccessDenied"] + exception.Message, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
					return;
				}

				var currentSourceMicrosoftV6FileName = SelectedSession.SessionSettings.SourceMicrosoftV6FileName;
				var currentSourceGoogleV6FileName = SelectedSession.SessionSettings.SourceGoogleV6FileName;
				// Read before the reloads below, because ReloadSourceOAuthTokens and
				// ReloadTargetOAuthTokens change a name that is no longer on disk to "(None)".
				var otherOAuthTokenFullFileName = isSource ? SelectedSession.SessionSettings.TargetOAuthTokenFullFileName : SelectedSession.SessionSettings.SourceOAuthTokenFullFileName;

				A4MFileManager.LoadMicrosoftV6Dictionary();
				A4MFileManager.LoadGoogleV6Dictionary();
				ReloadSourceOAuthTokens();
				ReloadTargetOAuthTokens();

				// The removed side is always reset. The other side is reset only if it used the
				// same token: for example, deleting the source token that is also the target
				// resets both combo boxes, while a different target token keeps its selection.
				if (isSource || otherOAuthTokenFullFileName == OAuthTokenFullFileName)
				{
					SessionSettingsPage.cbxSourceMailAddress.SelectedIndex = 0;
				}

				if (!isSource || otherOAuthTokenFullFileName == OAuthTokenFullFileName)
				{
					SessionSettingsPage.cbxTargetMailAddress.SelectedIndex = 0;
				}

				// The V6 selections are reset only when they named the deleted token, using the
				// values read before the dictionaries were reloaded.
				if (currentSourceMicrosoftV6FileName == OAuthTokenFullFileName)
				{
					SessionSettingsPage.cbxSourceMicrosoftV6.SelectedIndex = 0;
				}

				if (currentSourceGoogleV6FileName == OAuthTokenFullFileName)
				{
					SessionSettingsPage.cbxSourceGoogleV6.SelectedIndex = 0;
				}
			}
		}
		#endregion OAuth token functions
	}
}
