/*
 * Holds the enable and visibility flags that the main window's toolbar buttons and menu items bind
 * to. UpdateUI_SessionsItems recomputes most of them in one pass from the session and page state
 * flags. Each private setter raises a property-change notification only when the value actually
 * changes. Back and forward navigation combines stored flags with console state, and while a
 * console runs it asks the Navigator for a target that is not a restricted settings page. The part
 * also caches a news query and defines a DispatcherTimer that carries a Session and a
 * BackgroundWorker with extra flags.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows.Threading;
using SyviZa.Controls;
using SyviZa.Interfaces;
using SyviZa.Model;
using MVVM;
using SyviZa.Tools;
using SyviZa.View;
using Timer = System.Timers.Timer;

namespace SyviZa.ViewModel
{
	public partial class MainWindow_VM: Base_VM, INavigatorObserver
	{
		private static MainWindow_VM _MainWindow_VM = null;

		/// <summary>
		/// Static, so one lock object of each kind is shared by every instance of the view model.
		/// </summary>
		private static readonly object _lockProgressLog = new object();
		private static readonly object _lockErrorLog = new object();
		private static readonly object _lockSession = new object();

		/// <summary>
		/// Like the other private setters here, it compares before assigning, so a repeated refresh
		/// with an unchanged value raises no PropertyChanged.
		/// </summary>
		public bool ShowPauseAllButton
		{
			get
			{
				return _showPauseAllButton;
			}
			private set
			{
				if (_showPauseAllButton != value)
				{
					_showPauseAllButton = value;
					NotifyPropertyChanged("ShowPauseAllButton");
				}
			}
		}

		public bool ShowStopAllButton
		{
			get
			{
				return _showStopAllButton;
			}
			private set
			{
				if (_showStopAllButton != value)
				{
					_showStopAllButton = value;
					NotifyPropertyChanged("ShowStopAllButton");
				}
			}
		}

		public bool EnableStopAllButton
		{
			get
			{
				return _enableStopAllButton;
			}
			private set
			{
				if (_enableStopAllButton != value)
				{
					_enableStopAllButton = value;
					NotifyPropertyChanged("EnableStopAllButton");
				}
			}
		}

		public bool EnableSessionsButton
		{
			get
			{
				return _enableSessionsButton;
			}
			private set
			{
				if (_enableSessionsButton != value)
				{
					_enableSessionsButton = value;
					NotifyPropertyChanged("EnableSessionsButton");
				}
			}
		}

		public bool EnableProjectButton
		{
			get
			{
				return _enableProjectButton;
			}
			private set
			{
				if (_enableProjectButton != value)
				{
					_enableProjectButton = value;
					NotifyPropertyChanged("EnableProjectButton");
				}
			}
		}

		public bool EnableOptionsButton
		{
			get
			{
				return _enableOptionsButton;
			}
			private set
			{
				if (_enableOptionsButton != value)
				{
					_enableOptionsButton = value;
					NotifyPropertyChanged("EnableOptionsButton");
				}
			}
		}

		public bool EnableNewProjectMenu
		{
			get
			{
				return _enableNewProjectMenu;
			}
			private set
			{
				if (_enableNewProjectMenu != value)
				{
					_enableNewProjectMenu = value;
					NotifyPropertyChanged("EnableNewProjectMenu");
				}
			}
		}

		public bool EnableOpenProjectMenu
		{
			get
			{
				return _enableOpenProjectMenu;
			}
			private set
			{
				if (_enableOpenProjectMenu != value)
				{
					_enableOpenProjectMenu = value;
					NotifyPropertyChanged("EnableOpenProjectMenu");
				}
			}
		}

		/// <summary>
		/// Computed on every read from _isInIntroPage and HasConsoleRunning. Having no setter, it
		/// raises no change notification of its own in this part.
		/// </summary>
		public bool EnableDeleteProjectMenu
		{
			get
			{
				return !_isInIntroPage && !HasConsoleRunning;
			}
		}

		public bool EnableProjectCopyMenu
		{
			get
			{
				return _enableProjectCopyMenu;
			}
			private set
			{
				if (_enableProjectCopyMenu != value)
				{
					_enableProjectCopyMenu = value;
					NotifyPropertyChanged("EnableProjectCopyMenu");
				}
			}
		}

		public bool CanCloseProject
		{
			get
			{
				return _canCloseProject;
			}
			private set
			{
				if (_canCloseProject != value)
				{
					_canCloseProject = value;
					NotifyPropertyChanged("CanCloseProject");
				}
			}
		}

		public bool EnableRecentProjectsMenu
		{
			get
			{
				return _enableRecentProjectsMenu;
			}
			private set
			{
				if (_enableRecentProjectsMenu != value)
				{
					_enableRecentProjectsMenu = value;
					NotifyPropertyChanged("EnableRecentProjectsMenu");
				}
			}
		}

		public bool EnableSessionSettingsMenu
		{
			get
			{
				return _enableSessionSettingsMenu;
			}
			private set
			{
				if (_enableSessionSettingsMenu != value)
				{
					_enableSessionSettingsMenu = value;
					NotifyPropertyChanged("EnableSessionSettingsMenu");
				}
			}
		}

		public bool EnableProjectSettingsMenu
		{
			get
			{
				return _enableProjectSettingsMenu;
			}
			private set
			{
				if (_enableProjectSettingsMenu != value)
				{
					_enableProjectSettingsMenu = value;
					NotifyPropertyChanged("EnableProjectSettingsMenu");
				}
			}
		}

		public bool EnableSyviZaSettingsMenu
		{
			get
			{
				return _enableSyviZaSettingsMenu;
			}
			private set
			{
				if (_enableSyviZaSettingsMenu != value)
				{
					_enableSyviZaSettingsMenu = value;
					NotifyPropertyChanged("EnableSyviZaSettingsMenu");
				}
			}
		}

		public bool EnableProxySettingsMenu
		{
			get
			{
				return _enableProxySettingsMenu;
			}
			private set
			{
				if (_enableProxySettingsMenu != value)
				{
					_enableProxySettingsMenu = value;
					NotifyPropertyChanged("EnableProxySettingsMenu");
				}
			}
		}

		public bool ShowAddMenu
		{
			get
			{
				return _showAddMenu;
			}
			private set
			{
				if (_showAddMenu != value)
				{
					_showAddMenu = value;
					NotifyPropertyChanged("ShowAddMenu");
				}
			}
		}

		public bool ShowDuplicateMenu
		{
			get
			{
				return _showDuplicateMenu;
			}
			private set
			{
				if (_showDuplicateMenu != value)
				{
					_showDuplicateMenu = value;
					NotifyPropertyChanged("ShowDuplicateMenu");
				}
			}
		}

		public bool ShowDeleteMenu
		{
			get
			{
				return _showDeleteMenu;
			}
			private set
			{
				if (_showDeleteMenu != value)
				{
					_showDeleteMenu = value;
					NotifyPropertyChanged("ShowDeleteMenu");
				}
			}
		}

		public bool EnableDeleteMenu
		{
			get
			{
				return _enableDeleteMenu;
			}
			private set
			{
				if (_enableDeleteMenu != value)
				{
					_enableDeleteMenu = value;
					NotifyPropertyChanged("EnableDeleteMenu");
				}
			}
		}

		public bool ShowResetMenu
		{
			get
			{
				return _showResetMenu;
			}
			private set
			{
				if (_showResetMenu != value)
				{
					_showResetMenu = value;
					NotifyPropertyChanged("ShowResetMenu");
				}
			}
		}

		public bool EnableResetMenu
		{
			get
			{
				return _enableResetMenu;
			}
			private set
			{
				if (_enableResetMenu != value)
				{
					_enableResetMenu = value;
					NotifyPropertyChanged("EnableResetMenu");
				}
			}
		}

		/// <summary>
		/// Read straight from an App setting on each access, with no notification, so bindings only
		/// see the value they read at binding time or on a later refresh.
		/// </summary>
		public bool ShowImportSessionMenu
		{
			get
			{
				return App.ImportSessionMenuEnabled;
			}
		}

		public bool ShowSaveProjectAsMenu
		{
			get
			{
				return App.SaveProjectAsEnabled;
			}
		}

		public bool ShowRunAllMenu
		{
			get
			{
				return _showRunAllMenu;
			}
			private set
			{
				if (_showRunAllMenu != value)
				{
					_showRunAllMenu = value;
					NotifyPropertyChanged("ShowRunAllMenu");
				}
			}
		}

		public bool ShowResumeAllMenu
		{
			get
			{
				return _showResumeAllMenu;
			}
			private set
			{
				if (_showResumeAllMenu != value)
				{
					_showResumeAllMenu = value;
					NotifyPropertyChanged("ShowResumeAllMenu");
				}
			}
		}

		public bool ShowPauseAllMenu
		{
			get
			{
				return _showPauseAllMenu;
			}
			private set
			{
				if (_showPauseAllMenu != value)
				{
					_showPauseAllMenu = value;
					NotifyPropertyChanged("ShowPauseAllMenu");
				}
			}
		}

		public bool ShowStopAllMenu
		{
			get
			{
				return _showStopAllMenu;
			}
			private set
			{
				if (_showStopAllMenu != value)
				{
					_showStopAllMenu = value;
					NotifyPropertyChanged("ShowStopAllMenu");
				}
			}
		}

		public bool EnableStopAllMenu
		{
			get
			{
				return _enableStopAllMenu;
			}
			private set
			{
				if (_enableStopAllMenu != value)
				{
					_enableStopAllMenu = value;
					NotifyPropertyChanged("EnableStopAllMenu");
				}
			}
		}

		public bool ShowSelectSessionMenu
		{
			get
			{
				return _showSelectSessionMenu;
			}
			private set
			{
				if (_showSelectSessionMenu != value)
				{
					_showSelectSessionMenu = value;
					NotifyPropertyChanged("ShowSelectSessionMenu");
				}
			}
		}

		public bool ShowSessionMoveMenu
		{
			get
			{
				return _showSessionMoveMenu;
			}
			private set
			{
				if (_showSessionMoveMenu != value)
				{
					_showSessionMoveMenu = value;
					NotifyPropertyChanged("ShowSessionMoveMenu");
				}
			}
		}

		/// <summary>
		/// Keeps the settings pages off tabs the current license disallows. For example, if the AI
		/// tab is selected and A4MLicense.CanUseAi is false, the General tab is selected instead.
		/// The PDF tab is handled the same way, and the project settings page falls back to its
		/// Project tab.
		/// </summary>
		public void UpdateUI_Pages()
		{
			if ((SyviZaSettingsPage.AiTab.IsSelected && !A4MLicense.CanUseAi) || (SyviZaSettingsPage.PdfTab.IsSelected && !A4MLicense.CanUsePdfFormat))
			{
				SyviZaSettingsPage.GeneralTab.IsSelected = true;
			}

			if ((ProjectSettingsPage.AiTab.IsSelected && !A4MLicense.CanUseAi) || (ProjectSettingsPage.PdfTab.IsSelected && !A4MLicense.CanUsePdfFormat))
			{
				ProjectSettingsPage.ProjectTab.IsSelected = true;
			}
		}

		public void UpdateUI_SessionsItems()
		{
			// While a project is loading, nothing is recomputed and every flag keeps its previous
			// value until the next call after IsLoadingProject is cleared.
			if (IsLoadingProject)
			{
				return;
			}

			// Runs first so the flags read below, such as HasTwoOrMoreSessions and
			// HasSessionPaused, reflect the current sessions before any button state is derived
			// from them.
			UpdateMainSessionFlags();
			
			ShowAddButton = true;
			EnableAddButton = !AreSessionListCommandsBlockedByRunAllGraying;
			
			ShowDuplicateButton = true;
			EnableDuplicateButton = !AreSessionListCommandsBlockedByRunAllGraying;
			// Delete and Reset share one slot. With two or more sessions and no console running,
			// Delete is shown. With a single idle session, Reset is shown instead. While a console
			// runs, neither is shown.
			ShowDeleteButton = HasTwoOrMoreSessions && !HasConsoleRunning;
			EnableDeleteButton = HasTwoOrMoreSessions && !HasConsoleRunning;
			ShowResetButton = !HasTwoOrMoreSessions && !HasConsoleRunning;
			ShowRunSeparator = !HasConsoleRunning;
			
			ShowRunAllSeparator = SessionListIsOpen && HasTwoOrMoreSessions;
			ShowRunAllButton = SessionListIsOpen && HasTwoOrMoreSessions && !HasConsoleRunning;
			// When the checkboxes are hidden, Run All is always enabled. When they are shown, its
			// state follows CanDeselectAllSessions.
			EnableRunAllButton = !ShowSessionCheckboxes || CanDeselectAllSessions;
			ShowResumeAllButton = SessionListIsOpen && HasTwoOrMoreSessions && HasSessionPaused;
			// Resume All and Pause All can both appear at once. With three sessions, one paused
			// and the others running, HasSessionPaused is true and HasAllSessionsPaused is false,
			// so both buttons show.
			ShowPauseAllButton = SessionListIsOpen && HasTwoOrMoreSessions && HasConsoleRunning && !HasAllSessionsPaused;
			ShowStopAllButton = SessionListIsOpen && HasTwoOrMoreSessions && (HasConsoleRunning || HasSessionWaiting);
			// Visibility and enablement use different conditions. If HasConsoleRunning is true but
			// HasConsoleStrictRunning and HasSessionWaiting are false, Stop All is visible but
			// disabled.
			EnableStopAllButton = HasConsoleStrictRunning || HasSessionWaiting;
			// The Sessions button is disabled whenever any of the four session pages is already
			// selected. The Project and Options buttons follow the same rule for their own pages.
			EnableSessionsButton = HasProjectOpened && !HasConsoleRunning && !IsSessionSettingsPageSelected && !IsSessionProgressPageSelected && !IsSessionProgressLogPageSelected && !IsSessionErrorLogPageSelected;
			EnableProjectButton = HasProjectOpened && !HasConsoleRunning && !IsProjectSettingsPageSelected;
			EnableOptionsButton = !HasConsoleRunning && !IsSyviZaSettingsPageSelected;
		
			EnableNewProjectMenu = true;
			EnableOpenProjectMenu = true;
			EnableRecentProjectsMenu = true;
			EnableSessionSettingsMenu = HasProjectOpened && !HasConsoleRunning && !IsSessionSettingsPageSelected;
			EnableProjectSettingsMenu = HasProjectOpened && !HasConsoleRunning && !IsProjectSettingsPageSelected;
			EnableSyviZaSettingsMenu = !HasConsoleRunning && !IsSyviZaSettingsPageSelected;
			EnableProxySettingsMenu = !HasConsoleRunning;
			ShowAddMenu = true;
			ShowDuplicateMenu = true;
			// Unlike the Delete button, the Delete menu item stays visible while a console runs
			// and is only disabled, through the next flag.
			ShowDeleteMenu = HasTwoOrMoreSessions;
			EnableDeleteMenu = HasTwoOrMoreSessions && !HasConsoleRunning;
			ShowResetMenu = !HasTwoOrMoreSessions && !HasConsoleRunning;
			ShowRunAllSeparator = SessionListIsOpen && HasTwoOrMoreSessions;
			ShowRunAllMenu = SessionListIsOpen && HasTwoOrMoreSessions && !HasConsoleRunning;
			ShowResumeAllMenu = SessionListIsOpen && HasTwoOrMoreSessions && HasSessionPaused;
			ShowPauseAllMenu = SessionListIsOpen && HasTwoOrMoreSessions && HasConsoleRunning && !HasAllSessionsPaused;
			ShowStopAllMenu = SessionListIsOpen && HasTwoOrMoreSessions && (HasConsoleRunning || HasSessionWaiting);
			EnableStopAllMenu = HasConsoleStrictRunning || HasSessionWaiting;
			ShowSelectSessionMenu = SessionListIsOpen && HasTwoOrMoreSessions;
			ShowSessionMoveMenu = SessionListIsOpen && HasTwoOrMoreSessions;

			// With no selected session, both Reset flags are left unchanged rather than reset to
			// false.
			if (SelectedSession != null)
			{
				EnableResetButton = !HasTwoOrMoreSessions && !HasConsoleRunning && !SelectedSession.IsDefaultState;
				// The first alternative implies the second, so this reduces to no console running
				// and a non-default session. The Reset menu item is therefore enabled even with
				// several sessions, whereas the Reset button is not.
				EnableResetMenu = (!HasTwoOrMoreSessions && !HasConsoleRunning && !SelectedSession.IsDefaultState) || (!HasConsoleRunning && !SelectedSession.IsDefaultState);
			}

			// These properties are derived elsewhere and have no setter in this pass, so they are
			// notified explicitly at the end, after all inputs have been updated.
			NotifyPropertyChanged_HasTwoOrMoreSessions();
			NotifyPropertyChanged("CanMoveSession");
			NotifySessionSelectionChanged();
		}

		/// <summary>
		/// Copy is additionally blocked by the Run All graying state, while Close needs only an
		/// open project and a page other than the home page.
		/// </summary>
		public void Update_EnableCloseProjectMenu()
		{
			EnableProjectCopyMenu = HasProjectOpened && !IsHomePageSelected && !AreSessionListCommandsBlockedByRunAllGraying;
			CanCloseProject = HasProjectOpened && !IsHomePageSelected;
		}

		public bool IsZoomOutEnabled
		{
			get { return _isZoomOutEnabled; }
			set
			{
				if (_isZoomOutEnabled != value)
				{
					_isZoomOutEnabled = value;
					NotifyPropertyChanged("IsZoomOutEnabled");
				}
			}
		}
		public bool IsZoomInEnabled
		{
			get { return _isZoomInEnabled; }
			set
			{
				if (_isZoomInEnabled != value)
				{
					_isZoomInEnabled = value;
					NotifyPropertyChanged("IsZoomInEnabled");
				}
			}
		}

		/// <summary>
		/// Notifies the combined property unconditionally, because its value also depends on
		/// console state and navigator history, which can change while the stored flag stays the
		/// same.
		/// </summary>
		public void EnableBackwardNav(bool isBackwardNavEnabled)
		{
			IsBackwardNavEnabled = isBackwardNavEnabled;
			NotifyPropertyChanged("IsBackwardNavAndNotRunningEnabled");
		}

		public void EnableForwardNav(bool isForwardNavEnabled)
		{
			IsForwardNavEnabled = isForwardNavEnabled;
			NotifyPropertyChanged("IsForwardNavAndNotRunningEnabled");
		}

		/// <summary>
		/// Changing the stored flag also changes the combined property that reads it, so both names
		/// are notified.
		/// </summary>
		public bool IsBackwardNavEnabled
		{
			get { return _isBackwardNavEnabled; }
			private set
			{
				if (_isBackwardNavEnabled != value)
				{
					_isBackwardNavEnabled = value;
					NotifyPropertyChanged("IsBackwardNavEnabled");
					NotifyPropertyChanged("IsBackwardNavAndNotRunningEnabled");
				}
			}
		}
		public bool IsForwardNavEnabled
		{
			get { return _isForwardNavEnabled; }
			private set
			{
				if (_isForwardNavEnabled != value)
				{
					_isForwardNavEnabled = value;
					NotifyPropertyChanged("IsForwardNavEnabled");
					NotifyPropertyChanged("IsForwardNavAndNotRunningEnabled");
				}
			}
		}
		/// <summary>
		/// Returns false when the stored flag is off, and true when no console runs. Otherwise it
		/// asks the Navigator for an earlier entry that passes the skip predicate. For example,
		/// with a console running and only settings pages earlier in the history, it returns false.
		/// It reads the _hasConsoleRunning field directly, not the property.
		/// </summary>
		public bool IsBackwardNavAndNotRunningEnabled
		{
			get
			{
				if (!_isBackwardNavEnabled)
				{
					return false;
				}

				if (!_hasConsoleRunning)
				{
					return true;
				}

				// We can go back if there's a page to return to that's not a restricted settings page.
				return Navigator.Get().PeekPreviousSkipping(_IsRestrictedSettingsPage).HasValue;
			}
		}
		/// <summary>
		/// Mirrors the backward case using PeekNextSkipping, so with a console running, forward
		/// navigation is allowed only toward a page outside the restricted set.
		/// </summary>
		public bool IsForwardNavAndNotRunningEnabled
		{
			get
			{
				if (!_isForwardNavEnabled)
				{
					return false;
				}

				if (!_hasConsoleRunning)
				{
					return true;
				}

				// We can go forward if there's a page to return to that's not a restricted settings page.
				return Navigator.Get().PeekNextSkipping(_IsRestrictedSettingsPage).HasValue;
			}
		}

		// Used when a migration is running to allow going back from restricted settings pages.
		private bool _IsRestrictedSettingsPage(Page page)
		{
			// The is checks also match subclasses of these page types, so a derived page counts as
			// restricted too.
			return
				page is SyviZaSettingsPage ||
				page is ProjectSettingsPage ||
				page is ProxySettingsPage ||
				page is ProxySettingsImapPage ||
				page is ProxySettings_IntroPage ||
				page is ActivationLicensePage ||
				page is ActivationLicense_IntroPage;
		}

		public bool IsNavToPreviousSessionEnabled
		{
			get { return _isNavToPreviousSessionEnabled; }
			private set
			{
				if (_isNavToPreviousSessionEnabled != value)
				{
					_isNavToPreviousSessionEnabled = value;
					NotifyPropertyChanged("IsNavToPreviousSessionEnabled");
				}
			}
		}
		public bool IsNavToNextSessionEnabled
		{
			get { return _isNavToNextSessionEnabled; }
			private set
			{
				if (_isNavToNextSessionEnabled != value)
				{
					_isNavToNextSessionEnabled = value;
					NotifyPropertyChanged("IsNavToNextSessionEnabled");
				}
			}
		}

		public bool Is64BitOS
		{
			get { return _is64BitOS; }
			private set
			{
				if (_is64BitOS != value)
				{
					_is64BitOS = value;
					NotifyPropertyChanged("Is64BitOS");
				}
			}
		}

		/// <summary>
		/// A plain auto-property with no notification. Its only effect here is to make
		/// UpdateUI_SessionsItems return early.
		/// </summary>
		public bool IsLoadingProject { get; set; }

		/// <summary>
		/// Inside MainWindow_VM, an unqualified DispatcherTimer resolves to this nested type, which
		/// adds a Session slot that starts null, so a tick handler can find the session it belongs
		/// to.
		/// </summary>
		public class DispatcherTimer : System.Windows.Threading.DispatcherTimer
		{
			public DispatcherTimer(DispatcherPriority priority, Dispatcher dispatcher) : base(priority, dispatcher)
			{
				Session = null;
			}

			public Session Session { get; set; }
		}

		/// <summary>
		/// Has a public setter that notifies only on change, like the cleaning-up enable flag
		/// below.
		/// </summary>
		public int CleaningUpPanelZIndex
		{
			get { return _cleaningUpPanelZIndex; }
			set
			{
				if (_cleaningUpPanelZIndex != value)
				{
					_cleaningUpPanelZIndex = value;
					NotifyPropertyChanged("CleaningUpPanelZIndex");
				}
			}
		}

		public bool CleaningUpEnable
		{
			get { return _cleaningUpEnable; }
			set
			{
				if (_cleaningUpEnable != value)
				{
					_cleaningUpEnable = value;
					NotifyPropertyChanged("CleaningUpEnable");
				}
			}
		}

		/// <summary>
		/// These message flags and the startup flags further down are auto-properties that raise no
		/// change notification when set.
		/// </summary>
		public bool ShowMsgInvalidLastProject { get; set; }
		public bool ShowMsgLastProjectNotFound { get; set; }
		public bool ShowMsgActivationSuccessful { get; set; }
		public bool ShowMsgTestEdition { get; set; }
		public bool ShowMsgNewProjectCreated { get; set; }
		public Palette Palette { get; private set; }

		/// <summary>
		/// Fetches lazily and caches the result. A new query runs only when nothing is cached yet
		/// or the cached result has a nonzero ErrorCode, so a failed fetch is retried on the next
		/// call while a successful one is reused. The query runs synchronously with the wait cursor
		/// shown.
		/// </summary>
		public GetAppNewsArgs GetAppNewsArgs()
		{
			if (_getAppNewsArgs == null || _getAppNewsArgs.ErrorCode != 0)
			{
				WaitCursor();
				_getAppNewsArgs = A4MQueryConsoleModel.Get(false).GetAppNews();
				ResetCursor();
			}
			return _getAppNewsArgs;
		}

		/// <summary>
		/// The change check compares doubles exactly, so any difference, however small, raises the
		/// notification.
		/// </summary>
		public double Zoom
		{
			get { return _zoom; }
			set
			{
				if (_zoom != value)
				{
					_zoom = value;
					NotifyPropertyChanged("Zoom");
				}
			}
		}

		public bool KeyFoundOnStartup { get; set; }
		public bool FreshInstall { get; set; }
		public bool DefaultProjectFoundOnStartup { get; set; }
	}

	/// <summary>
	/// A BackgroundWorker that carries three extra flags for its owner to read and set. KillConsole
	/// starts true, while CanProcess and StopProcess keep the default false.
	/// </summary>
	public class ExBackgroundWorker : BackgroundWorker
	{
		public ExBackgroundWorker()
		{
			KillConsole = true;
		}

		public bool KillConsole { get; set; }

		public bool CanProcess { get; set; }

		public bool StopProcess { get; set; }
	}
}
