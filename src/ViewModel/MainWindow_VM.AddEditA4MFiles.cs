/*
 * Runs the dialogs that import, create and edit the auxiliary files a session or project relies
 * on: Python filter and modifier scripts, OAuth tokens, IMAP configurations, field lists, and
 * stemming, tokenization and search-list files. Each public method sets MainWindow to half opacity
 * while a modal dialog is open and restores it before its normal return. A successful outcome
 * stores the chosen file's bare name in SelectedSession's settings or in ProjectSettings_VM, or
 * refreshes the lists through UpdateUI_ImapFiles, UpdateUI_OAuthTokens and UpdateUI_FieldsFiles.
 * Copying and format checks go through A4MFileManager. Field lists come from A4MQueryConsoleModel,
 * which must Run before GetEmailFieldList is called, and the IMAP editor reports its outcome
 * through an ExitCode that DisplayErrorMessages turns into text.
 */
using SyviZa.Interfaces;
using SyviZa.Model;
using SyviZa.Tools;
using SyviZa.View;
using MVVM;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using MessageBox = System.Windows.MessageBox;
using Microsoft.Win32;

namespace SyviZa.ViewModel
{
	public partial class MainWindow_VM : Base_VM, INavigatorObserver
	{
		/// <summary>
		/// Lets the user pick a file of the given type, checks that it fits the type, copies it
		/// into dstFolderPath and, on success, makes the copy the current choice for that type.
		/// Returns true only when A4MFileManager.InstallA4MFile reports success. Cancelling the
		/// dialog, an incompatible file, a file already inside dstFolderPath or a declined
		/// overwrite each return false. isSource is read only for IMAP and OAuth token types, and
		/// null counts as false there.
		/// </summary>
		public bool InstallA4MFileIn(
			A4MFileManager.A4MFileType a4MFileType,
			string dstFolderPath,
			bool? isSource = null)
		{
			// Both exits below, the early return for an incompatible file and the final return,
			// set opacity back to 1.
			MainWindow.Opacity = 0.5;

			// Despite its name, this is the result for every file type, not only tokens; it stays
			// false unless the install call succeeds.
			bool isNewOAuthTokenInstalled = false;
			// With both checks on, the dialog only accepts a file and folder that exist at the
			// moment of picking.
			OpenFileDialog ofd = new()
			{
				CheckFileExists = true,
				CheckPathExists = true
			};

			string msgScriptAlreadyInstalled;
			string qstScriptAlreadyExists;
			string msgScriptInstallationFailed;
			string initialDirectory = "";

			// Only chooses message texts, the dialog title and the start folder. Script types use
			// localized strings with an empty-string fallback, and the other types use fixed
			// English text. Stemming dictionaries start in the downloads folder, tokenization and
			// search-list files in the projects folder, and every other type in the documents
			// folder.
			switch (a4MFileType)
			{
				case A4MFileManager.A4MFileType.FilterScript:
					msgScriptAlreadyInstalled = App.Localized["msgScriptAlreadyInstalled"] ?? "";
					qstScriptAlreadyExists = App.Localized["qstScriptAlreadyExists"] ?? "";
					msgScriptInstallationFailed = App.Localized["msgScriptInstallationFailed"] ?? "";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = App.Localized["dlgAddPythonScript"] ?? "";
					break;

				case A4MFileManager.A4MFileType.ModifierScript:
					msgScriptAlreadyInstalled = App.Localized["msgScriptAlreadyInstalled"] ?? "";
					qstScriptAlreadyExists = App.Localized["qstScriptAlreadyExists"] ?? "";
					msgScriptInstallationFailed = App.Localized["msgScriptInstallationFailed"] ?? "";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = App.Localized["dlgAddPythonScript"] ?? "";
					break;

				case A4MFileManager.A4MFileType.OAuthToken:
					msgScriptAlreadyInstalled = "This token is already installed.";
					qstScriptAlreadyExists = "A token with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The token failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = App.Localized["dlgImportTokenFile"] ?? "";
					break;

				case A4MFileManager.A4MFileType.GoogleOAuthToken:
					msgScriptAlreadyInstalled = "This token is already installed.";
					qstScriptAlreadyExists = "A token with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The token failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = App.Localized["dlgImportTokenFile"] ?? "";
					break;

				case A4MFileManager.A4MFileType.MicrosoftOAuthToken:
					msgScriptAlreadyInstalled = "This token is already installed.";
					qstScriptAlreadyExists = "A token with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The token failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = App.Localized["dlgImportTokenFile"] ?? "";
					break;

				case A4MFileManager.A4MFileType.ImapFile:
					msgScriptAlreadyInstalled = "This configuration is already installed.";
					qstScriptAlreadyExists = "A configuration with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The configuration failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = App.Localized["dlgAddIMAPFile"] ?? "";
					break;

				case A4MFileManager.A4MFileType.CsvFieldsFile:
					msgScriptAlreadyInstalled = "This configuration is already installed.";
					qstScriptAlreadyExists = "A configuration with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The configuration failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = "Import CSV Settings";
					break;

				case A4MFileManager.A4MFileType.HtmlFieldsFile:
					msgScriptAlreadyInstalled = "This configuration is already installed.";
					qstScriptAlreadyExists = "A configuration with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The configuration failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = "Import HTML Settings";
					break;

				case A4MFileManager.A4MFileType.JsonFieldsFile:
					msgScriptAlreadyInstalled = "This configuration is already installed.";
					qstScriptAlreadyExists = "A configuration with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The configuration failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = "Import JSON Settings";
					break;

				case A4MFileManager.A4MFileType.PdfFieldsFile:
					msgScriptAlreadyInstalled = "This configuration is already installed.";
					qstScriptAlreadyExists = "A configuration with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The configuration failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = "Import PDF Settings";
					break;

				case A4MFileManager.A4MFileType.TextFieldsFile:
					msgScriptAlreadyInstalled = "This configuration is already installed.";
					qstScriptAlreadyExists = "A configuration with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The configuration failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = "Import Text Settings";
					break;

				case A4MFileManager.A4MFileType.TsvFieldsFile:
					msgScriptAlreadyInstalled = "This configuration is already installed.";
					qstScriptAlreadyExists = "A configuration with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The configuration failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = "Import TSV Settings";
					break;

				case A4MFileManager.A4MFileType.XmlFieldsFile:
					msgScriptAlreadyInstalled = "This configuration is already installed.";
					qstScriptAlreadyExists = "A configuration with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The configuration failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = "Import XML Settings";
					break;

				case A4MFileManager.A4MFileType.StemmingFile:
					msgScriptAlreadyInstalled = "This file is already installed.";
					qstScriptAlreadyExists = "A file with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The file failed to install.";
					initialDirectory = App.DownloadsFolderPath;
					ofd.Title = "Import Stemming Dictionary";
					break;

				case A4MFileManager.A4MFileType.TokenizationFile:
					msgScriptAlreadyInstalled = "This file is already installed.";
					qstScriptAlreadyExists = "A file with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The file failed to install.";
					initialDirectory = App.ProjectsFolderPath;
					ofd.Title = "Import Tokenization File";
					break;

				case A4MFileManager.A4MFileType.SearchListFile:
					msgScriptAlreadyInstalled = "This file is already installed.";
					qstScriptAlreadyExists = "A file with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The file failed to install.";
					initialDirectory = App.ProjectsFolderPath;
					ofd.Title = "Import Search List File";
					break;

				// Covers any type without its own case, so all three message strings are
				// definitely assigned before they are used below.
				default:
					msgScriptAlreadyInstalled = "This file is already installed.";
					qstScriptAlreadyExists = "A file with this name already exists." + Environment.NewLine + "Do you want to overwrite it?";
					msgScriptInstallationFailed = "The file failed to install.";
					initialDirectory = App.DocumentsFolderPath;
					ofd.Title = "Import File";
					break;
			}

			ofd.InitialDirectory = initialDirectory;
			// A4MFileManager supplies the filter string for the requested type.
			ofd.Filter = A4MFileManager.GetFilter(a4MFileType);

			// A cancelled or closed dialog returns false or null, which GetValueOrDefault turns
			// into false, so nothing is installed and the method falls through to restore opacity
			// and return false.
			if (ofd.ShowDialog().GetValueOrDefault())
			{
				var srcFullName = ofd.FileName;

				// Rejects a file that A4MFileManager says does not fit the requested type before
				// anything is copied; this early return has to restore opacity itself.
				if (!A4MFileManager.IsFileCompatibleWithA4MFileType(srcFullName, a4MFileType))
				{
					MainWindow.ShowMessage("This token is incompatible with the selected format.", ofd.Title, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);

					MainWindow.Opacity = 1;
					return isNewOAuthTokenInstalled;
				}

				// A source file already in the destination folder counts as installed; the check
				// is an exact string comparison of the two directory paths.
				if (Path.GetDirectoryName(srcFullName) == dstFolderPath)
				{
					MainWindow.ShowMessage(msgScriptAlreadyInstalled, ofd.Title, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Information);
				}
				else
				{
					bool doInstallFile = true;
					// The destination keeps the source file name, e.g. C:\Docs\f.ini installed
					// into C:\Cfg gives C:\Cfg\f.ini.
					var dstFullName = Path.Combine(dstFolderPath, Path.GetFileName(srcFullName));

					// Stemming and tokenization files have their extension replaced by the type's
					// own extension before the existence check, so the overwrite question is asked
					// about the renamed target; words.txt becomes words with StemmingFileExt.
					if (a4MFileType == A4MFileManager.A4MFileType.StemmingFile)
					{
						dstFullName = Path.ChangeExtension(dstFullName, A4MFileManager.StemmingFileExt);
						if (File.Exists(dstFullName))
						{
							doInstallFile = MainWindow.ShowMessage(qstScriptAlreadyExists, ofd.Title, MessageBoxDlgButtons.YesNo, System.Drawing.SystemIcons.Exclamation) == MessageBoxDlgResult.Yes;
						}
					}
					else if (a4MFileType == A4MFileManager.A4MFileType.TokenizationFile)
					{
						dstFullName = Path.ChangeExtension(dstFullName, A4MFileManager.TokenizationFileExt);
						if (File.Exists(dstFullName))
						{
							doInstallFile = MainWindow.ShowMessage(qstScriptAlreadyExists, ofd.Title, MessageBoxDlgButtons.YesNo, System.Drawing.SystemIcons.Exclamation) == MessageBoxDlgResult.Yes;
						}
					}
					else if (File.Exists(dstFullName))
					{
						doInstallFile = MainWindow.ShowMessage(qstScriptAlreadyExists, ofd.Title, MessageBoxDlgButtons.YesNo, System.Drawing.SystemIcons.Exclamation) == MessageBoxDlgResult.Yes;
					}

					// doInstallFile is false only when an overwrite question was asked and
					// answered with anything other than Yes.
					if (doInstallFile)
					{
						// The type is passed along as well, and the boolean result decides between
						// selecting the new file and showing the failure message.
						isNewOAuthTokenInstalled = A4MFileManager.InstallA4MFile(srcFullName, dstFullName, a4MFileType);
						if (isNewOAuthTokenInstalled)
						{
							// Stores only the file name, not the full path, as the current
							// selection. The script, fields and search-list cases write through
							// SelectedSession with the null-forgiving operator, so a session must
							// be selected when those types are installed. Types without a case
							// here are copied but not selected.
							switch (a4MFileType)
							{
								case A4MFileManager.A4MFileType.ImapFile:
									UpdateUI_ImapFiles(Path.GetFileName(dstFullName), isSource ?? false);
									break;

								case A4MFileManager.A4MFileType.OAuthToken:
								case A4MFileManager.A4MFileType.GoogleOAuthToken:
								case A4MFileManager.A4MFileType.MicrosoftOAuthToken:
									UpdateUI_OAuthTokens(Path.GetFileName(dstFullName), isSource ?? false);
									break;

								case A4MFileManager.A4MFileType.FilterScript:
									SelectedSession!.SessionSettings.ScriptFileFullName = Path.GetFileName(dstFullName);
									break;

								case A4MFileManager.A4MFileType.ModifierScript:
									SelectedSession!.SessionSettings.ModifierScriptFullName = Path.GetFileName(dstFullName);
									break;

								case A4MFileManager.A4MFileType.CsvFieldsFile:
								case A4MFileManager.A4MFileType.HtmlFieldsFile:
								case A4MFileManager.A4MFileType.JsonFieldsFile:
								case A4MFileManager.A4MFileType.PdfFieldsFile:
								case A4MFileManager.A4MFileType.TextFieldsFile:
								case A4MFileManager.A4MFileType.TsvFieldsFile:
								case A4MFileManager.A4MFileType.XmlFieldsFile:
									SelectedSession!.SessionSettings.FieldsFileFullName = Path.GetFileName(dstFullName);
									break;

								case A4MFileManager.A4MFileType.StemmingFile:
									ProjectSettings_VM.Get().Stemming = Path.GetFileName(dstFullName);
									break;

								case A4MFileManager.A4MFileType.TokenizationFile:
									ProjectSettings_VM.Get().TokenizationFile = Path.GetFileName(dstFullName);
									break;

								case A4MFileManager.A4MFileType.SearchListFile:
									SelectedSession!.SessionSettings.SearchListFile = Path.GetFileName(dstFullName);
									break;
							}
						}
						else
						{
							// Shown only when the user agreed to install and the install call
							// returned false.
							MainWindow.ShowMessage(msgScriptInstallationFailed, ofd.Title, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error);
						}
					}
				}
			}

			MainWindow.Opacity = 1;

			return isNewOAuthTokenInstalled;
		}

		/// <summary>
		/// Opens the field-list editor on the session's current fields file. The left list holds
		/// fields offered by the query console for the target mail format, and the right list holds
		/// the fields saved in the file. Does nothing without a session, when the fields file is
		/// "(None)", or when the console fails to run. A non-zero ErrorCode shows no dialog. After
		/// OK, UpdateUI_FieldsFiles receives the saved file name.
		/// </summary>
		public void EditTargetEmailFieldList()
		{
			if ((SelectedSession == null) ||
				(SelectedSession.SessionSettings.FieldsFileFullName == "(None)"))
			{
				return;
			}

			var queryConsoleModel = A4MQueryConsoleModel.Get();

			if (!queryConsoleModel.Run())
			{
				return;
			}

			// Dimming comes after the early returns, so those returns need no opacity reset.
			MainWindow.Opacity = 0.5;

			var emailFieldListArgs = queryConsoleModel.GetEmailFieldList(SelectedSession.SessionSettings.TargetMailFormat.ToString());

			// A non-zero ErrorCode skips the editor entirely and only restores opacity.
			if (emailFieldListArgs.ErrorCode == 0)
			{
				// We're looking for a file in the user templates folder first.
				// If no customized file is found, we check the template folder.

				string efl_fullName =
						App.UserTemplatesFolderPath + Path.DirectorySeparatorChar +
						App.FieldsFolderName + Path.DirectorySeparatorChar +
						SelectedSession.SessionSettings.FieldsFileFullName;

				// E.g. with FieldsFileFullName "x", the copy at
				// UserTemplatesFolderPath/FieldsFolderName/x wins; otherwise the path switches to
				// the same name under TemplatesFolderPath, even if that file is missing too.
				if (!File.Exists(efl_fullName))
				{
					efl_fullName =
						App.TemplatesFolderPath + Path.DirectorySeparatorChar +
						App.FieldsFolderName + Path.DirectorySeparatorChar +
						SelectedSession.SessionSettings.FieldsFileFullName;
				}

				EmailFieldList_VM emailFieldList_VM = new(
					mainWindow_VM: this,
					mailFormat: SelectedSession.SessionSettings.TargetMailFormat,
					filePath: efl_fullName);

				EmailFieldListDlg emailFieldListDlg = new(emailFieldList_VM, MainWindow);

				try
				{
					// Any error while reading the INI file is swallowed, leaving the lists partly
					// filled or empty, and the dialog below still opens.
					IniFileReader emailFieldList_INI = new(efl_fullName);
					emailFieldList_INI.ReadSectionKeysAndValues("Info");

					// The configuration name is taken from the stored file name and the
					// description from the infodescription key in the Info section.
					emailFieldList_VM.ConfigurationName = A4MFileManager.ExtractA4MFileNameWithoutExtension(SelectedSession.SessionSettings.FieldsFileFullName!);
					emailFieldList_VM.ConfigurationDescription = emailFieldList_INI.GetValue("infodescription");

					// After this call, Lines holds the raw lines of the Fields section; they are
					// matched against console field names by exact string.
					emailFieldList_INI.ReadSectionFullLines("Fields", 0);

					// The left list gets only console fields not already saved in the file, so no
					// field appears on both sides, and empty names are skipped. E.g. console
					// fields [A, B, C] with file lines [B] give left A, C and right B.
					for (int i = 0; i < emailFieldListArgs.Result.Fields.Count; i++)
					{
						if ((emailFieldListArgs.Result.Fields[i] != "") &&
							(!emailFieldList_INI.Lines.Contains(emailFieldListArgs.Result.Fields[i])))
						{
							emailFieldList_VM.LeftEmailFieldsAdd(emailFieldListArgs.Result.Fields[i]);
						}
					}

					// Only the left list is sorted; the right list keeps the order of the file's
					// lines.
					emailFieldListDlg.SortLeftEmailFields();

					// Empty lines in the Fields section are skipped, so blank lines in the file
					// never become entries.
					for (int i = 0; i < emailFieldList_INI.Lines.Count; i++)
					{
						if (emailFieldList_INI.Lines[i] != "")
						{
							emailFieldList_VM.RightEmailFieldsAdd(emailFieldList_INI.Lines[i]);
						}
					}
				}
				catch (Exception)
				{
				}

				try
				{
					// Exceptions from showing the dialog or refreshing the list are swallowed, so
					// the opacity reset below still runs.
					bool result = emailFieldListDlg.ShowDialog().GetValueOrDefault();
					if (result)
					{
						// An empty EmailFieldListFilePath means the editor saved nothing, so the
						// fields list is left as it is.
						if (!string.IsNullOrEmpty(emailFieldList_VM.EmailFieldListFilePath))
						{
							UpdateUI_FieldsFiles(Path.GetFileName(emailFieldList_VM.EmailFieldListFilePath));
						}
					}
				}
				catch (Exception)
				{
				}
			}

			MainWindow.Opacity = 1;
		}

		/// <summary>
		/// Same flow as EditTargetEmailFieldList, but the editor starts with no file path, every
		/// non-empty console field goes to the left list, and the right list starts empty. There is
		/// no "(None)" check, since no existing file is read.
		/// </summary>
		public void AddTargetEmailFieldList()
		{
			if (SelectedSession == null)
			{
				return;
			}

			var queryConsoleModel = A4MQueryConsoleModel.Get();

			if (!queryConsoleModel.Run())
			{
				return;
			}

			MainWindow.Opacity = 0.5;

			var emailFieldListArgs = queryConsoleModel.GetEmailFieldList(SelectedSession.SessionSettings.TargetMailFormat.ToString());

			if (emailFieldListArgs.ErrorCode == 0)
			{
				EmailFieldList_VM emailFieldList_VM = new(
					mainWindow_VM: this,
					mailFormat: SelectedSession.SessionSettings.TargetMailFormat,
					filePath: null);

				EmailFieldListDlg emailFieldListDlg = new(emailFieldList_VM, MainWindow);

				// No filtering against saved fields is needed here, because nothing has been saved
				// yet.
				for (int i = 0; i < emailFieldListArgs.Result.Fields.Count; i++)
				{
					if (emailFieldListArgs.Result.Fields[i] != "")
					{
						emailFieldList_VM.LeftEmailFieldsAdd(emailFieldListArgs.Result.Fields[i]);
					}
				}

				emailFieldListDlg.SortLeftEmailFields();

				try
				{
					bool result = emailFieldListDlg.ShowDialog().GetValueOrDefault();
					if (result)
					{
						if (!string.IsNullOrEmpty(emailFieldList_VM.EmailFieldListFilePath))
						{
							UpdateUI_FieldsFiles(Path.GetFileName(emailFieldList_VM.EmailFieldListFilePath));
						}
					}
				}
				catch (Exception)
				{
				}
			}

			MainWindow.Opacity = 1;
		}

		/// <summary>
		/// Opens the IMAP editor in edition mode on the session's source or target IMAP file, after
		/// checking that the authenticator executable exists. After OK, ExitCode 0 changes nothing,
		/// 1 means success, and any other value is an error shown by DisplayErrorMessages. For any
		/// non-zero code, the source folder tree is rebuilt when the editor reports a modification
		/// or OAUTH2 security.
		/// </summary>
		public void EditImapFile(bool isSource)
		{
			if (SelectedSession == null)
			{
				return;
			}

			// Verify if a4mAuthenticator.exe is present
			if (!File.Exists(App.A4MAuthenticatorExeName))
			{
				// The message is built as the localized prefix, then the executable name, then the
				// localized suffix.
				string msg = App.Localized["msgReinstallApplication_MissingFile_1B"] ?? "";
				msg += App.A4MAuthenticatorExeName;
				msg += App.Localized["msgReinstallApplication_MissingFile_2B"];
				MainWindow.ShowMessage(msg, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
				return;
			}

			MainWindow.Opacity = 0.5;

			IMAPEditor_VM imapEditor_VM = new(Zoom) { IsModeEdition = true };
			// The path joins ImapFilesFolderPath with the stored file name. The null-forgiving
			// operators rely on the session check at the top and on a file name being set.
			imapEditor_VM.LoadIMAPFile(App.ImapFilesFolderPath + Path.DirectorySeparatorChar + (isSource ? SelectedSession!.SessionSettings.SourceImapFullFileName : SelectedSession!.SessionSettings.TargetImapFullFileName)!);

			IMAPEditor imapDlg = new(MainWindow, imapEditor_VM);
			var result = imapDlg.ShowDialog().GetValueOrDefault();
			if (result)
			{
				// An OK result with ExitCode 0 leaves files and the folder tree untouched.
				if (imapEditor_VM.ExitCode != 0)
				{
					if (imapEditor_VM.ExitCode == 1)
					{
						if (!string.IsNullOrEmpty(imapEditor_VM.ImapFileToDelete))
						{
							// Search for a token file whose name is included in the original imap file name
							string tokenFileName = Path.GetFileName(imapEditor_VM.ImapFileToDelete);
							tokenFileName = tokenFileName.Replace(App.ImapIniExt, A4MFileManager.IMAPOAuthTokenFileExt); // Ex. name.ini becomes name.imapOAuthToken

							// Deletes the imap file that will be replaced and (maybe) the token file
							string tokenFullName = Path.Combine(App.OAuthTokensFolderPath, tokenFileName);
							// ImapFileToDelete is cleared after deletion so the view model no
							// longer names a removed file. A failure to delete the token is
							// ignored.
							File.Delete(imapEditor_VM.ImapFileToDelete);
							imapEditor_VM.ImapFileToDelete = "";
							if(File.Exists(tokenFullName))
							{
								try
								{
									File.Delete(tokenFullName);
								}
								catch (Exception) { }
							}
						}

						// LastImapFilePath names the file the editor saved; its bare name becomes
						// the current source or target selection.
						if (!string.IsNullOrEmpty(imapEditor_VM.LastImapFilePath))
						{
							UpdateUI_ImapFiles(Path.GetFileName(imapEditor_VM.LastImapFilePath), isSource);
						}
					}
					else
					{
						// Error, delete the imap and (maybe) the token file
						if(!string.IsNullOrEmpty(imapEditor_VM.LastImapFilePath))
						{
							// On error, the newly saved file is removed together with its matching
							// token, which is found by swapping ImapIniExt for
							// IMAPOAuthTokenFileExt in the name.
							string tokenFileName = Path.GetFileName(imapEditor_VM.LastImapFilePath);
							tokenFileName = tokenFileName.Replace(App.ImapIniExt, A4MFileManager.IMAPOAuthTokenFileExt);

							// Deletes the imap file that will be replaced and (maybe) the token file
							string tokenFullName = Path.Combine(App.OAuthTokensFolderPath, tokenFileName);
							File.Delete(imapEditor_VM.LastImapFilePath);
							if (File.Exists(tokenFullName))
							{
								try
								{
									File.Delete(tokenFullName);
								}
								catch (Exception) { }
							}
						}

						// Runs even when LastImapFilePath is empty, so the user always sees why
						// the editor failed.
						DisplayErrorMessages(imapEditor_VM.ExitCode);
					}

					// Reload the folder tree for (edit) source imap file
					if (imapEditor_VM.IsModified || imapEditor_VM.ConnectionSecurity == "OAUTH2")
					{
						// The tree is cleared, its console is killed, the tree is reset, and it is
						// rebuilt only when the session selects folders in the tree.
						SelectedSession.ClearSourceFolderTree(true, true);
						SelectedSession.EnableReloadSourceFolderTreeLink = true;
						SelectedSession.CloseSourceFolderTreeConsole(ClosingMode.Kill);
						SelectedSession.ResetSourceFolderTree(false);
						if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
						{
							SelectedSession.BuildSourceFolderTree();
						}
					}
				}
			}

			MainWindow.Opacity = 1;
		}

		/// <summary>
		/// Creates a new IMAP configuration through the editor in non-edition mode. With revalidate
		/// set, it returns early when the current file is "(None)"; otherwise it only checks for
		/// the authenticator and toggles opacity, opening no dialog.
		/// </summary>
		public void AddImapFile(bool isSource, bool revalidate = false)
		{
			if (SelectedSession == null)
			{
				return;
			}

			var file = (isSource ? SelectedSession!.SessionSettings.SourceImapFullFileName : SelectedSession!.SessionSettings.TargetImapFullFileName);
			// "(None)" is the value stored when no IMAP file is selected, so there is nothing to
			// revalidate.
			if (revalidate && (file == "(None)"))
			{
				return;
			}

			// Verify if a4mAuthenticator.exe is present
			if (!File.Exists(App.A4MAuthenticatorExeName))
			{
				string msg = App.Localized["msgReinstallApplication_MissingFile_1B"] ?? "";
				msg += App.A4MAuthenticatorExeName;
				msg += App.Localized["msgReinstallApplication_MissingFile_2B"];
				MainWindow.ShowMessage(msg, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
				return;
			}

			MainWindow.Opacity = 0.5;

			if (!revalidate)
			{
				IMAPEditor_VM imapEditor_VM = new(Zoom) { IsModeEdition = false };
				IMAPEditor imapDlg = new(MainWindow, imapEditor_VM);
				var result = imapDlg.ShowDialog().GetValueOrDefault();
				if (result)
				{
					if (imapEditor_VM.ExitCode != 0)
					{
						if (imapEditor_VM.ExitCode == 1)
						{
							// Successful creation
							if (!string.IsNullOrEmpty(imapEditor_VM.LastImapFilePath))
							{

								UpdateUI_ImapFiles(Path.GetFileName(imapEditor_VM.LastImapFilePath), isSource);
							}
						}
						else
						{
							// Error creation, delete temp config file
							if (!string.IsNullOrEmpty(imapEditor_VM.LastImapFilePath))
							{
								// A failed creation deletes the file the editor left behind;
								// unlike the edit path, no token file is removed here.
								File.Delete(imapEditor_VM.LastImapFilePath);
							}

							DisplayErrorMessages(imapEditor_VM.ExitCode);
						}

						// Reload the folder tree for (new) source imap file
						SelectedSession.ClearSourceFolderTree(true, true);
						// The source folder tree is rebuilt after any non-zero ExitCode, whether
						// creation succeeded or failed.
						SelectedSession.EnableReloadSourceFolderTreeLink = true;
						SelectedSession.CloseSourceFolderTreeConsole(ClosingMode.Kill);
						SelectedSession.ResetSourceFolderTree(false);
						if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
						{
							SelectedSession.BuildSourceFolderTree();
						}
					}
				}
			}

			MainWindow.Opacity = 1;
		}

		/// <summary>
		/// Maps an editor ExitCode to a message and an icon. Codes 3 (timeout) and 13 (cancelled)
		/// show a warning, the other listed codes show an error, and any unlisted code, such as 0,
		/// 1 or 27, gets the generic warning.
		/// </summary>
		public void DisplayErrorMessages(int exitCode)
		{
			Dictionary<int, (string msg, Icon icon)> errorMessages = new()
			{
				// Error messages (red icon)
				{ 2, ("Access to account denied. Please grant all requested permissions to allow access.", SystemIcons.Error) },
				{ 4, ("Error during authentication process. Please check your internet connection and try again.", SystemIcons.Error) },
				{ 5, ("Unable to save authentication token. Please verify you have write permissions to the selected folder.", SystemIcons.Error) },
				{ 6, ("Could not identify your email service provider. Please verify your email address is correct.", SystemIcons.Error) },
				{ 7, ("OAuth2 login is not supported for your email address (only with Microsoft and Google accounts).", SystemIcons.Error) },
				{ 8, ("Could not open the authentication page in your browser. Please check your default browser settings.", SystemIcons.Error) },
				{ 9, ("Windows could not find a browser to open the authentication URL. Please install or repair your web browser.", SystemIcons.Error) },
				{ 10, ("Access to web browser was denied. Please check your Windows security settings or antivirus software.", SystemIcons.Error) },
				{ 11, ("An unexpected error occurred during authentication. Please restart the application and try again.", SystemIcons.Error) },
				{ 12, ("No authentication token was found. Please complete the authentication process again.", SystemIcons.Error) },
				{ 14, ("OAuth 2.0 configuration error. Please contact support for assistance.", SystemIcons.Error) },
				{ 15, ("Authentication code was not received from the provider. Please try again or check your firewall settings.", SystemIcons.Error) },
				{ 16, ("Security verification failed. Please restart the authentication process for your safety.", SystemIcons.Error) },
				{ 17, ("Could not retrieve access token. Please verify your internet connection and try again.", SystemIcons.Error) },
				{ 18, ("Network initialization failed. Please restart your computer and try again.", SystemIcons.Error) },
				{ 19, ("Network connection error. Please check your internet connection and firewall settings.", SystemIcons.Error) },
				{ 20, ("Could not establish local connection. Please verify no other authentication processes are running.", SystemIcons.Error) },
				{ 21, ("Could not listen for authentication response. Please check your firewall settings.", SystemIcons.Error) },
				{ 22, ("Error receiving authentication response. Please try again or check your security software.", SystemIcons.Error) },
				{ 23, ("Error receiving data from authentication server. Please verify your internet connection.", SystemIcons.Error) },
				{ 24, ("Invalid application parameters. Please restart the application and try again.", SystemIcons.Error) },
				{ 25, ("An unexpected application error occurred. Please restart the application and try again.", SystemIcons.Error) },
				{ 26, ("Authentication server error. Please try again in a few minutes.", SystemIcons.Error) },

				// Warning messages (triangle icon)
				{ 3, ("Authentication process has timed out. Please try again and complete the process within the time limit.", System.Drawing.SystemIcons.Warning) },
				{ 13, ("Authentication process cancelled.", System.Drawing.SystemIcons.Warning) }
			};

			(string defaultMsg, Icon defaultIcon) = ("Unknown error occurred. Please try again or contact support if the issue persists.", SystemIcons.Warning);
			(string msg, Icon icon) = errorMessages.ContainsKey(exitCode) ? errorMessages[exitCode] : (defaultMsg, defaultIcon);

			// The icon is cloned and the clone is disposed once the message box closes, so
			// disposing affects only the copy and not the SystemIcons instance.
			using (Icon iconCopy = (Icon)icon.Clone())
			{
				MainWindow.ShowMessage(msg, App.SyviZa, MessageBoxDlgButtons.OK, iconCopy);
			}
		}

		/// <summary>
		/// Takes the app-only path only for the source side when Microsoft365_AppOnlyMode is on and
		/// the source mail format is Microsoft365. Because of short-circuit evaluation,
		/// SelectedSession is dereferenced only after the first two conditions hold. Every other
		/// case goes to the overload that takes both flags.
		/// </summary>
		public void AddEmailAddress(bool isSource, bool revalidate = false)
		{
			if (isSource && SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode && SelectedSession!.SessionSettings.SourceMailFormat == MailFormat.Microsoft365)
			{
				_AddEmailAddress();
			}
			else
			{
				_AddEmailAddress(isSource, revalidate);
			}
		}

		/// <summary>
		/// Asks for an email address and writes a token file containing fixed text, named after
		/// that address, into OAuthTokensFolderPath. It then selects that file as the source token
		/// and rebuilds the source folder tree. An invalid address returns without further action
		/// after re-enabling the page and restoring opacity.
		/// </summary>
		private void _AddEmailAddress()
		{
			if (SelectedSession == null)
			{
				return;
			}

			MainWindow.Opacity = 0.5;
			// The settings page is disabled as well as dimmed, and every exit after this point
			// re-enables it and restores opacity.
			SessionSettingsPage.IsEnabled = false;
			App.DoEvents();

			AddEmailDlg addEmailDlg = new(MainWindow);
			bool? result = addEmailDlg.ShowDialog();

			if (result.GetValueOrDefault())
			{
				if (!Validator.IsValidEmailAddress(addEmailDlg.tbxEmailAddress.Text))
				{
					SessionSettingsPage.IsEnabled = true;
					MainWindow.Opacity = 1;
					return;
				}

				// Create the new token file for the app-only access
				var tokenFilename = addEmailDlg.tbxEmailAddress.Text + A4MFileManager.MicrosoftOAuthTokenFileExt;
				var tokenFullName = Path.Combine(App.OAuthTokensFolderPath, tokenFilename);
				string tokenContent = "\"{6}App-Only Access Token\"";
				try
				{
					// A failed write is ignored, and the token name is still selected in the UI
					// below.
					File.WriteAllText(tokenFullName, tokenContent);
				}
				catch (Exception)
				{
					// do nothing
				}
				if (tokenFullName != null)
				{
					UpdateUI_OAuthTokens(Path.GetFileName(tokenFullName), true);
				}

				// Here the tree console closes with BackgroundQuit and the tree is not cleared
				// first, unlike the IMAP paths, which kill the console and clear the tree.
				SelectedSession.CloseSourceFolderTreeConsole(ClosingMode.BackgroundQuit);
				SelectedSession.ResetSourceFolderTree(false);
				if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
				{
					SelectedSession.BuildSourceFolderTree();
				}
			}

			SessionSettingsPage.IsEnabled = true;
			MainWindow.Opacity = 1;
		}
	}
}
