/*
 * Code-behind for a WPF page that lists the selected session's progress log, using the shared
 * main-window view model as its data context. On load the page marks itself as the selected page
 * and the ProgressLog tab. It then either re-reads the log, when the session is running, or asks
 * the view model to set it. F5 and the refresh button re-read the log and jump to its newest
 * entry. Copy hands the view model either the whole item count or a start index and length built
 * from SelStart and SelStop.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyviZa;
using SyviZa.ViewModel;

namespace SyviZa.View
{
	/// <summary>
	/// Interaction logic for SessionProgressLogPage.xaml
	/// </summary>
	public partial class SessionProgressLogPage : Page
	{
		private MainWindow_VM _mainWindow_VM;
		
		/// <summary>
		/// Public selection bounds for the copy command, both zero after construction; either may
		/// be the larger, because copying orders them first.
		/// </summary>
		public int SelStart;
		public int SelStop;
		
		public SessionProgressLogPage(MainWindow_VM mainWindow_VM)
		{
			InitializeComponent();

			_mainWindow_VM = mainWindow_VM;
			
			DataContext = _mainWindow_VM;

			SelStart = SelStop = 0;
		}		

		/// <summary>
		/// Only F5 is acted on; marking it handled stops the key from being processed further up
		/// the tree.
		/// </summary>
		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F5)
			{
				_RefreshProgressLog();
				e.Handled = true;
			}
		}

		private void OpenProgressLogFile_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.OpenFile(_mainWindow_VM.SelectedSession.ProgressLogFilePath);
		}

		private void OpenSourceImapLogFile_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.OpenFile(_mainWindow_VM.SelectedSession.SourceImapLogFilePath);
		}

		private void OpenTargetImapLogFile_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.OpenFile(_mainWindow_VM.SelectedSession.TargetImapLogFilePath);
		}

		private void RefreshProgressLog_Click(object sender, RoutedEventArgs e)
		{
			_RefreshProgressLog();
		}
		/// <summary>
		/// Re-reads the selected session's log, then moves the current item to the last entry
		/// before scrolling, because ScrollIntoView targets CurrentItem and must see the updated
		/// position.
		/// </summary>
		private void _RefreshProgressLog()
		{
			_mainWindow_VM.RefreshProgressLog(_mainWindow_VM.SelectedSession);
			ProgressLogListBox.Items.MoveCurrentToLast();
			ProgressLogListBox.ScrollIntoView(ProgressLogListBox.Items.CurrentItem);
			ProgressLogListBox.Focus();
		}

		private void CopyProgressLogListBox(object sender, RoutedEventArgs e)
		{
			// When every item is selected, the item count is passed so the whole log is copied in
			// one call.
			if (ProgressLogListBox.SelectedItems.Count == ProgressLogListBox.Items.Count)
			{
				_mainWindow_VM.CopyAllProgressLog(ProgressLogListBox.Items.Count);
			}
			else
			{
				// Orders the bounds so start is not past stop; SelStart 7 and SelStop 3 become 3
				// and 7, giving CopyProgressLog(3, 5) because the range is inclusive.
				if (SelStart > SelStop)
				{
					int tempStop;
					tempStop = SelStop;
					SelStop = SelStart;
					SelStart = tempStop;
				}
				_mainWindow_VM.CopyProgressLog(SelStart, SelStop - SelStart + 1);
			}
		}

		private void SelectAllProgressLogListBox_Click(object sender, RoutedEventArgs e)
		{
			ProgressLogListBox.SelectedItems.Clear();  // typically we want to bulk select all and manually unselect certain items, not the other way around
			ProgressLogListBox.SelectAll();
			ProgressLogListBox.Focus();
		}

		private void SessionProgressLogPage_Loaded(object sender, RoutedEventArgs e)
		{
			// The page registration and tab update are skipped when the view model already reports
			// this page as selected.
			if (!_mainWindow_VM.IsSessionProgressLogPageSelected)
			{
				_mainWindow_VM.SetSelectedPage("SessionProgressLogPage");
				_mainWindow_VM.LastSettingsPageTabs = SettingsPageTabs.ProgressLog;
				// The page is added to the Navigator only when a session is selected, since the
				// entry is keyed to that session.
				if (_mainWindow_VM.SelectedSession != null)
				{
					Navigator.Get().Add(this, _mainWindow_VM.SelectedSession);
				}
				_mainWindow_VM.MainPage.UpdateSettingsPageTabs(SettingsPageTabs.ProgressLog);
			}

			if (_mainWindow_VM.SelectedSession != null)
			{
				// A running session's log is re-read from its source and scrolled to the end;
				// otherwise the view model sets the log without the scroll.
				if (_mainWindow_VM.SelectedSession.IsRunning)
				{
					_RefreshProgressLog();
				}
				else
				{
					_mainWindow_VM.SetProgressLog();
				}
			}
			
			dpSessionProgressLogPage.Focus();
		}

		private void SessionProgressLogPage_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		private void CopyProgressLogFilePath_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.CopyFilePath(_mainWindow_VM.SelectedSession.DisplayProgressLogFilePath);
		}

		private void LocateProgressLogFileInExplorer_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.LocateFileInExplorer(_mainWindow_VM.SelectedSession.DisplayProgressLogFilePath);
		}

		private void ProgressLogListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// With left Ctrl held, the existing selection is cleared before the list box handles
			// the click, because the preview event runs first.
			if (Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				ProgressLogListBox.SelectedItems.Clear();
			}
		}

		private void LocateSourceImapLogFileInExplorer_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.LocateFileInExplorer(_mainWindow_VM.SelectedSession.SourceImapLogFilePath);
		}

		private void CopySourceImapLogFilePath_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.CopyFilePath(_mainWindow_VM.SelectedSession.SourceImapLogFilePath);
		}

		private void LocateTargetImapLogFileInExplorer_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.LocateFileInExplorer(_mainWindow_VM.SelectedSession.TargetImapLogFilePath);
		}

		private void CopyTargetImapLogFilePath_Click(object sender, RoutedEventArgs e)
		{
			_mainWindow_VM.CopyFilePath(_mainWindow_VM.SelectedSession.TargetImapLogFilePath);
		}
	} // class
} // ns
