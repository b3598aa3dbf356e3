/*
 * Code-behind for a WPF page that shows the selected session's progress, sharing the main-window
 * view model as its data context. Each load records the page as selected and as the Progress tab,
 * and registers it with the Navigator when a session exists. Hyperlinks hand navigation to the
 * settings or error-log page through the view model. The open-target button routes on
 * TargetMailFormat: PST formats are shown in Explorer through _LocateTarget, while the other
 * listed formats go to _OpenTarget. _OpenTarget either launches a file or reveals a location in
 * Explorer. Every Explorer or launch failure is caught and shown as a message box instead of
 * escaping the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using SyviZa;
using SyviZa.ViewModel;
using SyviZa.Tools;
using System.IO;

namespace SyviZa.View
{
	/// <summary>
	/// Interaction logic for SessionProgressPage.xaml
	/// </summary>
	public partial class SessionProgressPage : Page
	{
		private MainWindow_VM _mainWindow_VM;

		public SessionProgressPage(MainWindow_VM mainWindow_VM)
		{
			InitializeComponent();

			_mainWindow_VM = mainWindow_VM;

			this.DataContext = _mainWindow_VM;
		}
		/// <summary>
		/// Unlike the log page, this runs its registration on every load, with no check of whether
		/// the page is already selected.
		/// </summary>
		private void SessionProgressPage_Loaded(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.SetSelectedPage("SessionProgressPage");
			_mainWindow_VM.LastSettingsPageTabs = SettingsPageTabs.Progress;
			if (_mainWindow_VM.SelectedSession != null)
			{
				Navigator.Get().Add(this, _mainWindow_VM.SelectedSession);
			}
			_mainWindow_VM.MainPage.UpdateSettingsPageTabs(SettingsPageTabs.Progress);
			svSessionProgressPage.Focus();
		}

		private void SessionProgressPage_Unloaded(object sender, RoutedEventArgs e)
		{

		}

		private void HlnkSessionSettingsPageLink_Click(object sender, RoutedEventArgs e)
		{
			// The settings page is scrolled to the top before it is loaded, so it opens at its
			// start rather than at its last scroll position.
			_mainWindow_VM.SessionSettingsPage.svSessionSettingsPage.ScrollToTop();
			_mainWindow_VM.LoadSessionSettingsPage();
		}

		private void HlnkErrorLogPageLink_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.LoadSessionErrorLogPage();
		}

		private void HlnkLocateInExplorer_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// A failure here is reported with a warning icon and does not leave the click
				// handler.
				Helpers.LocateInExplorer(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation, true);
			}
			catch (Exception ex)
			{
				_mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1);
			}
		}

		private void OpenTarget_Click(object sender, RoutedEventArgs e)
		{
			// These are separate checks, not a chain; a format that is neither PST nor in either
			// list does nothing. Both lists call _OpenTarget, which keeps the distinction between
			// them.
			if (MailFormatHelper.IsPstFormat(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat))
			{
				_LocateTarget();
			}
			if (_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.HTML ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.Mbox ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.SeaMonkey ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.Thunderbird)
			{
				_OpenTarget();
			}
			if (_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.CSV ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.EML ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.JSON ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.Msg ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.PDF ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.PlainText ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.TSV ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.XML)
			{
				_OpenTarget();
			}			
		}
		private void LocateTargetInExplorer_Click(object sender, RoutedEventArgs e)
		{
			_LocateTarget();
		}

		/// <summary>
		/// Starts from TargetMailLocation and chooses an action per format group. PST formats match
		/// none of the groups here and are handled by _LocateTarget. Each action has its own try
		/// block, so an error shows a message with an error icon and the method returns normally.
		/// </summary>
		private void _OpenTarget()
		{
			string targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation;
			if (_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.HTML)
			{
				// The index page is used only when CreateIndex is set and the file actually
				// exists; the path is built by appending a backslash and index.html, so a location
				// Out gives Out\index.html.
				if (_mainWindow_VM.SelectedSession.SessionSettings.CreateIndex && File.Exists(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation + "\\index.html"))
				{
					targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation + "\\index.html";
					try
					{
						Process.Start(targetToOpen);
					}
					catch (Exception ex)
					{
						_mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
					}
				}
				else
				{
					// Without a usable index, the HTML output location is revealed with the
					// single-argument LocateInExplorer overload.
					targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation;
					try
					{
						Helpers.LocateInExplorer(targetToOpen);
					}
					catch (Exception ex)
					{
						_mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
					}
				}
			}
			// For these mailbox formats the location is always revealed in Explorer, never
			// launched; the flag passed equals ExportAllToASingleFile.
			if (_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.Mbox || _mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.SeaMonkey || _mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.Thunderbird)
			{
				if (_mainWindow_VM.SelectedSession.SessionSettings.ExportAllToASingleFile)
				{
					targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation;
					try
					{
						Helpers.LocateInExplorer(targetToOpen, true);
					}
					catch (Exception ex)
					{
						_mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
					}
				}
				else
				{
					targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation;
					try
					{
						Helpers.LocateInExplorer(targetToOpen, false);
					}
					catch (Exception ex)
					{
						_mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
					}
				}
			}
			if (_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.CSV ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.EML ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.JSON ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.Msg ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.PDF ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.PlainText ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.TSV ||
				_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.XML)
			{
				// A single-file export is launched directly through Process.Start on the location
				// itself, while a multi-file export only has its location revealed with the flag
				// false.
				if (_mainWindow_VM.SelectedSession.SessionSettings.ExportAllToASingleFile)
				{
					targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation;
					try
					{
						Process.Start(targetToOpen);
					}
					catch (Exception ex)
					{
						_mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
					}
				}
				else
				{
					targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation;
					try
					{
						Helpers.LocateInExplorer(targetToOpen, false);
					}
					catch (Exception ex)
					{
						_mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
					}
				}
			}
		}


		/// <summary>
		/// Picks the path to reveal: TargetMailLocation by default, index.html for HTML when it was
		/// created and exists, and TargetPstFile for PST formats. The PST check runs last, so it
		/// overrides the earlier choice. The flag is always true here, and errors use a warning
		/// icon rather than the error icon used by _OpenTarget.
		/// </summary>
		private void _LocateTarget()
		{
			string targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation;
			if (_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.HTML)
			{
				if (_mainWindow_VM.SelectedSession.SessionSettings.CreateIndex && File.Exists(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation + "\\index.html"))
				{
					targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation + "\\index.html";
				}
				else
				{
					targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation;
				}
			}
			if (MailFormatHelper.IsPstFormat(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat))
			{
				targetToOpen = _mainWindow_VM.SelectedSession.SessionSettings.TargetPstFile;
			}
			try
			{
				Helpers.LocateInExplorer(targetToOpen, true);
			}
			catch (Exception ex)
			{
				_mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1);
			}
		}

		private void CopyTargetPath_Click(object sender, RoutedEventArgs e)
		{
			// Copies TargetMailLocationLink, not the TargetMailLocation value that the open and
			// locate actions use.
			_mainWindow_VM.CopyFilePath(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocationLink);
		}
	}
}
