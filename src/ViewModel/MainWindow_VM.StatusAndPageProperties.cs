/*
 * Supplies part of the main window's view-model state: F6 pane cycling and keyboard focus jumps,
 * taskbar progress, a status bar with two layers of messages, and many bindable page and menu
 * visibility flags. F6PaneCycleForward and F6PaneCycleBackward step _f6PaneIndex around the pane
 * count and route through NavigateToF6Pane to the Jump methods, which do nothing while a
 * duplication process runs. Most stored properties raise PropertyChanged only when their value
 * really changes, and some also raise it for computed properties that read them. In the status
 * bar, a background message (permanent or timed) can be interrupted by transient messages, which
 * are staged in pending fields and shown by a timer. When interrupted, a timed background message
 * keeps its remaining time, and _ResumeBackgroundStatusBarMessage brings it back only if enough
 * time is left.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows.Threading;
using SyviZa.Interfaces;
using SyviZa.Tools;

namespace SyviZa.ViewModel
{
	public partial class MainWindow_VM : MVVM.Base_VM, INavigatorObserver
	{
		/// <summary>
		/// F6 navigation: focus the selected session tile and start keyboard navigation.
		/// </summary>
		public void JumpToSessionList()
		{
			// While _isDuplicatingProcessRunning is set, the request is ignored, so no list is
			// opened, nothing is saved and focus and selection stay as they are.
			if (_isDuplicatingProcessRunning)
				return;

			// The list is opened, and the project ini file saved, only when the list is closed and
			// the show/hide command is allowed. Enable_ShowHideSessionListMenu is false with no
			// project opened or when a settings, license or proxy page is selected, and then the
			// list stays closed.
			if (!SessionListIsOpen && Enable_ShowHideSessionListMenu)
			{
				ShowSessionList(true, true, false);
				Project.SaveProjectIniFile(true, -1);
			}

			LoadSessionSettingsPage();

			App.DoEvents();

			// With a filter active, the list box shows only some sessions, so the position is
			// looked up among its items. It is -1 when MainPage is null or the session is not
			// shown, and then nothing is selected. Without a filter, DisplayIndex is used as
			// one-based: DisplayIndex 3 selects index 2.
			if (_filteredSessions != null)
			{
				int idx = MainPage?.SessionListBox.Items.IndexOf(SelectedSession) ?? -1;
				if (idx >= 0)
					SelectSession(idx);
			}
			else
			{
				SelectSession(SelectedSession.DisplayIndex - 1);
			}

			// Focus is queued at Input priority, which WPF runs after pending Loaded and Render
			// work, so the selection change above has had a chance to create the item's container.
			// If ContainerFromItem still returns null, for example for a virtualized item, the
			// list box itself gets focus instead.
			MainPage?.Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Input,
				(Action)(() =>
				{
					if (MainPage.SessionListBox.ItemContainerGenerator.ContainerFromItem(SelectedSession) is ListBoxItem item)
					{
						item.Focus();
						// The focused item gets a visible focus rectangle through JumpFocusHelper,
						// and the list box is handed to it for navigation tracking. Both happen
						// only when a container was found.
						JumpFocusHelper.SetShowFocusRect(item, true);
						JumpFocusHelper.TrackListBoxNavigation(MainPage.SessionListBox);
					}
					else
					{
						MainPage.SessionListBox.Focus();
					}
				})
			);
		}

		/// <summary>
		/// F6 navigation: focus the first left bar button.
		/// </summary>
		public void JumpToLeftBar()
		{
			if (_isDuplicatingProcessRunning)
				return;

			MainPage?.FocusFirstLeftBarButton();
		}

		/// <summary>
		/// F6 navigation: focus the first status bar button.
		/// </summary>
		public void JumpToStatusBar()
		{
			if (_isDuplicatingProcessRunning)
				return;

			MainPage?.FocusFirstStatusBarButton();
		}

		/// <summary>
		/// Cycle forward through panes: Sessions → Source → Target → Filter → LeftBar → Sessions.
		/// </summary>
		public void F6PaneCycleForward()
		{
			// The index moves on even when the jump it leads to is ignored during duplication.
			// Example with a pane count of 5: index 4 wraps to (4 + 1) % 5 = 0, the session list.
			_f6PaneIndex = (_f6PaneIndex + 1) % UiConstants.F6PaneCount;
			NavigateToF6Pane(_f6PaneIndex);
		}

		/// <summary>
		/// Cycle backward through panes.
		/// </summary>
		public void F6PaneCycleBackward()
		{
			// Example with a pane count of 5: index 0 becomes (0 + 5 - 1) % 5 = 4, the LeftBar
			// case.
			_f6PaneIndex = (_f6PaneIndex + UiConstants.F6PaneCount - 1) % UiConstants.F6PaneCount; // adding the pane count avoids a negative modulo
			NavigateToF6Pane(_f6PaneIndex);
		}

		/// <summary>
		/// Indexes 0 to 4 map to the five jumps. Any other index matches no case and does nothing,
		/// so a pane count above 5 adds silent stops to the cycle.
		/// </summary>
		private void NavigateToF6Pane(int paneIndex)
		{
			switch (paneIndex)
			{
				case 0:
					JumpToSessionList();
					break;
				case 1:
					JumpToSource();
					break;
				case 2:
					JumpToTarget();
					break;
				case 3:
					JumpToFilter();
					break;
				case 4:
					JumpToLeftBar();
					break;
			}
		}

		/// <summary>
		/// This is a plain auto-property and raises no change notification.
		/// </summary>
		public int MaxConcurrentQueryConsoles { get; set; }

		/// <summary>
		/// This and the other Has* flags below have private setters, so only this class changes
		/// them. Each raises PropertyChanged only when the value really changes.
		/// </summary>
		public bool HasSessionReady
		{
			get
			{
				return _hasSessionReady;
			}
			private set
			{
				if (_hasSessionReady != value)
				{
					_hasSessionReady = value;
					NotifyPropertyChanged("HasSessionReady");
				}
			}
		}

		public bool HasSessionRunnable
		{
			get
			{
				return _hasSessionRunnable;
			}
			private set
			{
				if (_hasSessionRunnable != value)
				{
					_hasSessionRunnable = value;
					NotifyPropertyChanged("HasSessionRunnable");
				}
			}
		}

		/// <summary>
		/// The work runs synchronously on the application dispatcher and is skipped when
		/// Application.Current is null. With two or more sessions running, one taskbar bar cannot
		/// show each session's progress, so it is set to Indeterminate; otherwise it returns to
		/// Normal at 0. Any exception, including one from a null MainWindow or TaskbarItemInfo, is
		/// caught and ignored.
		/// </summary>
		public void ResetTaskbarItemInfo()
		{
			try
			{
				System.Windows.Application.Current?.Dispatcher.Invoke(delegate()
				{
					if (Project.HasTwoOrMoreSessionsRunning())
					{
						MainWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
					}
					else
					{
						MainWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
						MainWindow.TaskbarItemInfo.ProgressValue = 0.0;
					}
				});
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The value changes only when fewer than two sessions run and the given session is running
		/// below 100 percent: 45 percent becomes 0.45. The progress state is left alone, and at 100
		/// or above the previous value stays.
		/// </summary>
		public void UpdateTaskbarItemInfo(Session session)
		{
			try
			{
				System.Windows.Application.Current?.Dispatcher.Invoke(delegate()
				{
					if (!Project.HasTwoOrMoreSessionsRunning())
					{
						if (session != null && session.IsRunning && session.Progress.PercentProcessed < 100)
						{
							MainWindow.TaskbarItemInfo.ProgressValue = session.Progress.PercentProcessed / 100.0;
						}
					}
				});
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Besides its own name, it raises change notifications for the two menu-enable properties
		/// and calls NotifySessionSelectionChanged, because bindings to those read this state.
		/// </summary>
		public bool HasSessionRunning
		{
			get
			{
				return _hasSessionRunning;
			}
			private set
			{
				if (_hasSessionRunning != value)
				{
					_hasSessionRunning = value;
					NotifyPropertyChanged("HasSessionRunning");
					NotifyPropertyChanged("EnableImportSessionMenu");
					NotifyPropertyChanged("EnableAddFromTemplateMenu");
					NotifySessionSelectionChanged();
				}
			}
		}

		/// <summary>
		/// CanSelectSessionsForRun is computed from _hasConsoleRunning and has no backing field.
		/// This setter is therefore where its notification, and the notifications for the
		/// navigation, move and delete enables, must be raised.
		/// </summary>
		public bool HasConsoleRunning
		{
			get
			{
				return _hasConsoleRunning;
			}
			private set
			{
				if (_hasConsoleRunning != value)
				{
					_hasConsoleRunning = value;
					NotifyPropertyChanged("HasConsoleRunning");
					NotifyPropertyChanged("CanSelectSessionsForRun");
					NotifyPropertyChanged("IsBackwardNavAndNotRunningEnabled");
					NotifyPropertyChanged("IsForwardNavAndNotRunningEnabled");
					NotifyPropertyChanged("CanMoveSession");
					NotifyPropertyChanged("EnableDeleteProjectMenu");
				}
			}
		}

		public bool CanSelectSessionsForRun
		{
			get
			{
				return !_hasConsoleRunning;
			}
		}
		public bool HasConsoleStrictRunning
		{
			get
			{
				return _hasConsoleStrictRunning;
			}
			private set
			{
				if (_hasConsoleStrictRunning != value)
				{
					_hasConsoleStrictRunning = value;
					NotifyPropertyChanged("HasConsoleStrictRunning");
				}
			}
		}

		/// <summary>
		/// This setter stores the value without raising PropertyChanged, so a binding is not told
		/// when it changes.
		/// </summary>
		public bool HasSessionStopping
		{
			get
			{
				return _hasSessionStopping;
			}
			private set
			{
				if (_hasSessionStopping != value)
				{
					_hasSessionStopping = value;
				}
			}
		}
		public bool HasSessionPaused
		{
			get
			{
				return _hasSessionPaused;
			}
			private set
			{
				if (_hasSessionPaused != value)
				{
					_hasSessionPaused = value;
					NotifyPropertyChanged("HasSessionPaused");
				}
			}
		}
		public bool HasSessionActive
		{
			get
			{
				return _hasSessionActive;
			}
			private set
			{
				if (_hasSessionActive != value)
				{
					_hasSessionActive = value;
					NotifyPropertyChanged("HasSessionActive");
				}
			}
		}
		public bool HasSessionWaiting
		{
			get
			{
				return _hasSessionWaiting;
			}
			private set
			{
				if (_hasSessionWaiting != value)
				{
					_hasSessionWaiting = value;
					NotifyPropertyChanged("HasSessionWaiting");
				}
			}
		}

		// Run-all progress
		public bool ShowRunAllProgressBar
		{
			// This property has no setter. Code that changes _runAllInProgress must raise the
			// notification itself.
			get
			{
				return _runAllInProgress;
			}
		}
		/// <summary>
		/// The bar is drawn on a 150-unit scale: 3 of 12 done gives 150 × 3 / 12 = 37.5. A total of
		/// zero or less returns 0 before the division. Multiplying by 150.0 first keeps the
		/// division in floating point.
		/// </summary>
		public double RunAllProgressWidth
		{
			get
			{
				if (_runAllTotalCount <= 0)
					return 0;
				return 150.0 * _runAllCompletedCount / _runAllTotalCount;
			}
		}
		public string RunAllProgressText
		{
			get
			{
				// When there is no total, an empty string is returned. Otherwise the text reads
				// like "3 / 12".
				if (_runAllTotalCount <= 0)
					return "";
				return string.Format("{0} / {1}", _runAllCompletedCount, _runAllTotalCount);
			}
		}

		public bool HasAllSessionsPaused
		{
			get
			{
				return _hasAllSessionsPaused;
			}
			private set
			{
				if (_hasAllSessionsPaused != value)
				{
					_hasAllSessionsPaused = value;
					NotifyPropertyChanged("HasAllSessionsPaused");
				}
			}
		}

		/// <summary>
		/// This setter is public and raises no change notification.
		/// </summary>
		public bool HasQueryPauseAll
		{
			get
			{
				return _hasQueryPauseAll;
			}
			set
			{
				if (_hasQueryPauseAll != value)
				{
					_hasQueryPauseAll = value;
				}
			}
		}

		/// <summary>
		/// Reads SelectedSession without a null check, so a session is expected to be selected. It
		/// returns true unless that session reports IsNotReady.
		/// </summary>
		public bool CanDeleteSession
		{
			get
			{
				return !SelectedSession.IsNotReady;
			}
		}
		public bool ShowButton_ShowSessionList
		{
			get
			{
				// ShowButtonsBar, ShowFullViewMenu and ShowSessionMenu repeat this same seven-page
				// exclusion. A new full-screen page has to be added to each of them.
				return !IsHomePageSelected && !IsNewsPageSelected && !IsProjectSettingsPageSelected && !IsSyviZaSettingsPageSelected && !IsActivationLicensePage_Selected && !IsProxySettingsHttpPage_Selected && !IsProxySettingsImapPage_Selected;
			}
		}
		public bool ShowContinueToBasicSettingsButton
		{
			get
			{
				// The continue button is shown only on the project settings page or the
				// application settings page.
				return IsProjectSettingsPageSelected || IsSyviZaSettingsPageSelected;
			}
		}
		// Updates the window title text (project name / app name / license edition) for the current state.
		public void UpdateMainWindowTitle()
		{
			string text;
			// Outside the intro page, the title is built as "<project name> - <App.SyviZa>
			// <EditionName>", plus " Trial" for trial licenses. A null or empty project name is
			// left out together with its " - " separator. On the intro page, only App.SyviZa is
			// shown.
			if (_isInIntroPage == false)
			{
				text = ProjectSettings_VM.Get().Name ?? "";
				if (!string.IsNullOrEmpty(text))
					text += " - ";
				text += App.SyviZa + " " + A4MLicense.EditionName;
				if (A4MLicense.IsTrialVersion)
					text += " Trial";
			}
			else
			{
				text = App.SyviZa;
			}

			MainWindowTitle = text;
		}

		public bool ShowButtonsBar
		{
			get
			{
				return !IsHomePageSelected && !IsNewsPageSelected && !IsProjectSettingsPageSelected && !IsSyviZaSettingsPageSelected && !IsActivationLicensePage_Selected && !IsProxySettingsHttpPage_Selected && !IsProxySettingsImapPage_Selected;
			}
		}
		public bool ShowFullViewMenu
		{
			get
			{
				return !IsHomePageSelected && !IsNewsPageSelected && !IsProjectSettingsPageSelected && !IsSyviZaSettingsPageSelected && !IsActivationLicensePage_Selected && !IsProxySettingsHttpPage_Selected && !IsProxySettingsImapPage_Selected;
			}
		}
		public bool ShowFilterMenuSection
		{
			get
			{
				// Depends on SessionListIsOpen, whose setter raises this property's notification.
				return ShowFullViewMenu && SessionListIsOpen;
			}
		}
		public bool ShowSessionMenu
		{
			get
			{
				return !IsHomePageSelected && !IsNewsPageSelected && !IsProjectSettingsPageSelected && !IsSyviZaSettingsPageSelected && !IsActivationLicensePage_Selected && !IsProxySettingsHttpPage_Selected && !IsProxySettingsImapPage_Selected;
			}
		}
		public bool ShowSettingsMenu
		{
			get
			{
				return !IsHomePageSelected;
			}
		}
		public bool ShowMainPageOpacityMask
		{
			get
			{
				// The mask is hidden when the palette hides the gradient, and also on both
				// settings pages, regardless of the palette.
				return !Palette.Instance.HideGradient && !IsProjectSettingsPageSelected && !IsSyviZaSettingsPageSelected;
			}
		}
		public bool Enable_ShowHideSessionListMenu
		{
			get
			{
				// An opened project is required. Unlike the display flags above, the home and news
				// pages do not disable this command.
				return HasProjectOpened && !IsProjectSettingsPageSelected && !IsSyviZaSettingsPageSelected && !IsActivationLicensePage_Selected && !IsProxySettingsHttpPage_Selected && !IsProxySettingsImapPage_Selected;
			}
		}
		public bool ShowSourceDelegateSection
		{
			get
			{
				if (SelectedSession == null)
					return false;
				// "(None)" is compared as the value meaning no token file. All four conditions
				// must hold, and with the Microsoft 365 app-only mode on, the section is hidden.
				return SelectedSession.SessionSettings.SourceOAuthTokenFullFileName != "(None)" && MailFormatHelper.AcceptsDelegateAddress(SelectedSession.SessionSettings.SourceMailFormat) && A4MLicense.CanShowSourceDelegateSection && !SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode;
			}
		}
		public bool ShowTargetDelegateSection
		{
			get
			{
				if (SelectedSession == null)
					return false;
				// This check uses the target license flag, and there is no app-only check here.
				return SelectedSession.SessionSettings.TargetOAuthTokenFullFileName != "(None)" && MailFormatHelper.AcceptsDelegateAddress(SelectedSession.SessionSettings.TargetMailFormat) && A4MLicense.CanShowTargetDelegateSection;
			}
		}
		/// <summary>
		/// These Show*Section properties are computed and have no backing field. After a change to
		/// the session settings or the license flags they read, the matching Notify_ method must be
		/// called to refresh bindings.
		/// </summary>
		public void Notify_ShowSourceDelegateSection()
		{
			NotifyPropertyChanged("ShowSourceDelegateSection");
		}
		public void Notify_ShowTargetDelegateSection()
		{
			NotifyPropertyChanged("ShowTargetDelegateSection");
		}
		public bool ShowSourceNamespaceSection
		{
			get
			{
				// With no selected session, the ?. gives null, and null != "(None)" is true. The
				// result then depends only on the license flag.
				return SelectedSession?.SessionSettings.SourceImapFullFileName != "(None)" && A4MLicense.CanShowSourceNamespaceSection;
			}
		}
		public void Notify_ShowSourceNamespaceSection()
		{
			NotifyPropertyChanged("ShowSourceNamespaceSection");
		}
		public bool ShowTargetNamespaceSection
		{
			get
			{
				return SelectedSession?.SessionSettings.TargetImapFullFileName != "(None)" && A4MLicense.CanShowTargetNamespaceSection;
			}
		}
		public void Notify_ShowTargetNamespaceSection()
		{
			NotifyPropertyChanged("ShowTargetNamespaceSection");
		}
		public bool SessionListIsOpen
		{
			get
			{
				return _sessionListIsOpen;
			}
			set
			{
				if (_sessionListIsOpen != value)
				{
					_sessionListIsOpen = value;
					// Btn_ShowSessionList_Caption is notified here even though its field is not
					// changed, so the binding re-reads whatever caption is currently stored.
					NotifyPropertyChanged("SessionListIsOpen");
					NotifyPropertyChanged("Btn_ShowSessionList_Caption");
					NotifyPropertyChanged("ShowFilterButtonsVisible");
					NotifyPropertyChanged("ShowFilterMenuSection");
					NotifyPropertyChanged("ShowDarkModeMenuSeparator");
				}
			}
		}
		public string ShowHideSessionListMenu
		{
			get
			{
				return _showHideSessionListMenu;
			}
			set
			{
				if (_showHideSessionListMenu != value)
				{
					_showHideSessionListMenu = value;
					NotifyPropertyChanged("ShowHideSessionListMenu");
				}
			}
		}
		public bool ShowPageCloseButton
		{
			get
			{
				return _showPageCloseButton;
			}
			set
			{
				if (_showPageCloseButton != value)
				{
					_showPageCloseButton = value;
					NotifyPropertyChanged("ShowPageCloseButton");
					// After the notification, the session items are also refreshed through
					// UpdateUI_SessionsItems.
					UpdateUI_SessionsItems();
				}
			}
		}
		public bool IsNewProjectMode
		{
			get
			{
				return _isNewProjectMode;
			}
			set
			{
				if (_isNewProjectMode != value)
				{
					_isNewProjectMode = value;
					NotifyPropertyChanged("IsNewProjectMode");
				}
			}
		}
		public bool ShowTopMenuLink
		{
			get
			{
				return _showTopMenuLink;
			}
			set
			{
				if (_showTopMenuLink != value)
				{
					_showTopMenuLink = value;
					NotifyPropertyChanged("ShowTopMenuLink");
				}
			}
		}
		public bool ShowMainPageLogo
		{
			get
			{
				return _showMainPageLogo;
			}
			set
			{
				if (_showMainPageLogo != value)
				{
					_showMainPageLogo = value;
					NotifyPropertyChanged("ShowMainPageLogo");
				}
			}
		}
		public bool ShowHorizontalStatView
		{
			get
			{
				return _showHorizontalStatView;
			}
			set
			{
				if (_showHorizontalStatView != value)
				{
					_showHorizontalStatView = value;
					NotifyPropertyChanged("ShowHorizontalStatView");
				}
			}
		}
		public string MainWindowTitle
		{
			get
			{
				return _mainWindowTitle;
			}
			set
			{
				if (_mainWindowTitle != value)
				{
					_mainWindowTitle = value;
					NotifyPropertyChanged("MainWindowTitle");
				}
			}
		}
		public string TopRightTitle
		{
			get
			{
				return _topRightTitle;
			}
			set
			{
				if (_topRightTitle != value)
				{
					_topRightTitle = value;
					NotifyPropertyChanged("TopRightTitle");
				}
			}
		}

		public bool ShowRankSessionSection
		{
			get
			{
				return _showRankSessionSection;
			}
			set
			{
				if (_showRankSessionSection != value)
				{
					_showRankSessionSection = value;
					NotifyPropertyChanged("ShowRankSessionSection");
				}
			}
		}
		public bool ShowProxySection
		{
			get
			{
				return _showProxySection;
			}
			set
			{
				if (_showProxySection != value)
				{
					_showProxySection = value;
					NotifyPropertyChanged("ShowProxySection");
				}
			}
		}
		public string ProxySection
		{
			get
			{
				return _proxySection;
			}
			set
			{
				if (_proxySection != value)
				{
					_proxySection = value;
					NotifyPropertyChanged("ProxySection");
				}
			}
		}
		public string RankSession
		{
			get
			{
				return _rankSession;
			}
			set
			{
				if (_rankSession != value)
				{
					_rankSession = value;
					NotifyPropertyChanged("RankSession");
				}
			}
		}

		public string ProcessingProgressMessage
		{
			get
			{
				return _processingProgressMessage;
			}
			set
			{
				if (_processingProgressMessage != value)
				{
					_processingProgressMessage = value;
					NotifyPropertyChanged("ProcessingProgressMessage");
				}
			}
		}

		public string StatusBarMessage
		{
			get
			{
				return _statusBarMessage;
			}
			set
			{
				if (_statusBarMessage != value)
				{
					_statusBarMessage = value;
					NotifyPropertyChanged("StatusBarMessage");
					// HasStatusBarMessage is derived from the same field, so it is notified along
					// with it. It is false for null or empty text.
					NotifyPropertyChanged("HasStatusBarMessage");
				}
			}
		}
		public bool HasStatusBarMessage
		{
			get
			{
				return !string.IsNullOrEmpty(_statusBarMessage);

			}
		}
		public bool StatusBarMessageIsHighlighted
		{
			get
			{
				return _statusBarMessageIsHighlighted;
			}
			set
			{
				if (_statusBarMessageIsHighlighted != value)
				{
					_statusBarMessageIsHighlighted = value;
					NotifyPropertyChanged("StatusBarMessageIsHighlighted");
				}
			}
		}

		public void SaveAllIniFiles()
		{
			// With no project, nothing is saved and no message is shown. Each session's ini file
			// is written before the project's. A null Sessions list skips only the session loop.
			if (Project == null)
				return;

			if (Project.Sessions != null)
			{
				foreach (Session session in Project.Sessions)
					session.SaveSessionIniFile(false, false);
			}

			Project.SaveProjectIniFile(false, -1);
			_ShowStatusBarMessage("Project and sessions saved", 4);
		}

		public bool ShowSaveAllMenu
		{
			get { return App.SaveProjectAndSessionsEnabled; }
		}

		/// <summary>
		/// Shows a transient message on top of any background message. It clears the run-all hint
		/// flag and doubles the duration for long text (4 seconds becomes 8). The text is not
		/// written to StatusBarMessage here: it is stored in the pending fields and the show timer
		/// is restarted, so a second call before that timer ticks replaces the first message.
		/// </summary>
		private void _ShowStatusBarMessage(string message, int durationSeconds = 4, bool highlighted = false)
		{
			_runAllHintShowing = false;
			if (message != null && message.Length > UiConstants.StatusBarLongMessageThreshold)
				durationSeconds *= 2;
			// A running timed background message is paused and its remaining time kept, at no less
			// than zero. Example: 3 seconds into a 10-second message, 7000 ms remain. A permanent
			// message has no running timer, so its stored values are left alone.
			if (_dispatcherTimer_StatusBarBackground.IsEnabled)
			{
				_dispatcherTimer_StatusBarBackground.Stop();
				_backgroundStatusBarMessageRemainingMs = (_backgroundStatusBarMessageExpiry - DateTime.Now).TotalMilliseconds;
				if (_backgroundStatusBarMessageRemainingMs < 0)
					_backgroundStatusBarMessageRemainingMs = 0;
			}
			_dispatcherTimer_StatusBarMessage.Stop();
			_dispatcherTimer_StatusBarMessageShow.Stop();
			_dispatcherTimer_StatusBarBackgroundResume.Stop();
			_pendingStatusBarMessage = message;
			_pendingStatusBarMessageIsHighlighted = highlighted;
			_pendingStatusBarMessageDurationSeconds = durationSeconds;
			_dispatcherTimer_StatusBarMessageShow.Start();
		}

		/// <summary>
		/// Shows a background message at once and stops all four timers, so a pending transient
		/// message is dropped. A duration of zero or less makes the message permanent. Otherwise
		/// the timer is set to the whole span: 10 seconds gives an interval of 10000 ms and an
		/// expiry 10 seconds from now.
		/// </summary>
		private void _ShowStatusBarBackground(string message, bool highlighted = false, int durationSeconds = 0)
		{
			_dispatcherTimer_StatusBarMessage.Stop();
			_dispatcherTimer_StatusBarMessageShow.Stop();
			_dispatcherTimer_StatusBarBackground.Stop();
			_dispatcherTimer_StatusBarBackgroundResume.Stop();
			_backgroundStatusBarMessage = message;
			_backgroundStatusBarMessageIsHighlighted = highlighted;
			_backgroundStatusBarMessageIsPermanent = durationSeconds <= 0;
			StatusBarMessageIsHighlighted = highlighted;
			StatusBarMessage = message;
			if (!_backgroundStatusBarMessageIsPermanent)
			{
				_backgroundStatusBarMessageRemainingMs = durationSeconds * 1000.0;
				_backgroundStatusBarMessageExpiry = DateTime.Now.AddMilliseconds(_backgroundStatusBarMessageRemainingMs);
				_dispatcherTimer_StatusBarBackground.Interval = TimeSpan.FromMilliseconds(_backgroundStatusBarMessageRemainingMs);
				_dispatcherTimer_StatusBarBackground.Start();
			}
		}

		private void _ResumeBackgroundStatusBarMessage()
		{
			// A timed background message comes back only with at least 8000 ms left: 12000 ms
			// remaining is restored, while the 7000 ms in the earlier example is dropped. When it
			// comes back, its expiry is counted again from now, so time spent hidden does not use
			// it up. In every other case the background message is cleared and the bar emptied.
			if (_backgroundStatusBarMessage != null && (_backgroundStatusBarMessageIsPermanent || _backgroundStatusBarMessageRemainingMs >= 8000.0))
			{
				StatusBarMessageIsHighlighted = _backgroundStatusBarMessageIsHighlighted;
				StatusBarMessage = _backgroundStatusBarMessage;
				if (!_backgroundStatusBarMessageIsPermanent)
				{
					_backgroundStatusBarMessageExpiry = DateTime.Now.AddMilliseconds(_backgroundStatusBarMessageRemainingMs);
					_dispatcherTimer_StatusBarBackground.Interval = TimeSpan.FromMilliseconds(_backgroundStatusBarMessageRemainingMs);
					_dispatcherTimer_StatusBarBackground.Start();
				}
			}
			else
			{
				_backgroundStatusBarMessage = null;
				StatusBarMessageIsHighlighted = false;
				StatusBarMessage = "";
			}
		}

		private void _ClearRunAllHint()
		{
			// Does nothing unless _runAllHintShowing is set, so other messages are left alone.
			if (!_runAllHintShowing)
				return;

			_runAllHintShowing = false;
			_dispatcherTimer_StatusBarMessageShow.Stop();
			_dispatcherTimer_StatusBarMessage.Stop();
			StatusBarMessage = "";
			StatusBarMessageIsHighlighted = false;
			// Stop followed by Start restarts the resume timer from a full interval, even if it
			// was already running.
			_dispatcherTimer_StatusBarBackgroundResume.Stop();
			_dispatcherTimer_StatusBarBackgroundResume.Start();
		}

		public void ShowF1HintIfNeeded()
		{
			// The phase is worked out from the count before it is increased. Example with a
			// maximum of 5: a count of 0 shows a permanent hint, counts 1 to 4 use the timed
			// duration, and from 5 on F1HintDurationSeconds applies. The stored count stops at the
			// maximum, so the final phase repeats on every later launch.
			int count = Gui.Get().F1HintDisplayCount;
			bool isFirstLaunch = count == 0;
			bool isLongPhase = count >= 1 && count < UiConstants.F1HintMaxDisplays;

			if (count < UiConstants.F1HintMaxDisplays)
			{
				Gui.Get().F1HintDisplayCount = count + 1;
				Gui.Get().SaveGuiIniFile();
			}

			// A new timer is created on each call and bound to Dispatcher.CurrentDispatcher, the
			// calling thread's dispatcher, so this method is meant to be called on the UI thread.
			// The timer stops in its first tick, so the hint appears once, after F1HintDelayMs.
			_dispatcherTimer_F1Hint = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher.CurrentDispatcher);
			_dispatcherTimer_F1Hint.Interval = TimeSpan.FromMilliseconds(UiConstants.F1HintDelayMs);
			_dispatcherTimer_F1Hint.Tick += (s, _) =>
			{
				_dispatcherTimer_F1Hint.Stop();
				if (isFirstLaunch)
					_ShowStatusBarBackground("F1 for context-sensitive help", highlighted: true);
				else if (isLongPhase)
					_ShowStatusBarBackground("F1 for context-sensitive help", highlighted: true, durationSeconds: UiConstants.F1HintTimedDurationSeconds);
				else
					_ShowStatusBarBackground("F1 for context-sensitive help", highlighted: true, durationSeconds: UiConstants.F1HintDurationSeconds);
			};
			_dispatcherTimer_F1Hint.Start();
		}

		public int ProcessingProgressPanelZIndex
		{
			get
			{
				return _processingProgressPanelZIndex;
			}
			set
			{
				if (_processingProgressPanelZIndex != value)
				{
					_processingProgressPanelZIndex = value;
					NotifyPropertyChanged("ProcessingProgressPanelZIndex");
				}
			}
		}

		public double ProcessingProgressPanelOpacity
		{
			get
			{
				return _processingProgressPanelOpacity;
			}
			set
			{
				if (_processingProgressPanelOpacity != value)
				{
					_processingProgressPanelOpacity = value;
					NotifyPropertyChanged("ProcessingProgressPanelOpacity");
				}
			}
		}
		public int ProcessingProgressPanelBorderThickness
		{
			get
			{
				return _processingProgressPanelBorderThickness;
			}
			set
			{
				if (_processingProgressPanelBorderThickness != value)
				{
					_processingProgressPanelBorderThickness = value;
					NotifyPropertyChanged("ProcessingProgressPanelBorderThickness");
				}
			}
		}
		public bool ShowProcessingProgressBar
		{
			get
			{
				return _showProcessingProgressBar;
			}
			set
			{
				if (_showProcessingProgressBar != value)
				{
					_showProcessingProgressBar = value;
					NotifyPropertyChanged("ShowProcessingProgressBar");
				}
			}
		}
		public int ProcessingProgress
		{
			get
			{
				return _processingProgress;
			}
			set
			{
				if (_processingProgress != value)
				{
					_processingProgress = value;
					NotifyPropertyChanged("ProcessingProgress");
				}
			}
		}
		public bool ShowProcessingProgressCancel
		{
			get
			{
				return _showProcessingProgressCancel;
			}
			set
			{
				if (_showProcessingProgressCancel != value)
				{
					_showProcessingProgressCancel = value;
					NotifyPropertyChanged("ShowProcessingProgressCancel");
				}
			}
		}

		public string Btn_ShowSessionList_Caption
		{
			get
			{
				return _btn_ShowSessionList_Caption;
			}
			set
			{
				if (_btn_ShowSessionList_Caption != value)
				{
					_btn_ShowSessionList_Caption = value;
					NotifyPropertyChanged("Btn_ShowSessionList_Caption");
				}
			}
		}

		public string OpenCloseSearchBoxFolderAssistantText
		{
			get
			{
				return _openCloseSearchBoxFolderAssistantText;
			}
			set
			{
				if (_openCloseSearchBoxFolderAssistantText != value)
				{
					_openCloseSearchBoxFolderAssistantText = value;
					NotifyPropertyChanged("OpenCloseSearchBoxFolderAssistantText");
				}
			}
		}
		public string OpenCloseSearchBoxItemAssistantText
		{
			get
			{
				return _openCloseSearchBoxItemAssistantText;
			}
			set
			{
				if (_openCloseSearchBoxItemAssistantText != value)
				{
					_openCloseSearchBoxItemAssistantText = value;
					NotifyPropertyChanged("OpenCloseSearchBoxItemAssistantText");
				}
			}
		}

		public bool ShowStartMenu
		{
			get
			{
				return _showStartMenu;
			}
			set
			{
				if (_showStartMenu != value)
				{
					_showStartMenu = value;
					NotifyPropertyChanged("ShowStartMenu");
				}
			}
		}

		public bool ShowStandardMenu
		{
			get
			{
				return _showStandardMenu;
			}
			set
			{
				if (_showStandardMenu != value)
				{
					_showStandardMenu = value;
					NotifyPropertyChanged("ShowStandardMenu");
				}
			}
		}
		public bool ShowCreateLicenseSignatureMenuItem
		{
			get
			{
				return _showCreateLicenseSignatureMenuItem;
			}
			set
			{
				if (_showCreateLicenseSignatureMenuItem != value)
				{
					_showCreateLicenseSignatureMenuItem = value;
					NotifyPropertyChanged("ShowCreateLicenseSignatureMenuItem");
				}
			}
		}

		public LogCollection ProgressLogLines
		{
			get
			{
				return _progressLogLines;
			}
			private set
			{
				if (_progressLogLines != value)
				{
					_progressLogLines = value;
					NotifyPropertyChanged("ProgressLogLines");
				}
			}
		}
		public LogCollection ErrorLogLines
		{
			get
			{
				return _errorLogLines;
			}
			private set
			{
				if (_errorLogLines != value)
				{
					_errorLogLines = value;
					NotifyPropertyChanged("ErrorLogLines");
				}
			}
		}

		/// <summary>
		/// This setter and the next two store the value without raising PropertyChanged.
		/// </summary>
		public bool IsActivationLicense_IntroPageSelected
		{
			get
			{
				return _isActivationLicense_IntroPageSelected;
			}
			set
			{
				if (_isActivationLicense_IntroPageSelected != value)
				{
					_isActivationLicense_IntroPageSelected = value;
				}
			}
		}
		public bool IsActivationLicensePage_Selected
		{
			get
			{
				return _isActivationLicensePage_Selected;
			}
			set
			{
				if (_isActivationLicensePage_Selected != value)
				{
					_isActivationLicensePage_Selected = value;
				}
			}
		}

		public bool IsProxySettingsHttpIntroPage_Selected
		{
			get
			{
				return _isProxySettingsHttpIntroPage_Selected;
			}
			set
			{
				if (_isProxySettingsHttpIntroPage_Selected != value)
				{
					_isProxySettingsHttpIntroPage_Selected = value;
				}
			}
		}
		public bool IsProxySettingsHttpPage_Selected
		{
			get
			{
				return _isProxySettingsHttpPage_Selected;
			}
			set
			{
				if (_isProxySettingsHttpPage_Selected != value)
				{
					_isProxySettingsHttpPage_Selected = value;
					NotifyPropertyChanged("IsProxySettingsHttpPage_Selected");
				}
			}
		}

		public bool IsProxySettingsImapPage_Selected
		{
			get
			{
				return _isProxySettingsImapPage_Selected;
			}
			set
			{
				if (_isProxySettingsImapPage_Selected != value)
				{
					_isProxySettingsImapPage_Selected = value;
					NotifyPropertyChanged("IsProxySettingsImapPage_Selected");
				}
			}
		}

		public bool IsSessionSettingsPageSelected
		{
			get
			{
				return _isSessionSettingsPageSelected;
			}
			set
			{
				if (_isSessionSettingsPageSelected != value)
				{
					_isSessionSettingsPageSelected = value;
					NotifyPropertyChanged("IsSessionSettingsPageSelected");
				}
			}
		}

		public bool IsSessionProgressPageSelected
		{
			get
			{
				return _isSessionProgressPageSelected;
			}
			set
			{
				if (_isSessionProgressPageSelected != value)
				{
					_isSessionProgressPageSelected = value;
					NotifyPropertyChanged("IsSessionProgressPageSelected");
				}
			}
		}

		public bool IsSessionProgressLogPageSelected
		{
			get
			{
				return _isSessionProgressLogPageSelected;
			}
			set
			{
				if (_isSessionProgressLogPageSelected != value)
				{
					_isSessionProgressLogPageSelected = value;
					NotifyPropertyChanged("IsSessionProgressLogPageSelected");
				}
			}
		}

		public bool IsSessionErrorLogPageSelected
		{
			get
			{
				return _isSessionErrorLogPageSelected;
			}
			set
			{
				if (_isSessionErrorLogPageSelected != value)
				{
					_isSessionErrorLogPageSelected = value;
					NotifyPropertyChanged("IsSessionErrorLogPageSelected");
				}
			}
		}

		/// <summary>
		/// Computed from four page flags. None of their setters raise this property's notification.
		/// </summary>
		public bool IsSessionPageSelected
		{
			get
			{
				return IsSessionSettingsPageSelected || IsSessionProgressPageSelected || IsSessionProgressLogPageSelected || IsSessionErrorLogPageSelected;
			}
		}

		public bool IsProjectSettingsPageSelected
		{
			get
			{
				return _isProjectSettingsPageSelected;
			}
			set
			{
				if (_isProjectSettingsPageSelected != value)
				{
					_isProjectSettingsPageSelected = value;
					NotifyPropertyChanged("IsProjectSettingsPageSelected");
				}
			}
		}

		public bool IsHomePageSelected
		{
			get
			{
				return _isHomePageSelected;
			}
			set
			{
				if (_isHomePageSelected != value)
				{
					_isHomePageSelected = value;
					NotifyPropertyChanged("IsHomePageSelected");
				}
			}
		}

		public bool IsNewsPageSelected
		{
			get
			{
				return _isNewsPageSelected;
			}
			set
			{
				if (_isNewsPageSelected != value)
				{
					_isNewsPageSelected = value;
					NotifyPropertyChanged("IsNewsPageSelected");
				}
			}
		}

		public bool IsSyviZaSettingsPageSelected
		{
			get
			{
				return _isSyviZaSettingsPageSelected;
			}
			set
			{
				if (_isSyviZaSettingsPageSelected != value)
				{
					_isSyviZaSettingsPageSelected = value;
					NotifyPropertyChanged("IsSyviZaSettingsPageSelected");
				}
			}
		}

		/// <summary>
		/// The Show* test flags can only be changed inside this class. The matching Check* flags
		/// are public and notify on change.
		/// </summary>
		public bool ShowTestEnterpriseTrial
		{
			get
			{
				return _showTestEnterpriseTrial;
			}
			private set
			{
				if (_showTestEnterpriseTrial != value)
				{
					_showTestEnterpriseTrial = value;
					NotifyPropertyChanged("ShowTestEnterpriseTrial");
				}
			}
		}
		public bool CheckTestEnterpriseTrial
		{
			get
			{
				return _checkTestEnterpriseTrial;
			}
			set
			{
				if (_checkTestEnterpriseTrial != value)
				{
					_checkTestEnterpriseTrial = value;
					NotifyPropertyChanged("CheckTestEnterpriseTrial");
				}
			}
		}

		public bool ShowTestEnterprise
		{
			get
			{
				return _showTestEnterprise;
			}
			private set
			{
				if (_showTestEnterprise != value)
				{
					_showTestEnterprise = value;
					NotifyPropertyChanged("ShowTestEnterprise");
				}
			}
		}
		public bool CheckTestEnterprise
		{
			get
			{
				return _checkTestEnterprise;
			}
			set
			{
				if (_checkTestEnterprise != value)
				{
					_checkTestEnterprise = value;
					NotifyPropertyChanged("CheckTestEnterprise");
				}
			}
		}
	}
}
