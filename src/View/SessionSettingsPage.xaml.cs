/*
 * Code-behind for a WPF page that edits the selected session's settings through the shared main
 * window view model, which it also sets as its data context. The constructor fills the token popup
 * menus, hooks callbacks that the "more" popups call to decide which of their actions are enabled,
 * creates two debounce timers and sets localized texts. Each callback reads the currently selected
 * session's settings when it is called, and most compare a file name against the "(None)"
 * placeholder. On load, the page snapshots the session name and source mail location, registers
 * itself with the navigator, refreshes both OAuth token lists, and focuses the session name box
 * only the first time.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SyviZa.Controls;
using SyviZa.ViewModel;
using static SyviZa.ViewModel.MainWindow_VM;


namespace SyviZa.View
{
	/// <summary>
	/// Logique d'interaction pour SessionSettingsPage.xaml
	/// </summary>
	public partial class SessionSettingsPage : Page
	{

		/// <summary>
		/// Every Determine callback reads SelectedSession.SessionSettings from this view model at
		/// call time, so its answer follows whichever session is selected then.
		/// </summary>
		private MainWindow_VM _mainWindow_VM;

		/// <summary>
		/// Snapshot written by SaveSelectedSessionName: the session name and source mail location
		/// as they were at page load, or when a caller last saved them.
		/// </summary>
		private string _savSessionName;
		private string _savSourceMailLocation;

		private bool _folderStructureTokens_IsActive = false;
		private bool _fileNameTokens_IsActive = false;

		private string _invalidCharPattern = @"[\\/:?""<>|]"; // for path
		private string _invalidCharPatternExtended = @"[\\/:?""<>|\n\t\r]"; // for path

		public DispatcherTimer _exDispatcherTimer_SourceMailLocationChanged;
		public DispatcherTimer _exDispatcherTimer_SourceDelegateAddressChanged;

		public bool FirstSessionSettingsPageLoading { get; set; }
		public SessionSettingsPage(MainWindow_VM mainWindow_VM)
		{
			InitializeComponent();
			_mainWindow_VM = mainWindow_VM;
			this.DataContext = _mainWindow_VM;
			UpdateTokenPopupMenus(); // grid popup menu as tokens replacement...

			// Pasted text in the session name box goes through PasteHandler, so it is not limited
			// to what can be typed.
			DataObject.AddPastingHandler(tbxSessionName, PasteHandler);

			// Read and cleared by the Loaded handler, so focus moves to the session name box on
			// the first load only.
			FirstSessionSettingsPageLoading = true;


			// Both timers tick every 750 ms at ContextIdle priority, which the dispatcher serves
			// only after background-priority work, on the dispatcher of the thread building the
			// page.
			_exDispatcherTimer_SourceMailLocationChanged = new DispatcherTimer(System.Windows.Threading.DispatcherPriority.ContextIdle, System.Windows.Threading.Dispatcher.CurrentDispatcher)
			{ Interval = new TimeSpan(0, 0, 0, 0, 750) };

			_exDispatcherTimer_SourceDelegateAddressChanged = new DispatcherTimer(System.Windows.Threading.DispatcherPriority.ContextIdle, System.Windows.Threading.Dispatcher.CurrentDispatcher)
			{ Interval = new TimeSpan(0, 0, 0, 0, 750) };

			// The ?? "" fallback keeps the text non-null when the localized lookup returns null.
			tbxTargetCloudAttachmentLocation_placeholder.Text = App.Localized["lblEnterRelativeOrFullPathName"] ?? "";
			txbWarningNativeFilterSection.Text = App.Localized["txtWarningNativeFilterSection"] ?? "";
		}


		/// <summary>
		/// Handlers are added with +=, so each extra call to this public method subscribes every
		/// callback one more time.
		/// </summary>
		public void UpdateTokenPopupMenus()
		{
			// popup replacement
			Popup_FolderStructureTokens.ItemsSource = A4MTokens.FolderStructureTokens;
			Popup_FileNameTokens.ItemsSource = A4MTokens.FileNameTokens;


			// Project - Settings section
			FSPopup_MoreSourceEmailAddress.OnDetermineImportEnabled += DetermineSourceEmailAddressImportEnabled;
			FSPopup_MoreSourceEmailAddress.OnDetermineRemoveEnabled += DetermineSourceEmailAddressRemoveEnabled;
			FSPopup_MoreSourceEmailAddress.OnDetermineRevalidateEnabled += DetermineSourceEmailAddressRevalidateEnabled;

			FSPopup_MoreSourceIMAPTokenFile.OnDetermineRemoveEnabled += DetermineSourceIMAPTokenFileRemoveEnabled;
			FSPopup_MoreSourceIMAPTokenFile.OnDetermineRevalidateEnabled += DetermineSourceIMAPTokenFileRevalidateEnabled;

			FSPopup_MoreTargetEmailAddress.OnDetermineRemoveEnabled += DetermineTargetEmailAddressRemoveEnabled;
			FSPopup_MoreTargetEmailAddress.OnDetermineRevalidateEnabled += DetermineTargetEmailAddressRevalidateEnabled;

			FSPopup_MoreTargetIMAPTokenFile.OnDetermineRemoveEnabled += DetermineTargetIMAPTokenFileRemoveEnabled;
			FSPopup_MoreTargetIMAPTokenFile.OnDetermineRevalidateEnabled += DetermineTargetIMAPTokenFileRevalidateEnabled;

			FSPopup_MoreTargetEmailFieldList.OnDetermineRemoveEnabled += DetermineTargetEmailFieldListRemoveEnabled;

			FSPopup_MoreModifierScript.OnDetermineRemoveEnabled += DetermineModifierScriptRemoveEnabled;


			// Filters settings section
			FSPopup_MoreFilterScript.OnDetermineRemoveEnabled += DetermineFilterScriptRemoveEnabled;
		}
		/// <summary>
		/// Import is disabled only when the source is Microsoft365 and app-only mode is on.
		/// Example: Microsoft365 with app-only mode gives false, and any other format gives true
		/// whatever the mode.
		/// </summary>
		private bool DetermineSourceEmailAddressImportEnabled()
		{
			return _mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat != MailFormat.Microsoft365 || !SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode;
		}
		private bool DetermineSourceEmailAddressRemoveEnabled()
		{
			return (_mainWindow_VM.SelectedSession.SessionSettings.SourceOAuthTokenFullFileName != "(None)");
		}
		/// <summary>
		/// Revalidate needs both conditions: a token file other than "(None)", and the same format
		/// and app-only test as import.
		/// </summary>
		private bool DetermineSourceEmailAddressRevalidateEnabled()
		{
			var property = _mainWindow_VM.SelectedSession.SessionSettings.SourceOAuthTokenFullFileName;
			var sourceMailFormat = _mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat;
			return ((property != "(None)") && (sourceMailFormat != MailFormat.Microsoft365 || !SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode));
		}
		/// <summary>
		/// These callbacks enable their action whenever the stored name differs from "(None)". A
		/// null name also differs and gives true.
		/// </summary>
		private bool DetermineSourceIMAPTokenFileRemoveEnabled()
		{
			return (_mainWindow_VM.SelectedSession.SessionSettings.SourceImapFullFileName != "(None)");
		}
		private bool DetermineSourceIMAPTokenFileRevalidateEnabled()
		{
			return (_mainWindow_VM.SelectedSession.SessionSettings.SourceImapFullFileName != "(None)");
		}
		private bool DetermineTargetEmailAddressRemoveEnabled()
		{
			return (_mainWindow_VM.SelectedSession.SessionSettings.TargetOAuthTokenFullFileName != "(None)");
		}
		private bool DetermineTargetEmailAddressRevalidateEnabled()
		{
			return (_mainWindow_VM.SelectedSession.SessionSettings.TargetOAuthTokenFullFileName != "(None)");
		}
		private bool DetermineTargetIMAPTokenFileRemoveEnabled()
		{
			return (_mainWindow_VM.SelectedSession.SessionSettings.TargetImapFullFileName != "(None)");
		}
		private bool DetermineTargetIMAPTokenFileRevalidateEnabled()
		{
			return (_mainWindow_VM.SelectedSession.SessionSettings.TargetImapFullFileName != "(None)");
		}
		private bool DetermineTargetEmailFieldListRemoveEnabled()
		{
			return (_mainWindow_VM.SelectedSession.SessionSettings.FieldsFileFullName != "(None)");
		}
		private bool DetermineModifierScriptRemoveEnabled()
		{
			return (_mainWindow_VM.SelectedSession.SessionSettings.ModifierScriptFullName != "(None)");
		}
		private bool DetermineFilterScriptRemoveEnabled()
		{
			return (_mainWindow_VM.SelectedSession.SessionSettings.ScriptFileFullName != "(None)");
		}


		public void EnablePage(bool enable)
		{
			stpMain.IsEnabled = enable;
		}

		/// <summary>
		/// A non-empty mailLocation overrides the session's SourceMailLocation, while null or empty
		/// falls back to it. With no selected session, both saved fields keep their previous
		/// values.
		/// </summary>
		public void SaveSelectedSessionName(string mailLocation = null)
		{
			if (_mainWindow_VM.SelectedSession != null)
			{
				_savSessionName = _mainWindow_VM.SelectedSession.Name;
				_savSourceMailLocation = !string.IsNullOrEmpty(mailLocation) ? mailLocation : _mainWindow_VM.SelectedSession.SessionSettings.SourceMailLocation;
			}
		}

		private void SessionSettingsPage_Loaded(object sender, RoutedEventArgs e)
		{
			// The snapshot is taken before the navigator entry and token refreshes, so it captures
			// the values as they were when the page appeared.
			SaveSelectedSessionName();
			_mainWindow_VM.SetSelectedPage("SessionSettingsPage");
			_mainWindow_VM.LastSettingsPageTabs = SettingsPageTabs.Settings;
			if (_mainWindow_VM.SelectedSession != null)
			{
				// Navigation support : never replace when loading a page even if the caller did specify too (would break cancel last workflow)
				Navigator.Get().Add(this, _mainWindow_VM.SelectedSession);
				// Token lists are refreshed only when a session is selected, because both calls
				// concern that session.
				_mainWindow_VM.RefreshSourceOAuthTokens();
				_mainWindow_VM.RefreshTargetOAuthTokens();
			}
			_mainWindow_VM.MainPage.UpdateSettingsPageTabs(SettingsPageTabs.Settings); // do it now, to avoid a blink once the async loading UI properties is done

			// On the first UI display, the page starts the view model's property loader and
			// scrolls back to the top.
			if (_mainWindow_VM.IsFirstDisplayUI)
			{
				// start the property loader
				_mainWindow_VM.DispatcherTimer_LoaderUIProperties_Start();

				svSessionSettingsPage.ScrollToTop();
			}

			// move the focus to session name text box
			if (FirstSessionSettingsPageLoading)
			{
				FirstSessionSettingsPageLoading = false;
				tbxSessionName.Focus();
			}
		}

		private void SessionSettingsPage_Unloaded(object sender, RoutedEventArgs e)
		{
		}
	}


}
