/*
 * Runs one external helper console process that answers JSON commands, and wraps each command in a
 * blocking method. Each request clears its own got flag and writes one JSON line through the UTF-8
 * standard-input writer. It then polls every 10 ms until ProcessConsoleEvent, given the reply's
 * command name and JSON, stores the parsed reply in the matching args field and sets that flag; a
 * pass limit, the exited flag or application close can also end the wait. Get builds the one
 * shared instance and hooks the static running and exited handlers. Run must bring the helper up
 * first, because requests send nothing unless the running flag is set. Quit and Kill clear the
 * shared reference so the next Get builds a new instance.
 */
using System;
using System.IO;
using System.Text;
using SyviZa;
using SyviZa.Tools.Json;
using SyviZa.ViewModel;

namespace SyviZa.Model {
	/// <summary>
	/// The constructor is private, so Get is the only place an instance is created, and the static
	/// handlers always act on that shared instance.
	/// </summary>
	class A4MQueryConsoleModel {
		/// <summary>
		/// Within this class it is only ever assigned null. Run reaches its standard input, Kill
		/// ends it, and the running handler reads its HasExited.
		/// </summary>
		public System.Diagnostics.Process _processA4MQueryConsole;
		A4MQueryConsoleThread _a4MQueryConsoleThread;
		/// <summary>
		/// Created by Run over the process's standard input, using a UTF-8 encoding that writes no
		/// byte order mark. Every command goes out through it as one JSON line.
		/// </summary>
		System.IO.StreamWriter _UTF8StandardInput;
		/// <summary>
		/// Null until Get runs, and null again after Quit or a Kill that does not throw, so the
		/// next Get creates a new instance.
		/// </summary>
		static A4MQueryConsoleModel _a4MQueryConsoleModel = null;
		/// <summary>
		/// Each got flag pairs with one kind of reply. A request clears the flag before sending,
		/// and ProcessConsoleEvent sets it only after the reply has been stored. _failedRequest is
		/// set only by the exit message, and only GetLicense waits on it.
		/// </summary>
		bool _failedRequest, _gotLicense, _gotSessionUID, _gotConfigInfo;
		bool _gotOutlookInfo, _gotHardwareSigArgs, _gotProxy, _gotAppNews;
		bool _gotStringEncryptDecrypt, _gotConfigPath,  _gotDateRangeScript, _gotEmailFieldList; 
		bool _gotExitCodeMessage, _gotWindowsInfo, _gotOAuthClientInfo, _gotSetOAuthClientInfo, _gotOutlookSetup;
		bool _gotImapConfig, _gotStorePath, _gotSetCacheTempRoot, _gotFileEncoding, _gotCheckAiPrompt;
		bool _gotAiModels;
		/// <summary>
		/// _clearCache, _clearTempResources and _importedStemmingFile carry no data; their replies
		/// only set the flag. _gotFilterScript pairs with _filterScriptArgs.
		/// </summary>
		bool _clearCache, _clearTempResources, _importedStemmingFile, _gotFilterScript;
		/// <summary>
		/// Running becomes true when the helper reports Initializing and the process has not
		/// exited. Exited becomes true on the exit message. Both go back to false when a new thread
		/// object is built.
		/// </summary>
		bool _isA4MConsoleProcessRunning, _isA4MConsoleProcessExited;
		/// <summary>
		/// Static because the handlers that write the two state flags are static. Every write to
		/// those flags, in the handlers and in _CreateA4MQueryConsoleThread, happens under this
		/// lock.
		/// </summary>
		private static readonly object _lockRunningFlags = new object();
		/// <summary>
		/// Copied from the exit event args by the exited handler; it stays 0 until the helper
		/// exits.
		/// </summary>
		protected int _exitCode;
		/// <summary>
		/// Unlike the other replies, these two are kept as raw JSON strings and are not read into
		/// args objects.
		/// </summary>
		public string _configInfoJson;
		public string _getAiModelsJson;
		public int ExitCode => _exitCode;

				/// <summary>
				/// Each store holds the last parsed reply of its kind and starts as a default
				/// object. A method that returns its store without a timeout check can therefore
				/// hand back an earlier or default value. Three license commands share
				/// _licenseArgs, and three proxy commands share _proxyArgs.
				/// </summary>
				public LicenseArgs _licenseArgs = new LicenseArgs();
		public SessionUIDArgs _sessionUIDArgs = new SessionUIDArgs();
		private GetOutlookInfoArgs _getOutlookInfoArgs = new GetOutlookInfoArgs();
		public HardwareSigArgs _hardwareSigArgs = new HardwareSigArgs();
		public ProxyArgs _proxyArgs = new ProxyArgs();
		public GetAppNewsArgs _getAppNewsArgs = new GetAppNewsArgs();
		public StringEncryptDecryptArgs _stringEncryptDecryptArgs = new StringEncryptDecryptArgs();
		public GetConfigPathArgs _getConfigPathArgs = new GetConfigPathArgs();
		public GetDateRangeScriptArgs _getDateRangeScriptArgs = new GetDateRangeScriptArgs();
		public GetEmailFieldListArgs _getEmailFieldListArgs = new GetEmailFieldListArgs();
		public StandardStringArgs _getExitCodeMessageArgs = new StandardStringArgs();
		public GetWindowsInfoArgs _getWindowsInfoArgs = new GetWindowsInfoArgs();
		public GetOAuthClientInfoArgs _getOAuthClientInfoArgs = new GetOAuthClientInfoArgs();
		public SetOAuthClientInfoArgs _setOAuthClientInfoArgs = new SetOAuthClientInfoArgs();
		public GetOutlookSetupArgs _getOutlookSetupArgs = new GetOutlookSetupArgs(); 
		public GetImapConfigArgs _getImapConfigArgs = new GetImapConfigArgs();
		public GetStorePathArgs _getStorePathArgs = new GetStorePathArgs();
		public SetCacheTempRootArgs _setCacheTempRootArgs = new SetCacheTempRootArgs();
		public GetFileEncodingArgs _getFileEncodingArgs = new GetFileEncodingArgs();
		public GetCheckAiPromptArgs _getCheckAiPromptArgs = new GetCheckAiPromptArgs();
		public FilterScriptArgs _filterScriptArgs = new FilterScriptArgs();

		public int Pid { get; set; }
		/// <summary>
		/// Set to true when ProcessConsoleEvent sees Initializing; nothing on this instance sets it
		/// back to false.
		/// </summary>
		public bool IsInitialized { get; private set; }
		/// <summary>
		/// True while a request waits for its reply. The exited handler also clears it.
		/// </summary>
		public bool IsBusy { get; private set; }

		/// <summary>
		/// Raised only from ProcessConsoleEvent. Get attaches the static handlers, which ignore the
		/// sender and act on the shared instance.
		/// </summary>
		private event EventHandler A4MConsoleProcessRunning;
		private event EventHandler A4MConsoleProcessExited;


		/// <summary>
		/// Returns the existing instance, or null when none exists and the application is closed.
		/// force64Console only matters on the call that creates the instance; later calls ignore
		/// it.
		/// </summary>
		public static A4MQueryConsoleModel Get(bool force64Console = false) {
			if (_a4MQueryConsoleModel != null || App.IsClosed) {
				return _a4MQueryConsoleModel;
			}
			_a4MQueryConsoleModel = new A4MQueryConsoleModel(force64Console);
			_a4MQueryConsoleModel.A4MConsoleProcessRunning += _a4MQueryConsoleModel_Running;
			_a4MQueryConsoleModel.A4MConsoleProcessExited += _a4MQueryConsoleModel_Exited;
			return _a4MQueryConsoleModel;
		}

		/// <summary>
		/// Does not start the helper; Run does that. The flags start false.
		/// </summary>
		A4MQueryConsoleModel(bool force64Console = false) {
			_CreateA4MQueryConsoleThread(force64Console);
			IsInitialized = false;
			IsBusy = false;
		}

		/// <summary>
		/// Ends the process without sending Quit and clears the shared reference. Any exception is
		/// swallowed; if Kill throws, the reference stays set. The state flags on this instance are
		/// not touched.
		/// </summary>
		public void Kill() {
			try {
				if (_processA4MQueryConsole != null) {
					_processA4MQueryConsole.Kill();
				}
				_a4MQueryConsoleModel = null;
			} catch (System.Exception) {
			}
		}

		/// <summary>
		/// Builds a fresh thread object and clears the process reference and both state flags, so
		/// Run can start over after an exit. Run calls this without an argument, so a restart
		/// always uses the default force64Console of false.
		/// </summary>
		private void _CreateA4MQueryConsoleThread(bool force64Console = false) {
			_a4MQueryConsoleThread = new A4MQueryConsoleThread(this, force64Console);
			_processA4MQueryConsole = null;

			lock ( _lockRunningFlags ) {
				_isA4MConsoleProcessRunning = false;
				_isA4MConsoleProcessExited  = false;
			}
		}

		/// <summary>
		/// Marks the shared instance as running only while its process has not exited; an
		/// Initializing seen after the process ended leaves the flag false. _processA4MQueryConsole
		/// must be set by the time this runs.
		/// </summary>
		private static void _a4MQueryConsoleModel_Running(object sender, EventArgs e) {
			lock ( _lockRunningFlags ) {
				_a4MQueryConsoleModel._isA4MConsoleProcessRunning = !_a4MQueryConsoleModel._processA4MQueryConsole.HasExited;
			}
		}

		/// <summary>
		/// Does nothing if Quit or Kill has already cleared the shared reference. Otherwise it ends
		/// the busy state, flips the running and exited flags and keeps the exit code. The cast
		/// relies on e being the EventThreadBase built in ProcessConsoleEvent.
		/// </summary>
		private static void _a4MQueryConsoleModel_Exited(object sender, EventArgs e) {
			lock ( _lockRunningFlags ) {
				if (_a4MQueryConsoleModel != null) {
					_a4MQueryConsoleModel.IsBusy=false;
					_a4MQueryConsoleModel._isA4MConsoleProcessRunning = false;
					_a4MQueryConsoleModel._isA4MConsoleProcessExited = true;
                    _a4MQueryConsoleModel._exitCode = (e as EventThreadBase).ExitCode;
				}
			}
		}

		/// <summary>
		/// Dispatches one helper message by command name. Most replies are parsed with
		/// NetJsonReader.ReadObject into a new args object, stored, and only then flagged, so a
		/// waiting request never sees the flag before the data. Any exception, including a parse
		/// failure, is swallowed and leaves the flag unset, so that request waits until its limit
		/// or the helper exits. Unknown names are ignored, and exitCode is used only for the exit
		/// message.
		/// </summary>
		public void ProcessConsoleEvent(string json, string command, int exitCode=0) {
			object o = null;
			try {
				switch (command) {
				// The helper's first message. Raising the running event here is what lets Run's
				// startup loop end.
				case "Initializing":
					IsInitialized = true;
					A4MConsoleProcessRunning?.Invoke(this, new EventArgs());
					break;
				case "CheckAiPrompt":
					o = new GetCheckAiPromptArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getCheckAiPromptArgs = o as GetCheckAiPromptArgs;
					_gotCheckAiPrompt = true;
					break;
				case "ClearCache":
					_clearCache = true;
					break;
				case "ClearTempResources":
					_clearTempResources = true;
					break;
				case "CheckFilterScript":
					o = new FilterScriptArgs();
					NetJsonReader.ReadObject(json, ref o);
					_filterScriptArgs = o as FilterScriptArgs;
					_gotFilterScript = true;
					break;
				// GetProxy, SetProxy and CheckProxy share one store and one flag, so the reply to
				// any of them satisfies whichever proxy request is waiting.
				case "CheckProxy":
				case "GetProxy":
				case "SetProxy":
					o = new ProxyArgs();
					NetJsonReader.ReadObject(json, ref o);
					_proxyArgs = o as ProxyArgs;
					_gotProxy = true;
					break;
				case "GetAppNews":
					o = new GetAppNewsArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getAppNewsArgs = o as GetAppNewsArgs;
					_gotAppNews = true;
					break;
				// Stored as the raw reply text; the caller of GetConfigInfo parses it.
				case "GetConfigInfo":
					_configInfoJson = json;
					_gotConfigInfo = true;
					break;
				case "GetAiModels":
					_getAiModelsJson = json;
					_gotAiModels = true;
					break;
				case "GetConfigPath":
					o = new GetConfigPathArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getConfigPathArgs = o as GetConfigPathArgs;
					_gotConfigPath = true;
					break;
				case "GetDateRangeScript":
					o = new GetDateRangeScriptArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getDateRangeScriptArgs = o as GetDateRangeScriptArgs;
					_gotDateRangeScript = true;
					break;
				case "GetEmailFieldList":
					o = new GetEmailFieldListArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getEmailFieldListArgs = o as GetEmailFieldListArgs;
					_gotEmailFieldList = true;
					break;
				case "GetExitCodeMessage":
					o = new StandardStringArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getExitCodeMessageArgs = o as StandardStringArgs;
					_gotExitCodeMessage = true;
					break;
				case "GetFileEncoding":
					o = new GetFileEncodingArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getFileEncodingArgs = o as GetFileEncodingArgs;
					_gotFileEncoding = true;
					break;
				case "GetHardwareSig":
					o = new HardwareSigArgs();
					NetJsonReader.ReadObject(json, ref o);
					_hardwareSigArgs = o as HardwareSigArgs;
					_gotHardwareSigArgs = true;
					break;
				case "GetImapConfig":
					o = new GetImapConfigArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getImapConfigArgs = o as GetImapConfigArgs;
					_gotImapConfig = true;
					break;
				case "GetOutlookInfo":
					o = new GetOutlookInfoArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getOutlookInfoArgs = o as GetOutlookInfoArgs;
					_gotOutlookInfo = true;
					break;
				case "ImportStemmingFile":
					_importedStemmingFile = true;
					break;
				// GetLicense, SetLicense and ImportKey share one store and one flag, so the reply
				// to any of them ends whichever license wait is running.
				case "GetLicense":
				case "SetLicense":
				case "ImportKey":
					o = new LicenseArgs();
					NetJsonReader.ReadObject(json, ref o);
					_licenseArgs = o as LicenseArgs;
					_gotLicense = true;
					break;
				case "GetOAuthClientInfo":
					o = new GetOAuthClientInfoArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getOAuthClientInfoArgs = o as GetOAuthClientInfoArgs;
					_gotOAuthClientInfo = true;
					break;
				case "GetOutlookSetup":
					o = new GetOutlookSetupArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getOutlookSetupArgs = o as GetOutlookSetupArgs;
					_gotOutlookSetup = true;
					break;
				case "GetSessionUID":
					o = new SessionUIDArgs();
					NetJsonReader.ReadObject(json, ref o);
					_sessionUIDArgs = o as SessionUIDArgs;
					_gotSessionUID = true;
					break;
				case "GetStorePath":
					o = new GetStorePathArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getStorePathArgs = o as GetStorePathArgs;
					_gotStorePath = true;
					break;
				case "GetWindowsInfo":
					o = new GetWindowsInfoArgs();
					NetJsonReader.ReadObject(json, ref o);
					_getWindowsInfoArgs = o as GetWindowsInfoArgs;
					_gotWindowsInfo = true;
					break;
				case "SetCacheTempRoot":
					o = new SetCacheTempRootArgs();
					NetJsonReader.ReadObject(json, ref o);
					_setCacheTempRootArgs = o as SetCacheTempRootArgs;
					_gotSetCacheTempRoot = true;
					break;
				case "SetOAuthClientInfo":
					o = new SetOAuthClientInfoArgs();
					NetJsonReader.ReadObject(json, ref o);
					_setOAuthClientInfoArgs = o as SetOAuthClientInfoArgs;
					_gotSetOAuthClientInfo = true;
					break;
				case "StringEncrypt":
				case "StringDecrypt":
					o = new StringEncryptDecryptArgs();
					NetJsonReader.ReadObject(json, ref o);
					_stringEncryptDecryptArgs = o as StringEncryptDecryptArgs;
					_gotStringEncryptDecrypt = true;
					break;
				// Setting _failedRequest lets GetLicense stop waiting when the helper dies. The
				// other waits rely on their own timeouts or on the exited flag set by the event below.
				case "A4MConsoleProcessExited":
					// The exit code is carried in EventThreadBase because the exited handler reads
					// it from there.
					var args = new EventThreadBase { ExitCode = exitCode };
					_failedRequest = true;
					A4MConsoleProcessExited?.Invoke(this, args);
					break;
				// Needs no action; the running state comes from Initializing instead.
				case "A4MConsoleProcessStarted":
					break;
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Returns true at once if the helper is already running. After an exit it first rebuilds
		/// the thread object so the helper can be started again. It returns false when Init fails
		/// or the helper exited during startup.
		/// </summary>
		public bool Run() {
			if ( _isA4MConsoleProcessRunning ) {
				return true;
			}
			if ( _isA4MConsoleProcessExited ) {
				_CreateA4MQueryConsoleThread();
			}
			bool initialized = _a4MQueryConsoleThread.Init();
			if ( initialized ) {
				// Reaches the process through the shared reference, not this. UTF8Encoding(false)
				// keeps a byte order mark out of the first command line.
				_UTF8StandardInput = new StreamWriter(_a4MQueryConsoleModel._processA4MQueryConsole.StandardInput.BaseStream, new System.Text.UTF8Encoding(false));
				_a4MQueryConsoleThread.StartThreadError();
				_a4MQueryConsoleThread.StartThreadOutput();
				// No timeout: this ends only when the running handler or the exited handler flips
				// a flag.
				while ( !_isA4MConsoleProcessRunning && !_isA4MConsoleProcessExited ) {
					System.Threading.Thread.Sleep(10);
				}
			}
			return !_isA4MConsoleProcessExited && initialized;
		}

		/// <summary>
		/// Returns at once if the helper has already exited. If it is running, this sends Quit and
		/// waits, with no timeout, until the exited handler clears the running flag or the
		/// reference is cleared. In every case that gets past the first check, the shared reference
		/// is cleared so Get builds a new instance next time.
		/// </summary>
		public void Quit() {
			if (_isA4MConsoleProcessExited) {
				return;
			}
			if ( _isA4MConsoleProcessRunning ) {
				NetJsonWriter c = new NetJsonWriter(new A4MCommand { Command = "Quit" });
				_a4MQueryConsoleModel?.WriteLineIntoUTF8StandardInput(c.BuildJson());
				while ( _a4MQueryConsoleModel != null && _isA4MConsoleProcessRunning ) {
					System.Threading.Thread.Sleep(10);
				}
				
			}
			_a4MQueryConsoleModel = null;
		}

		/// <summary>
		/// This wait has no timeout and no message pumping, so it blocks until the reply arrives
		/// or the helper exits.
		/// The same holds for ClearCache, ClearTempResources, ImportStemmingFile, GetConfigInfo,
		/// GetProxy, GetImapConfig and ValidateFilter.
		/// </summary>
		public GetOutlookInfoArgs GetOutlookInfo() {
			// Sends nothing and returns null when the helper is not running. If the helper exits
			// during the wait, this returns the previously stored args.
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotOutlookInfo = false;

				NetJsonWriter c = new NetJsonWriter(new A4MCommand { Command = "GetOutlookInfo" });
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotOutlookInfo && !_isA4MConsoleProcessExited) {
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return _getOutlookInfoArgs;
			}
			return null;
		}
		/// <summary>
		/// Returns true when the reply arrives and also when the helper exits first, so true does
		/// not prove the cache was cleared. It returns false only when the helper was not running.
		/// </summary>
		public bool ClearCache(string cache, string location) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_clearCache = false;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandClearCache {Command="ClearCache",Cache=cache,Location=location});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while ( !_clearCache && !_isA4MConsoleProcessExited ) {
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same pattern as ClearCache: true on reply or exit, false only when the helper was not
		/// running.
		/// </summary>
		public bool ClearTempResources() {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_clearTempResources = false;

				NetJsonWriter c = new NetJsonWriter(new A4MCommand { Command = "ClearTempResources" });
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while ( !_clearTempResources && !_isA4MConsoleProcessExited ) {
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// sourceLocation is sent as given. The result means the same as in ClearCache, not that
		/// the import succeeded.
		/// </summary>
		public bool ImportStemmingFile(string sourceLocation) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_importedStemmingFile = false;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandImportStemmingFile { Command = "ImportStemmingFile", Source = sourceLocation });
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while ( !_importedStemmingFile && !_isA4MConsoleProcessExited ) {
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// This wait ends only on the reply, on the exit message through _failedRequest, or on
		/// application close, and it calls App.DoEvents on each 10 ms pass. It returns null after
		/// an exit, and otherwise the stored license, including when the loop ended because the
		/// application closed.
		/// </summary>
		public LicenseArgs GetLicense() {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotLicense = false;
				// Reset so that an exit recorded before this request does not end the wait at
				// once.
				_failedRequest = false;

				NetJsonWriter c = new NetJsonWriter(new A4MCommand { Command = "GetLicense" });
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());
				while ( !_gotLicense && !_failedRequest ) {
					System.Threading.Thread.Sleep(10);
					App.DoEvents();
					if ( App.IsClosed ) {
						break;
					}
				}
				IsBusy = false;
				return !_failedRequest ? _licenseArgs : null;
			}
			return null;
		}

		/// <summary>
		/// Waits without a timeout but leaves the loop when the application closes or the helper
		/// exits, and then returns whatever session data was stored earlier.
		/// </summary>
		public SessionUIDArgs GetSessionUID() {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotSessionUID = false;

				NetJsonWriter c = new NetJsonWriter(new A4MCommand { Command = "GetSessionUID" });
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());
				while ( !_gotSessionUID && !_isA4MConsoleProcessExited ) {
					System.Threading.Thread.Sleep(10);
					App.DoEvents();
					if ( App.IsClosed ) {
						break;
					}
				}
				IsBusy = false;
				return _sessionUIDArgs;
			}
			return null;
		}

		/// <summary>
		/// Returns the raw JSON reply. If the helper exits first, it returns the JSON from an
		/// earlier call, or null if there was none.
		/// </summary>
		public string GetConfigInfo(string license) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotConfigInfo = false;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandGetConfigInfo {Command = "GetConfigInfo",License=license});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotConfigInfo && !_isA4MConsoleProcessExited) {
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return _configInfoJson;
			}
			return null;
		}
		/// <summary>
		/// Waits up to 500 passes of at least 10 ms, about 5 s, or until the application closes; it
		/// does not watch the exited flag.
		/// </summary>
		public string GetAiModels() {
			if (_isA4MConsoleProcessRunning) {
				// this can take some time as we query the AI for models list
				IsBusy = true;
				_gotAiModels = false;
				// Cleared before sending so that a timeout returns null rather than an earlier
				// model list.
				_getAiModelsJson = null;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandGetAiModels {Command = "GetAiModels"});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotAiModels && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
					App.DoEvents();
					if ( App.IsClosed ) {
						break;
					}
				}
				IsBusy = false;
				return _getAiModelsJson;
			}
			return null;
		}

		/// <summary>
		/// Gives up after 500 passes, roughly 5 s, and returns null. A reply that comes later still
		/// overwrites _licenseArgs.
		/// </summary>
		public LicenseArgs SetLicense(string activationCode="", string activationPassword="") {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotLicense = false;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandSetLicense {
					Command ="SetLicense",
					ActivationCode= activationCode,
					ActivationPassword= activationPassword
				});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());
				while (!_gotLicense && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				// i equals max only when the loop ran out of passes, which is how a timeout is
				// told apart from a reply here and in the other limited waits.
				return i == max ? null : _licenseArgs;
			}
			return null;
		}

		/// <summary>
		/// No pass limit: waits for the reply or the helper's exit, and after an exit returns the
		/// previously stored proxy args.
		/// </summary>
		public ProxyArgs GetProxy(string proxyType) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotProxy = false;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandGetProxy {
					Command ="GetProxy",
					ProxyType=proxyType
				});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotProxy && !_isA4MConsoleProcessExited) {
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return _proxyArgs;
			}
			return null;
		}
		/// <summary>
		/// port is nullable and defaults to 0. All settings go out in one command, and the reply
		/// lands in the _proxyArgs that GetProxy and CheckProxy also use.
		/// </summary>
		public ProxyArgs SetProxy(string proxyType="", bool enabled = false, bool useRegistry = true, string server="", int? port=0, string protocol="", string userName="", string password="") {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotProxy = false;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandProxy {
					Command="SetProxy",
					ProxyType=proxyType,
					Enabled=enabled,
					UseRegistry=useRegistry,
					Server=server,
					Port=port,
					Protocol=protocol,
					UserName=userName,
					Password=password
				});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotProxy && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _proxyArgs;
			}
			return null;
		}
		/// <summary>
		/// Same command shape as SetProxy under the name CheckProxy. This loop also calls
		/// App.DoEvents on each pass and returns null after about 5 s without a reply.
		/// </summary>
		public ProxyArgs CheckProxy(string proxyType="", bool enabled = false, bool useRegistry = true, string server="", int? port=0, string protocol="", string userName="", string password="") {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotProxy = false;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandProxy {
					Command="CheckProxy",
					ProxyType=proxyType,
					Enabled=enabled,
					UseRegistry=useRegistry,
					Server=server,
					Port=port,
					Protocol=protocol,
					UserName=userName,
					Password=password
				});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotProxy && i<max) {
					i++;
					App.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _proxyArgs;
			}
			return null;
		}

		/// <summary>
		/// Waits at most 300 passes, about 3 s. It returns _getAppNewsArgs whether or not a reply
		/// came, so a timeout yields the previous or default object rather than null.
		/// </summary>
		public GetAppNewsArgs GetAppNews() {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotAppNews = false;
				int i=0;
				int max=300;//3 sec

				// GuiVersion is read on every call from the FileVersion of the file named by
				// App.A4M5GuiExeName.
				NetJsonWriter c = new NetJsonWriter(new A4MCommandGetAppNews {
					Command ="GetAppNews",
					GuiVersion=System.Diagnostics.FileVersionInfo.GetVersionInfo(App.A4M5GuiExeName).FileVersion
				});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while ( !_gotAppNews && i < max ) {
					i++;
					App.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return _getAppNewsArgs;
			}
			return null;
		}
		/// <summary>
		/// source is sent as given. The reply goes to the license store shared with GetLicense and
		/// SetLicense; null means no reply within about 5 s.
		/// </summary>
		public LicenseArgs ImportKey(string source) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotLicense = false;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandImportKey {Command ="ImportKey",Source=source});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());
				while (!_gotLicense && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _licenseArgs;
			}
			return null;
		}

		/// <summary>
		/// encrypt picks the command name, StringEncrypt or StringDecrypt. Both replies land in one
		/// store, and null means no reply within about 5 s.
		/// </summary>
		public StringEncryptDecryptArgs StringEncryptDecrypt(bool encrypt, string value, bool sharedPassword = false) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotStringEncryptDecrypt = false;
				int i=0;
				int max=500;

				var StringEncryptDecrypt = new A4MCommandStringEncryptDecrypt {
					Command = encrypt ? "StringEncrypt" : "StringDecrypt",
					SharedPassword = sharedPassword,
					Value = value
				};
				var c = new NetJsonWriter(StringEncryptDecrypt);
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());
				while (!_gotStringEncryptDecrypt && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _stringEncryptDecryptArgs;
			}
			return null;
		}

		/// <summary>
		/// No pass limit: ends on the reply or the helper's exit. After an exit it returns the
		/// earlier stored IMAP config.
		/// </summary>
		public GetImapConfigArgs GetImapConfig(string emailAddress) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotImapConfig = false;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandGetImapConfig {
					Command="GetImapConfig",
					EmailAddress=emailAddress
				});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotImapConfig && !_isA4MConsoleProcessExited) {
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return _getImapConfigArgs;
			}
			return null;
		}

		/// <summary>
		/// Sent under the command name CheckFilterScript with filterType as Type and filterString
		/// as Query. There is no pass limit, and an exit returns the earlier result.
		/// </summary>
		public FilterScriptArgs ValidateFilter(string filterType, string filterString) {
				if (_isA4MConsoleProcessRunning) {
					IsBusy = true;
					_gotFilterScript = false;

					NetJsonWriter c = new NetJsonWriter(new A4MCommandCheckFilterScript {
						Command="CheckFilterScript",
						Type=filterType,
						Query=filterString
					});
					_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

					while (!_gotFilterScript && !_isA4MConsoleProcessExited) {
						System.Threading.Thread.Sleep(10);
					}
					IsBusy = false;
					return _filterScriptArgs;
				}
				return null;
		}

		/// <summary>
		/// Asks the helper only until one reply has arrived. After that, every call on this
		/// instance returns the stored path without contacting the helper, even across a restart by
		/// Run.
		/// </summary>
		public GetConfigPathArgs GetConfigPath() {
			return _gotConfigPath ? _getConfigPathArgs : _getConfigPath();
		}

		/// <summary>
		/// A timeout returns null and leaves the flag false, so the next GetConfigPath call asks
		/// again.
		/// </summary>
		private GetConfigPathArgs _getConfigPath() {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotConfigPath = false;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommand{Command = "GetConfigPath"});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotConfigPath && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _getConfigPathArgs;
			}
			return null;
		}

		/// <summary>
		/// The format and both dates are sent as given strings; nothing is parsed or checked here.
		/// </summary>
		public GetDateRangeScriptArgs GetDateRangeScript(string sourceFormat, string dateFrom, string dateTo) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotDateRangeScript = false;
				int i=0;
				int max=500;

				var GetDateRangeScript = new A4MGetDateRangeScript {
					Command = "GetDateRangeScript",
					DateFrom = dateFrom,
					DateTo = dateTo,
					SourceFormat = sourceFormat
				};
				NetJsonWriter c = new NetJsonWriter(GetDateRangeScript);
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotDateRangeScript && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _getDateRangeScriptArgs;
			}
			return null;
		}

		/// <summary>
		/// Unlike most requests, this one does not set IsBusy on entry but clears it on return, and
		/// it writes through this instance rather than the shared reference. It has the same limit
		/// of about 5 s.
		/// </summary>
		public GetEmailFieldListArgs GetEmailFieldList(string format) {
			if (_isA4MConsoleProcessRunning) {
				_gotEmailFieldList = false;
				int i=0;
				int max=500;

				var GetEmailFieldList = new GetEmailFieldList {
					Command = "GetEmailFieldList",
					Format = format
				};
				NetJsonWriter c = new NetJsonWriter(GetEmailFieldList);
				WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotEmailFieldList && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _getEmailFieldListArgs;
			}
			return null;
		}

		/// <summary>
		/// Asks the helper for the text for exitCode. Once the helper has exited, the running flag
		/// is false, so this returns null without sending.
		/// </summary>
		public StandardStringArgs GetExitCodeMessage(int exitCode) {
			if (_isA4MConsoleProcessRunning) {
				_gotExitCodeMessage = false;
				int i=0;
				int max=500;

				var GetExitCodeMessage = new GetExitCodeMessage {
					Command = "GetExitCodeMessage",
					ExitCode = exitCode
				};
				NetJsonWriter c = new NetJsonWriter(GetExitCodeMessage);
				WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotExitCodeMessage && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _getExitCodeMessageArgs;
			}
			return null;
		}

		/// <summary>
		/// Sends a command with no parameters. Null means no reply within about 5 s.
		/// </summary>
		public GetWindowsInfoArgs GetWindowsInfo() {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotWindowsInfo = false;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommand {Command="GetWindowsInfo"});
				string s = c.BuildJson();
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(s);

				while (!_gotWindowsInfo && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _getWindowsInfoArgs;
			}
			return null;
		}
		/// <summary>
		/// provider is sent as given. Null means no reply within about 5 s.
		/// </summary>
		public GetOAuthClientInfoArgs GetOAuthClientInfo(string provider) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotOAuthClientInfo = false;
				int i=0;
				int max=500;

				var GetOAuthClientInfo = new A4MGetOAuthClientInfo {
					Command = "GetOAuthClientInfo",
					Provider = provider
				};
				NetJsonWriter c = new NetJsonWriter(GetOAuthClientInfo);
				string s = c.BuildJson();
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(s);

				while (!_gotOAuthClientInfo && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _getOAuthClientInfoArgs;
			}
			return null;
		}
		/// <summary>
		/// All eight values go out in one command. Null means no reply within about 5 s.
		/// </summary>
		public SetOAuthClientInfoArgs SetOAuthClientInfo(
			bool enabled, string provider, string accessType, string tenantID, string clientID, string clientSecret, 
			string redirectUrl, string userAgent
		) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotSetOAuthClientInfo = false;
				int i=0;
				int max=500;

				var SetOAuthClientInfo = new A4MSetOAuthClientInfo {
					Command = "SetOAuthClientInfo",
					Enabled = enabled,
					Provider = provider,
					AccessType = accessType,
					TenantID = tenantID,
					ClientID = clientID,
					ClientSecret = clientSecret,
					RedirectUrl = redirectUrl,
					UserAgent = userAgent
				};
				NetJsonWriter c = new NetJsonWriter(SetOAuthClientInfo);
				string s = c.BuildJson();
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(s);

				while (!_gotSetOAuthClientInfo && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _setOAuthClientInfoArgs;
			}
			return null;
		}

		/// <summary>
		/// Cached the same way as GetConfigPath: after the first reply, later calls on this
		/// instance never contact the helper.
		/// </summary>
		public GetOutlookSetupArgs GetOutlookSetup() {
			return _gotOutlookSetup ? _getOutlookSetupArgs : _getOutlookSetup();
		}

		private GetOutlookSetupArgs _getOutlookSetup() {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotOutlookSetup = false;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommand{Command = "GetOutlookSetup"});
				string s = c.BuildJson();
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(s);

				while (!_gotOutlookSetup && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _getOutlookSetupArgs;
			}
			return null;
		}

		/// <summary>
		/// format and location are sent as given. Null means no reply within about 5 s.
		/// </summary>
		public GetStorePathArgs GetStorePath(string format, string location) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotStorePath = false;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandGetStorePath {
					Command = "GetStorePath",
					Format = format,
					Location = location
				});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotStorePath && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _getStorePathArgs;
			}
			return null;
		}

		/// <summary>
		/// Returns null without contacting the helper when both folders are null or empty, unless
		/// force is set. For example, ("", null, false) returns null at once, while ("", null,
		/// true) still sends the command. This wait allows only 100 passes, about 1 s.
		/// </summary>
		public SetCacheTempRootArgs SetCacheTempRoot(string cacheFolder, string tempFolder, bool force = false) {
			if ( !force && string.IsNullOrEmpty(cacheFolder) && string.IsNullOrEmpty(tempFolder) ) {
				return null;
			}
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotSetCacheTempRoot = false;
				int i=0;
				int max=100;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandSetCacheTempRoot {
					Command = "SetCacheTempRoot", 
					CacheFolder=cacheFolder, 
					TempFolder=tempFolder
				});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotSetCacheTempRoot && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _setCacheTempRootArgs;
			}
			return null;
		}

		/// <summary>
		/// type and drive are sent as given. Null means no reply within about 5 s.
		/// </summary>
		public HardwareSigArgs GetHardwareSig(string type, string drive) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotHardwareSigArgs = false;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandGetHardwareSig {
					Command = "GetHardwareSig",
					Type = type,
					Drive = drive
				});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotHardwareSigArgs && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _hardwareSigArgs;
			}
			return null;
		}

		/// <summary>
		/// Allows 1500 passes, about 15 s, the longest limit in this class. The provider fields
		/// must be filled in before the command is written, so PopulateProviderSpecificFields has
		/// to run before the NetJsonWriter call.
		/// </summary>
		public GetCheckAiPromptArgs GetCheckAiPrompt(string promptType, string apiKey, string model, string prompt, string values, int maxTokens) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotCheckAiPrompt = false;
				int i=0;
				int max=1500;

				var cmd = new A4MCommandCheckAiPrompt {
					Command = "CheckAiPrompt",
					PromptType = promptType,
					Model = model,
					Prompt = prompt,
					Values = values,
					MaxTokens = maxTokens
				};
				
				// Set provider-specific fields based on model
				PopulateProviderSpecificFields(cmd, model, apiKey);
				
				NetJsonWriter c = new NetJsonWriter(cmd);
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while (!_gotCheckAiPrompt && i<max) {
					i++;
					System.Threading.Thread.Sleep(10);
				}
				IsBusy = false;
				return i == max ? null : _getCheckAiPromptArgs;
			}
			return null;
		}

		/// <summary>
		/// Looks the model up, lowercased, in A4MAiData's ModelDictionary, where Item2 of the value
		/// names the provider. For an empty or unknown model, or a provider with no info, only the
		/// API key is copied. Otherwise each extra field is copied only when the provider requires
		/// it and a non-empty value is stored for that provider.
		/// </summary>
		private void PopulateProviderSpecificFields(A4MCommandCheckAiPrompt cmd, string model, string apiKey) {
			var aiData = A4MAiData.Get();
			var modelLower = model?.ToLower();
			
			if (string.IsNullOrEmpty(modelLower) || !aiData.ModelDictionary.ContainsKey(modelLower)) {
				cmd.ApiKey = apiKey;
				return;
			}
			
			var provider = aiData.ModelDictionary[modelLower].Item2;
			var providerInfo = aiData.GetProviderInfo(provider);
			
			if (providerInfo == null) {
				cmd.ApiKey = apiKey;
				return;
			}
			
			// Set API key if provider requires it or if an API key is explicitly provided
			bool hasExplicitApiKey = !string.IsNullOrEmpty(apiKey) && apiKey != "(Available)";
			if (providerInfo.RequiresApiKey || hasExplicitApiKey) {
				cmd.ApiKey = apiKey;
			}
			
			// Set endpoint if provider requires it and endpoint is available
			if (providerInfo.RequiresEndpoint && aiData.EndpointDictionary.TryGetValue(provider, out var endpoint) && !string.IsNullOrEmpty(endpoint)) {
				cmd.Endpoint = endpoint;
			}
			
			// Set region if provider requires it and region is available  
			if (providerInfo.RequiresRegion && aiData.RegionDictionary.TryGetValue(provider, out var region) && !string.IsNullOrEmpty(region)) {
				cmd.Region = region;
			}
			
			// Set project ID if provider requires it and project ID is available
			if (providerInfo.RequiresProjectId && aiData.ProjectIdDictionary.TryGetValue(provider, out var projectId) && !string.IsNullOrEmpty(projectId)) {
				cmd.ProjectID = projectId;
			}
			
			// Set resource name if provider requires it and resource name is available
			if (providerInfo.RequiresResourceName && aiData.ResourceNameDictionary.TryGetValue(provider, out var resourceName) && !string.IsNullOrEmpty(resourceName)) {
				cmd.ResourceName = resourceName;
			}
			
			// Set deployment name if provider requires it and deployment name is available
			if (providerInfo.RequiresDeploymentName && aiData.DeploymentNameDictionary.TryGetValue(provider, out var deploymentName) && !string.IsNullOrEmpty(deploymentName)) {
				cmd.DeploymentName = deploymentName;
			}
		}

		/// <summary>
		/// Limit of about 5 s, and the loop also ends when the application closes. On close, i is
		/// still below max, so the earlier stored args are returned rather than null.
		/// </summary>
		public GetFileEncodingArgs GetFileEncoding(string fileName) {
			if (_isA4MConsoleProcessRunning) {
				IsBusy = true;
				_gotFileEncoding = false;
				int i=0;
				int max=500;

				NetJsonWriter c = new NetJsonWriter(new A4MCommandGetFileEncoding {
					Command = "GetFileEncoding",
					FileName = fileName
				});
				_a4MQueryConsoleModel.WriteLineIntoUTF8StandardInput(c.BuildJson());

				while ( !_gotFileEncoding && i < max ) {
					i++;
					System.Threading.Thread.Sleep(10);
					App.DoEvents();
					if ( App.IsClosed ) {
						break;
					}
				}
				IsBusy = false;
				return i == max ? null : _getFileEncodingArgs;
			}
			return null;
		}

		/// <summary>
		/// Flushes after every line so the helper gets each command at once. Any exception is
		/// swallowed; the waiting request then runs to its pass limit or, where it has none, until
		/// the helper exits.
		/// </summary>
		public void WriteLineIntoUTF8StandardInput(string s) {
			try {
				_UTF8StandardInput.WriteLine(s);
				_UTF8StandardInput.Flush();
			} catch (Exception) {
			}
		}
	}
}
