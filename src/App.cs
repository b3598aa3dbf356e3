/*
 * Starts the WPF desktop application and keeps the process-wide state that the rest of the program
 * reads as static members of App: folder paths, file names, ini format versions, size limits and
 * feature switches. OnStartup keeps to a single instance through a named mutex and event, then
 * parses command-line options and loads the English strings. It checks that both executables are
 * present, runs the query model and fills the path fields from its config query. It then reads the
 * theme and opens the main window. UpdateTemplatedFolders must run for each project to resolve the
 * log, search-list and tokenization folders. Unhandled dispatcher exceptions are caught and open
 * state is saved, after which the app either relaunches itself or shuts down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SyviZa.Model;
using SyviZa.Singletons;
using SyviZa.Tools;
using SyviZa.View;
using SyviZa.ViewModel;

namespace SyviZa
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public static readonly string SyviZa = "SyviZa";
		public static readonly string SyviZaWebsite = "https://www.mailproduct.example";
		public static readonly string SyviZaWebsiteStore = "https://www.mailproduct.example/pricing";
		public static readonly string SyviZaWebsiteComparisonTable = "https://www.mailproduct.example/api/doc.php?SyviZa6_Feature_Comparison.pdf";
		// We use "AiConfigJsonFile" to enable/disable AI.
		public static readonly string AiConfigJsonFile = "Data/AI-Config.json";
		public static readonly string WhatsNewFile = "What’s New.pdf";
		public static readonly string ReleaseNotesFile = "Release Notes.pdf";

		/// <summary>
		/// Kept so the exception handler can show its message inside the window; it stays null
		/// until startup gets past every early exit.
		/// </summary>
		private MainWindow _mainWindow;
		BackgroundWorker _BackgroundWorker_ClearTempResources;

		/// <summary>
		/// The folder paths below start empty and are filled once in OnStartup from the config
		/// query, so any code that reads them before then gets an empty string.
		/// </summary>
		public static string AppExeFolderPath = "";
		public static string DownloadsFolderPath = "";
		public static string AppConfigFolderPath = "";
		public static string DocumentsFolderPath = "";
		public static string AIPromptsFolderPath = "";
		public static string CacheFolderPath = "";
		public static string TempFolderPath = "";
		public static string ImapFilesFolderPath = "";
		public static string OAuthTokensFolderPath = "";
		public static string AiPromptsFolderPath = "";
		public static string ProjectsFolderPath = "";
		public static string UserScriptsFolderPath = "";
		public static string ScriptsFolderPath = "";
		public static string UserDictionariesFolderPath = "";
		public static string DictionariesFolderPath = "";
		public static string UserTemplatesFolderPath = "";
		public static string TemplatesFolderPath = "";
		public static string UserSessionTemplatesFolderPath = "";
		public static string SessionTemplatesFolderPath = "";

		/// <summary>
		/// Each Template field may hold a "&lt;ProjectPath&gt;" marker; its matching FolderPath
		/// field is only set when UpdateTemplatedFolders replaces that marker.
		/// </summary>
		public static string LogsPathTemplate = "";
		public static string LogsFolderPath = "";
		public static string SearchListsTemplate = "";
		public static string SearchListsFolderPath = "";
		public static string TokenizationTemplate = "";
		public static string TokenizationFolderPath = "";

		public static string A4MIniPath = "";
		public static string GuiIniPath = "";
		public static string AuthGoogleIniPath = "";
		public static string AuthMicrosoftIniPath = "";
		public static string CurrentProjectsFolderPath = "";

		public static readonly string A4MKey = "a4m.key";
		public static readonly string A4MKeyFull = "a4m.key.full";
		public static readonly string A4MTmpKey = "tmp.key";
		public static readonly string A4MTmpKeyFull = "tmp.key.full";
		public static readonly string A4M32ExeName = "a4m-32.exe";
		public static readonly string A4M64ExeName = "a4m-64.exe";
		public static readonly string A4MAuthenticatorExeName = "SyviZa-Authenticator.exe";
		public static readonly string A4M5GuiExeName = "SyviZa.exe";
		public static readonly string GuiIniName = "GUI.ini";
		public static readonly string A4MProjectIniName = "Project.ini";
		public static readonly string A4MProjectBakName = "Project.bak";
		public static readonly string A4MDefaultProjectName = "Default project";
		public static readonly string A4MAuthGoogleIniName = "Auth-Google.ini";
		public static readonly string A4MAuthMicrosoftIniName = "Auth-Microsoft.ini";
		public static readonly string BackupFolderName = "Backup";
		public static readonly string CacheFolderName = "Cache";
		public static readonly string MailboxFolderName = "Mailbox";
		public static readonly string FieldsFolderName = "Fields";
		public static readonly string HtmlFolderName = "HTML";
		public static readonly string LogsFolderName = "Logs";
		public static readonly string TempFolderName = "Temp";

		public static readonly string DefaultMboxExt = "mbox";
		public static readonly string IniFileExt = ".ini";
		public static readonly string SettingsIniExt = ".settings.ini";
		public static readonly string ProgressIniExt = ".progress.ini";
		public static readonly string ImapIniExt = ".imap.ini";
		public static readonly string ImapAuthExt = ".imap.auth";
		public static readonly string ImapLogExt = ".imap.log";
		public static readonly string ErrorLogExt = ".error.log";
		public static readonly string ProgressLogName = "Progress.log";
		public static readonly string ErrorLogName = "Error.log";

		public static readonly string SpecialDuplicateChar = "ʭ";

		public static readonly string CurrentVersionA4MIni = "1.2";
		public static readonly string CurrentVersionGuiIni = "1.1";
		public static readonly string CurrentVersionProjectIni = "1.3";
		public static readonly string CurrentVersionSessionIni = "1.4";
		public static readonly string CurrentAuthGoogleIni = "2.1";
		public static readonly string CurrentAuthMicrosoftIni = "2.1";

		public static readonly int StartingWidth = 1024;
		public static readonly int StartingHeight = 728;
		public static readonly int MinWidth = 768;
		public static readonly int MinHeight = 215;

		public static readonly int MinTokens = 1;
		public static readonly int MaxTokens = 999999;

		public static readonly int MinFileTextSize = 0;
		/// <summary>
		/// 1 &lt;&lt; 13 is 8192.
		/// </summary>
		public static readonly int MaxFileTextSize = (1 << 13);

		public static readonly int MaxRecentProjects = 10;
		public static readonly int MaxRecentProjectPathLength = 60;

		public static readonly int MinSessionsToShowLoadingProgressBar = 100;
		public static readonly int MinSessionsToShowDuplicatingProgressBar = 3;


		public static bool OnUsbKey = false;
		public static bool IsOutlookInstalled = false;
		public static bool IsOutlook64Installed = false;
		public static bool AiConfigJsonFileExists = false;
		/// <summary>
		/// Starts as null, which is a separate state from a false result.
		/// </summary>
		public static Boolean? IsPythonInstalled = null;
		/// <summary>
		/// Toggled on each unhandled exception that reaches the GUI save; when it is true after the
		/// toggle, the handler relaunches the app instead of shutting down.
		/// </summary>
		public static bool NeedsToClearTempResources = false;
		public static bool IsServerEdition = false;
		public static bool HasRestarted = false;
		public static bool IsTestMode = false;
		public static bool SettingsPageCachingEnabled = false;
		public static bool ErrorLogTabInstantActivationEnabled = true;
		public static bool NewProjectCancelEnabled = false;
		public static bool NewProjectDialogEnabled = false;

		public enum ResourceLinkPresentation
		{
			PermanentUnderline, PermanentUnderlinePlusHand
		}

		public static ResourceLinkPresentation ResourceLinkMode = ResourceLinkPresentation.PermanentUnderlinePlusHand;

		public static bool ImportSessionFromExplorerEnabled = true;
		public static bool ImportSessionMenuEnabled = true;
		public static bool AddFromTemplateMultiSelectEnabled = false;
		public static bool AddFromTemplateDialogEnabled = true;
		public static bool SaveAsTemplateEnabled = true;
		public static bool SeparateSessionTemplateDeleteEnabled = true;
		public static bool AllFiltersSelectableDuringRun = false;
		public static bool SaveProjectAsEnabled = false;
		public static bool SaveProjectAsNativeFolderDialog = false;
		public static bool DuplicateDerivativeNamingEnabled = true;
		public static bool SaveProjectAndSessionsEnabled = false;

		public static bool SessionTopProgressBarEnabled = true;

		public static bool SelectedSessionHighlightEnabled = true;
		/// <summary>
		/// WPF star sizing, so the sessions and settings columns share the width in the ratio
		/// 308:617.
		/// </summary>
		public static readonly string DefaultSessionsWidth = "308*";
		public static readonly string DefaultSettingsWidth = "617*";
		public static readonly int SplitterWidth = 2;
		public static readonly int MainPageSessionsMinWidth = 0;
		public static readonly int MainPageSettingsMinWidth = 389;

		/// <summary>
		/// IsInitialized becomes true only as the last step of OnStartup, and the exception handler
		/// uses it to decide whether view models can be saved.
		/// </summary>
		public static bool IsClosed = false;
		public static bool CloseRequested = false;
		public static bool IsInitialized = false;

		/// <summary>
		/// Names for system-wide objects, so a second copy of the process opens the same event and
		/// mutex as the first one.
		/// </summary>
		private const string UniqueEventName = "{www.mailproduct.example/2FYSH185-51421-XU33-QPPLOW71FMXQUK-A}";
		private const string UniqueMutexName = "{www.mailproduct.example/2FYSH185-51421-XU33-QPPLOW71FMXQUK-B}";
		private EventWaitHandle eventWaitHandle;
		private Mutex mutex;


		/// <summary>
		/// Shared across threads; GetLiveConsoleCount locks on the list itself while pruning it.
		/// </summary>
		public static readonly List<Process> RunningProcess = new List<Process>();
		private const string CANCEL_EVENT_NAME = @"SyviZa_Cancel";
		/// <summary>
		/// A named manual-reset event, created once in OnStartup and left in place if it is already
		/// set.
		/// </summary>
		public static EventWaitHandle ExitSignal;

		protected override void OnStartup(StartupEventArgs e)
		{
			// Forces software rendering for every window in the process.
			RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
			// If ANYTHING goes wrong while loading, or there are unhandled exceptions, catch here
			Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
			base.OnStartup(e);

			bool result;
			// With initiallyOwned true, result is false when another process already holds this
			// mutex, which marks this launch as a second instance.
			mutex = new Mutex(true, UniqueMutexName, out result);
			eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, UniqueEventName);
			// Keeps the mutex reachable for the whole of OnStartup so its ownership is not lost to
			// garbage collection.
			GC.KeepAlive(mutex);
			// Application is already running
			if (!result)
			{
				// Wakes the first instance's listener thread so it raises its own window, and then
				// this copy exits.
				eventWaitHandle.Set();
				Shutdown();
				return;
			}
			// Listener for later launches. The event is auto-reset, so each Set from a new
			// instance releases one WaitOne pass and then resets.
			Thread thread = new Thread(() =>
			{
				while (eventWaitHandle.WaitOne())
				{
					try
					{
						// This is to prevent the error:
						// "This type of CollectionView does not support changes to its SourceCollection from a thread different from the Dispatcher thread."
						// when a new instance of the app is started.
						App.Current.Dispatcher.BeginInvoke((Action)(() =>
						{
							var mainWindow = (MainWindow)Current.MainWindow;
							mainWindow.BringToForeground();
						}));
					}
					catch (Exception e2) { // Must catch this in case the activate/inactive flash animation is triggered and the window is closed before it completes.
						MessageBox.Show("An unknown error occurred. Please try to start SyviZa again.", App.SyviZa, MessageBoxButton.OK, MessageBoxImage.Warning);
						Shutdown();
					}
				}
			});
			// A background thread, so the endless wait loop does not keep the process alive at
			// shutdown.
			thread.IsBackground = true;
			thread.Start();

			// Runs before any other startup step, so DataStore has the exe path and options from
			// here on.
			ParseArgs(e.Args);

			// Must run before the file checks below, because their messages come from Localized.
			SetLocalization();

			// The executable names are relative, so they are resolved against the process's
			// current directory.
			if (!File.Exists(A4M32ExeName))
			{
				MessageBox.Show((Localized["msgReinstallApplication_MissingFile_1"] ?? "") + A4M32ExeName + Localized["msgReinstallApplication_MissingFile_2"], App.SyviZa, MessageBoxButton.OK, MessageBoxImage.Error);
				Current?.Shutdown();
				return;
			}
			if (!File.Exists(A4M64ExeName))
			{
				MessageBox.Show((Localized["msgReinstallApplication_MissingFile_1"] ?? "") + A4M64ExeName + Localized["msgReinstallApplication_MissingFile_2"], App.SyviZa, MessageBoxButton.OK, MessageBoxImage.Error);
				Current?.Shutdown();
				return;
			}
			if (ExitSignal == null)
			{
				ExitSignal = new EventWaitHandle(false, EventResetMode.ManualReset, CANCEL_EVENT_NAME);
			}
			// Every path field and the Outlook and Windows flags below come from this model, so
			// startup stops if Run fails.
			A4MQueryConsoleModel a4m = A4MQueryConsoleModel.Get(false);
			if (!a4m.Run())
			{
				string msg = Localized["msgReinstallApplication"] ?? "";
				// Exit code 13 selects the msgAbortedBeta text in place of the reinstall text.
				if (a4m.ExitCode == 13)
				{
					msg = Localized["msgAbortedBeta"] ?? "";
				}
				MessageBox.Show(msg, App.SyviZa, MessageBoxButton.OK, MessageBoxImage.Error);
				Current?.Shutdown();
				return;
			}
			GetOutlookSetupArgs go = a4m.GetOutlookSetup();
			// Any result other than "none" counts as installed, but only the exact text "64-bit"
			// sets the 64-bit flag.
			IsOutlookInstalled = go.Result != "none";
			IsOutlook64Installed = go.Result == "64-bit";
			AiConfigJsonFileExists = System.IO.File.Exists(AiConfigJsonFile);

			// Started only after the Outlook check because the worker passes IsOutlook64Installed
			// to its model; it then runs alongside the rest of startup.
			Run_BackgroundWorker_ClearTempResources();

			GetWindowsInfoArgs gw = a4m.GetWindowsInfo();
			// A null reply leaves IsServerEdition at false.
			if (gw != null)
			{
				IsServerEdition = gw.WinServer;
			}
			// The Downloads folder is taken as the "Downloads" subfolder of the user profile folder,
			// wherever that profile lives.
			string userProfilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			DownloadsFolderPath = System.IO.Path.Combine(userProfilePath, "Downloads");

			GetConfigPathArgs gp = a4m.GetConfigPath();
			AppExeFolderPath = gp.App;
			AppConfigFolderPath = gp.AppConfig;
			DocumentsFolderPath = gp.Documents;
			CacheFolderPath = gp.Cache;
			TempFolderPath = gp.Temp;
			ImapFilesFolderPath = gp.IMAP;
			OAuthTokensFolderPath = gp.OAuthTokens;
			AIPromptsFolderPath = gp.AiPrompts;
			ProjectsFolderPath = gp.Projects;
			UserScriptsFolderPath = gp.UserScripts;
			ScriptsFolderPath = gp.Scripts;
			UserDictionariesFolderPath = gp.UserDictionaries;
			DictionariesFolderPath = gp.Dictionaries;
			UserTemplatesFolderPath = gp.UserTemplates;
			TemplatesFolderPath = gp.Templates;
			UserSessionTemplatesFolderPath = gp.UserSessionTemplates;
			SessionTemplatesFolderPath = gp.SessionTemplates;

			// These three are kept as templates and resolved later for each project by
			// UpdateTemplatedFolders.
			LogsPathTemplate = gp.Logs;
			SearchListsTemplate = gp.SearchLists;
			TokenizationTemplate = gp.Tokenization;

			OnUsbKey = gp.OnUsbKey;

			// The current projects folder starts at the configured projects folder.
			CurrentProjectsFolderPath = ProjectsFolderPath;

			A4MIniPath = System.IO.Path.Combine(AppConfigFolderPath, SyviZa + IniFileExt);
			// Creates the directory and an empty ini file when they are missing, so later readers
			// always find a file; Close releases the handle that File.Create returns.
			if (!System.IO.File.Exists(A4MIniPath))
			{
				string directory = Path.GetDirectoryName(A4MIniPath);
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
				System.IO.File.Create(A4MIniPath).Close();
			}
			GuiIniPath = System.IO.Path.Combine(AppConfigFolderPath, GuiIniName);
			if (!System.IO.File.Exists(GuiIniPath))
			{
				string directory = Path.GetDirectoryName(GuiIniPath);
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
				System.IO.File.Create(GuiIniPath).Close();
			}
			AuthGoogleIniPath = System.IO.Path.Combine(AppConfigFolderPath, A4MAuthGoogleIniName);
			AuthMicrosoftIniPath = System.IO.Path.Combine(AppConfigFolderPath, A4MAuthMicrosoftIniName);

			A4MFileManager.Get().LoadStemmingFileDictionary();

			A4MTokens a4mTokens = A4MTokens.Get();

			// Read initial 'DarkMode' setting and apply to Palette object.
			try
			{
				// The theme is read here so that the palette is set before the main window is
				// built. Any read error is swallowed, and the palette then keeps whatever value it
				// held before the error.
				bool darkModeEnabled;
				bool darkModeSet = false;
				if (System.IO.File.Exists(GuiIniPath))
				{
					IniFileReader reader = new IniFileReader(GuiIniPath);
					reader.ReadFile();
					// In GUI.ini a DarkMode key takes priority, and ThemeMode is read only when
					// DarkMode cannot be read.
					if (reader.Read("UI", "DarkMode", out darkModeEnabled)) // Old method.
					{
						Palette.Instance.IsDarkMode = darkModeEnabled;
						darkModeSet = true;
					}
					else if (reader.Read("UI", "ThemeMode", typeof(ThemeMode), out Enum val))
					{
						Palette.Instance.Mode = (ThemeMode)val;
						darkModeSet = true;
					}
				}
				// The older SyviZa.ini is read only when GUI.ini set no theme. If neither file
				// sets one, the palette keeps its default.
				if (!darkModeSet && System.IO.File.Exists(A4MIniPath)) // .ini. Old location.
				{
					IniFileReader reader = new IniFileReader(A4MIniPath);
					reader.ReadFile();
					if (reader.Read("App", "DarkMode", out darkModeEnabled))
					{
						Palette.Instance.IsDarkMode = darkModeEnabled;
					}
				}
			}
			catch (Exception e9) {}

			_mainWindow = new MainWindow();
			_mainWindow.Show();
			// Queued on the dispatcher, so the window is raised only after the synchronous
			// InitMainWindow and DoEvents calls below have returned.
			App.Current.Dispatcher.BeginInvoke((Action)(() =>
			{
				var mainWindow = (MainWindow)Current.MainWindow;
				mainWindow.BringToForeground();
			}));
			_mainWindow.InitMainWindow(); // Must call after the form is Show'n and the system token file is processed.
			// Lets queued dispatcher work run before startup is marked complete.
			DoEvents();
			IsInitialized = true;
		}

		/// <summary>
		/// Drops processes that have exited and then counts what is left. For example, with three
		/// entries of which one has exited, the list shrinks to two and 2 is returned.
		/// </summary>
		public static int GetLiveConsoleCount()
		{
			lock (RunningProcess)
			{
				RunningProcess.RemoveAll(p => p.HasExited);
				return RunningProcess.Count;
			}
		}

		/// <summary>
		/// A new worker is created on each call, and the field keeps only the latest one.
		/// </summary>
		public void Run_BackgroundWorker_ClearTempResources()
		{
			_BackgroundWorker_ClearTempResources = new BackgroundWorker();
			_BackgroundWorker_ClearTempResources.DoWork += new DoWorkEventHandler(_BackgroundWorker_ClearTempResources_DoWork);
			_BackgroundWorker_ClearTempResources.RunWorkerAsync();
		}

		private void _BackgroundWorker_ClearTempResources_DoWork(object sender, DoWorkEventArgs e)
		{
			// When the model fails to run, nothing is cleared. Otherwise it points at the cache
			// and temp folders from the settings view model, clears them and quits.
			var a4mcm = new A4MClearTempResourcesModel(IsOutlook64Installed);
			if (!a4mcm.Run())
			{
				return;
			}
			a4mcm.SetCacheTempRoot(SyviZaSettings_VM.Get().CacheFolder, SyviZaSettings_VM.Get().TempFolder, false);
			a4mcm.ClearTempResources();
			a4mcm.Quit(false); // Must make sure that this process is GC'ed right away as there is no reason to keep it around.
		}

		/// <summary>
		/// Only templates that contain "&lt;ProjectPath&gt;" update their folder; otherwise the
		/// folder keeps its previous value. For example, "&lt;ProjectPath&gt;\Logs" with "D:\Work"
		/// gives "D:\Work\Logs".
		/// </summary>
		public static void UpdateTemplatedFolders(string projectFolderPath)
		{
			if(LogsPathTemplate.Contains("<ProjectPath>"))
			{
				LogsFolderPath = LogsPathTemplate.Replace("<ProjectPath>", projectFolderPath);
			}
			if (SearchListsTemplate.Contains("<ProjectPath>"))
			{
				SearchListsFolderPath = SearchListsTemplate.Replace("<ProjectPath>", projectFolderPath);
			}
			if (TokenizationTemplate.Contains("<ProjectPath>"))
			{
				TokenizationFolderPath = TokenizationTemplate.Replace("<ProjectPath>", projectFolderPath);
			}
		}

		/// <summary>
		/// While the drop-down is closed, the wheel event is raised again on the parent and the
		/// original is marked handled. The enclosing view then scrolls and the selection stays as
		/// it is. A parent that is not a UIElement gets no event, but the original is still marked
		/// handled.
		/// </summary>
		private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (!((ComboBox)sender).IsDropDownOpen)
			{
				var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
				{
					RoutedEvent = UIElement.MouseWheelEvent,
					Source = sender
				};
				var parent = ((ComboBox)sender).Parent as UIElement;
				parent?.RaiseEvent(eventArg);
				e.Handled = true;
			}
		}

		private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			_DispatcherUnhandledException(sender, e);
		}

		/// <summary>
		/// Saves whatever state it can and then either relaunches the app or shuts it down;
		/// e.Handled stops WPF from ending the process itself.
		/// </summary>
		private void _DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			bool quietError = true;
			// The exact type name is compared, so classes derived from ExceptionEx do not match.
			// An ExceptionEx with ExitCode -1 sets quietError to false, and the handler then shows
			// no message.
			if (e.Exception.GetType().ToString() == "SyviZa.Tools.ExceptionEx")
			{
				quietError = !(((ExceptionEx)e.Exception).ExitCode == -1);
			}
			// This fails when exceptions occur before the UI is fully loaded!
			if (IsInitialized)
            {
				if (MainWindow_VM.Get() != null)
				{
					// Each page refresh has its own try, so one failure does not stop the others
					// or the ini saves.
					try
					{
						MainWindow_VM.Get().SyviZaSettingsPage?.UpdateBoundSources();
					}
					catch (Exception e2) { }
					try
					{
						MainWindow_VM.Get().ProjectSettingsPage?.UpdateBoundSources();
					}
					catch (Exception e2) { }
					try
					{
						MainWindow_VM.Get().SessionSettingsPage?.UpdateBoundSources();
					}
					catch (Exception e2) { }
					MainWindow_VM.Get().Project.SaveProjectIniFile(false, -1);
					MainWindow_VM.Get().SelectedSession?.SaveSessionIniFile(false);
					MainWindow_VM.Get().SaveAppIniFile();
				}
				if (Gui.Get() != null)
				{
					// The flag is toggled before SaveGuiIniFile. When IsInitialized is false or
					// Gui.Get() is null, it is not toggled and the shutdown branch runs.
					HasRestarted = !HasRestarted;
					Gui.Get().SaveGuiIniFile();
				}
				OAuth.Get()?.SaveAuthGoogleIniFile();
				OAuth.Get()?.SaveAuthMicrosoftIniFile();
			}

			// A model that never finished initializing is killed, while an initialized one is
			// asked to quit.
			if(!A4MQueryConsoleModel.Get(false).IsInitialized)
			{
				A4MQueryConsoleModel.Get(false).Kill();
			}
			else
			{
				A4MQueryConsoleModel.Get(false).Quit();
			}

			e.Handled = true;

			if (HasRestarted)
			{
				if (quietError)
				{
					if (this._mainWindow != null && IsInitialized)
					{
						_mainWindow.ShowUnhandledExceptionMessage("An unexpected error occurred:" + Environment.NewLine + e.Exception.Message + Environment.NewLine + Environment.NewLine +
						"The application will be restarted.");
					}
					else
					{
						MessageBoxResult result = MessageBox.Show("An unexpected error occurred:" + Environment.NewLine + e.Exception.Message + Environment.NewLine + Environment.NewLine +
						"The application will be restarted.", App.SyviZa, MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}

				// cmd's choice waits about one second, with Y as the default answer, then START
				// relaunches the entry assembly once this process has ended.
				Process.Start(new ProcessStartInfo()
				{
					Arguments = "/C choice /C Y /N /D Y /T 1 & START \"\" \"" + Assembly.GetEntryAssembly().Location + "\"",
					WindowStyle = ProcessWindowStyle.Hidden,
					CreateNoWindow = true,
					FileName = "cmd.exe"
				});
				// Kill soft-locking threads.
				Process.GetCurrentProcess().Kill();
			}
			else
			{
				if (quietError)
				{
					if (this._mainWindow != null && IsInitialized)
					{
						_mainWindow.ShowUnhandledExceptionMessage("An unexpected error occurred:" + Environment.NewLine + e.Exception.Message + Environment.NewLine + Environment.NewLine +
						"Please contact our support at: helpdesk@vendor.example");
					}
					else
					{
						MessageBoxResult result = MessageBox.Show("An unexpected error occurred:" + Environment.NewLine + e.Exception.Message + Environment.NewLine + Environment.NewLine +
						"Please contact our support at: helpdesk@vendor.example", App.SyviZa, MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
				Shutdown();
			}
		}

		/// <summary>
		/// Each argument is split at its first '=' and every leading '/' or '-' is stripped from
		/// the key. For example, /mode="fast" stores mode=fast, and --verbose with no value stores
		/// verbose=true.
		/// </summary>
		private void ParseArgs(string[] inArgs)
		{
			/*
			 * 1.	If the flag is absent, then the value of the option is assumed to be 'true'.
			 * 2.	If the value is in quotation marks, the quotes are removed.
			 */
			Singletons.DataStore.ExePath = Assembly.GetExecutingAssembly().Location;
			Singletons.DataStore.ExeFile = System.IO.Path.GetFileName(global::SyviZa.Singletons.DataStore.ExePath);
			Singletons.DataStore.ExeDir = System.IO.Path.GetDirectoryName(global::SyviZa.Singletons.DataStore.ExePath);

			foreach (string s in inArgs)
			{
				string[] args = new string[2];
				var split = s.Split("=".ToCharArray(), 2);
				args[0] = split[0];
				if (split.Length > 1)
					args[1] = split[1];
				while (args[0].StartsWith("/") || args[0].StartsWith("-"))
					args[0] = args[0].Substring(1);
				// Quotes are trimmed before whitespace, so a value such as "x" yields x.
				if (string.IsNullOrWhiteSpace(args[1]))
					args[1] = "true";
				else
					args[1] = args[1].Trim("\"".ToCharArray()).Trim();
				global::SyviZa.Singletons.DataStore.Information.Add(args[0], args[1]);
			}
		}

		internal static Dictionary<string, string> Localized { get; private set; }

		private static ResourceDictionary _localized = new ResourceDictionary();

		// Temporary (until we support more languages).
		public static void SetLocalization()
		{
			// Always loads the English dictionary, and Localized is rebuilt from its keys with
			// every value cast to string.
			_localized.Source = new Uri("/SyviZa;component/Resources/EN.xaml", UriKind.RelativeOrAbsolute);
			Localized?.Clear();
			Localized = _localized.Keys.Cast<string>().ToDictionary(x => x, x => (string)_localized[x]);
		}

		/// <summary>
		/// Pushes a nested frame that ends when a Background-priority callback runs, so all queued
		/// work of higher priority is handled first.
		/// </summary>
		public static void DoEvents()
		{
			var frame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
				new Action<object>(arg =>
				{
					var fr = arg as DispatcherFrame;
					fr.Continue = false;
				}), frame);
			Dispatcher.PushFrame(frame);
		}

		public static string A4MAuthenticatorDisplayArg // Both displayed and A4M.exe need to use the remembered setting.
		{
			get {
				// The value is taken from the palette each time it is read, so it follows the
				// theme loaded in OnStartup and any later change to it.
				return Palette.Instance.IsDarkMode ? "-display:darkmode" : "-display:lightmode";
			}
		}

		/// <summary>
		/// Turns off text search on each ComboBox; a failed cast or assignment is ignored.
		/// </summary>
		private void ComboBox_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				((ComboBox)sender).IsTextSearchEnabled = false;
			}
			catch (Exception ex)
			{
			}
		}
	}
}
