/*
 * Runs an external console program as a child process, sends it JSON commands on its redirected
 * standard input and turns its standard-output replies into blocking results for callers.
 * A4MNamespaceConsoleThread starts the process in Init, then one reader discards standard error
 * while another parses output lines and passes each to ProcessConsoleEvent by command name.
 * ProcessConsoleEvent sets flags and stores parsed arguments, which Run, GetNamespace and
 * SetCacheTempRoot poll in 10 ms sleeps. Run must have reported the process running before the two
 * commands do anything; otherwise they return null. After an exit, the next Run builds a new
 * thread object so that a new process is started.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using SyviZa.Tools;
using SyviZa.Tools.Json;

namespace SyviZa.Model
{
    public class A4MNamespaceConsoleModel : A4MConsoleModel
    {
        /// <summary>
        /// Replaced by _CreateA4MNamespaceConsoleThread whenever Run finds that the previous
        /// process has exited.
        /// </summary>
        private A4MNamespaceConsoleThread _a4MNamespaceConsoleThread;
        /// <summary>
        /// Holds the last parsed reply; GetNamespace returns it, and it is set to null when the
        /// reply JSON fails to parse.
        /// </summary>
        public GetNamespaceArgs _getNamespaceArgs = new GetNamespaceArgs();
        public SetCacheTempRootArgs _setCacheTempRootArgs = new SetCacheTempRootArgs();
        /// <summary>
        /// Completion flags: a command clears its flag before writing and the output reader thread
        /// sets it through ProcessConsoleEvent; the polling loops read them without a lock.
        /// </summary>
        private bool _gotNamespace; 
        private bool _gotSetCacheTempRoot;
        protected override bool _killFallbackOnQuit => true;

        /// <summary>
        /// Raised only from ProcessConsoleEvent and subscribed only to this class's own handlers,
        /// so reader-thread notifications become flag updates under _lockRunningFlags.
        /// </summary>
        private event System.EventHandler A4MConsoleProcessRunning;
        private event System.EventHandler A4MConsoleProcessExited;
        readonly object _lockRunningFlags = new object();

        /// <summary>
        /// Initializer
        /// </summary>
        public A4MNamespaceConsoleModel()
        {
            _CreateA4MNamespaceConsoleThread();

            A4MConsoleProcessRunning += A4MNamespaceConsoleModel_Running;
            A4MConsoleProcessExited += A4MNamespaceConsoleModel_Exited;
        }

        /// <summary>
        /// Resets to a startable state; the null process is what lets Init start a new one, since
        /// Init returns false while a process is still set.
        /// </summary>
        private void _CreateA4MNamespaceConsoleThread()
        {
            _a4MNamespaceConsoleThread = new A4MNamespaceConsoleThread(this);

            _processA4MConsole = null;

            lock (_lockRunningFlags)
            {
                _isA4MConsoleProcessRunning = false;
                _isA4MConsoleProcessExited = false;
                ExitCode = 0;
            }
        }

        // Event Handlers / Listeners 
        void A4MNamespaceConsoleModel_Running(object sender, System.EventArgs e)
        {
            lock(_lockRunningFlags)
            {
                // Raised on the Initializing line; checking HasExited keeps the running flag false
                // if the process has already died.
                _isA4MConsoleProcessRunning = !_processA4MConsole.HasExited;
            }
        }

        void A4MNamespaceConsoleModel_Exited(object sender, System.EventArgs e)
        {
            lock (_lockRunningFlags)
            {
                IsBusy = false;
                _isA4MConsoleProcessRunning = false;
                _isA4MConsoleProcessExited = true;
                // The cast holds because this event is raised only with an EventThreadBase
                // carrying the process exit code.
                ExitCode = (e as EventThreadBase).ExitCode;
            }
        }

        /// <summary>
        /// Receives events from A4MConsole.exe
        /// </summary>
        public void ProcessConsoleEvent(string json, string command, int exitCode = 0)
        {
            // Errors from parsing or from the handlers are swallowed so they never reach the
            // reader thread that calls this method.
            try
            {
                switch (command)
                {
                    case "Initializing":
                        IsInitialized = true;
                        A4MConsoleProcessRunning?.Invoke(this, new System.EventArgs());
                        break;
                    case "GetNamespace":
                        // ReadObject fills the object through the ref and returns whether it
                        // succeeded; on failure GetNamespace will return null.
                        object getNamespaceArgs = new GetNamespaceArgs();
                        if (NetJsonReader.ReadObject(json, ref getNamespaceArgs))
                            _getNamespaceArgs = getNamespaceArgs as GetNamespaceArgs;
                        else
                            _getNamespaceArgs = null;
                        _gotNamespace = true;
                        break;
                    case "SetCacheTempRoot":
                        object setCacheTempRootArgs = new SetCacheTempRootArgs();
                        // The result of ReadObject is ignored here, so whatever the ref holds
                        // afterwards is stored.
                        NetJsonReader.ReadObject(json, ref setCacheTempRootArgs);
                        _setCacheTempRootArgs = setCacheTempRootArgs as SetCacheTempRootArgs;
                        _gotSetCacheTempRoot = true;
                        break;
                    case "A4MConsoleProcessExited":
                        // Also ends a pending GetNamespace wait when the process exits; its
                        // nonzero ExitCode then makes GetNamespace throw.
                        _gotNamespace = true;
                        EventThreadBase threadBase = new EventThreadBase { ExitCode = exitCode };
                        A4MConsoleProcessExited?.Invoke(this, threadBase);
                        break;
                    case "A4MConsoleProcessStarted":
                        break;
                }
            }
            catch (System.Exception)
            { }
        }

        /// <summary>
        /// Creates new thread to listen A4MConsole.exe process and send output to ConsoleEvent listeners
        /// </summary>
        public bool Run()
        {
            // Already running: nothing is restarted.
            if (_isA4MConsoleProcessRunning == true)
                return true;

            // Json connection might be lost.  Create new thread.
            if (_isA4MConsoleProcessExited == true)
                _CreateA4MNamespaceConsoleThread();

            // Init returns false when a process is still set or when starting the executable threw
            // a Win32Exception.
            if (_a4MNamespaceConsoleThread.Init())
            {
                // UTF8Encoding(false) writes no byte order mark, so the first command line is not
                // prefixed with BOM bytes.
                _UTF8StandardInput = new StreamWriter(_processA4MConsole.StandardInput.BaseStream, new UTF8Encoding(false));
                // Both readers must run before waiting, because the running flag is set only when
                // the output reader sees the Initializing line.
                _a4MNamespaceConsoleThread.StartThreadError();
                _a4MNamespaceConsoleThread.StartThreadOutput();
                // No timeout: the loop ends only once the Initializing line arrives or the exit
                // has been reported.
                while (_isA4MConsoleProcessRunning == false && _isA4MConsoleProcessExited == false)
                {
                    Thread.Sleep(10);
                }
            }
            else if (_processA4MConsole == null)
                return false;
            // If Init failed but a process object still exists, the result depends only on whether
            // that process has been reported as exited.
            return !_isA4MConsoleProcessExited;
        }

        public GetNamespaceArgs GetNamespace(string imapConfig)
        {
            if (_isA4MConsoleProcessRunning == true)
            {
                // Cleared before writing so a flag left from an earlier reply cannot end this wait
                // at once.
                _gotNamespace = false;
                A4MCommandGetNamespace A4MGetCommand = new A4MCommandGetNamespace
                {
                    Command = "GetNamespace",
                    ImapConfig = imapConfig
                };
                NetJsonWriter A4MGetJsonText = new NetJsonWriter(A4MGetCommand);
                WriteLineIntoUTF8StandardInput(A4MGetJsonText.BuildJson());

                // Unlike SetCacheTempRoot, this wait has no limit; it ends on the reply or on the
                // process exit event.
                while (_gotNamespace == false)
                {
                    Thread.Sleep(10);
                }
                // ExitCode stays 0 until the exit handler records the real code; for example, an
                // exit with code 3 during the wait throws ExceptionEx(3).
                if (ExitCode == 0)
                    return _getNamespaceArgs;
                else
                    throw new SyviZa.Tools.ExceptionEx(ExitCode);
            }
            return null;
        }

        public SetCacheTempRootArgs SetCacheTempRoot(string cacheFolder, string tempFolder)
        {
            if (_isA4MConsoleProcessRunning == true)
            {
                _gotSetCacheTempRoot = false;
                // 100 loops of 10 ms give a wait of roughly one second before giving up.
                const int maxWaitLoops = 100;
                const int msPerLoop = 10;
                int i = 0;
                A4MCommandSetCacheTempRoot A4MGetCommand = new A4MCommandSetCacheTempRoot
                {
                    Command = "SetCacheTempRoot",
                    CacheFolder = cacheFolder,
                    TempFolder = tempFolder
                };
                NetJsonWriter A4MGetJsonText = new NetJsonWriter(A4MGetCommand);
                WriteLineIntoUTF8StandardInput(A4MGetJsonText.BuildJson());

                while (_gotSetCacheTempRoot == false && i < maxWaitLoops)
                {
                    i++;
                    Thread.Sleep(msPerLoop);
                }
                // The counter reaches the limit when no reply set the flag in time, and the caller
                // then gets null.
                if (i == maxWaitLoops)
                {
                    return null;
                }
                return _setCacheTempRootArgs;
            }
            return null;
        }
    }

    /// <summary>
    /// Starts the console process for the model and supplies the error and output loops that the
    /// model's Run starts through BaseThread.
    /// </summary>
    internal class A4MNamespaceConsoleThread : BaseThread
    {
        A4MNamespaceConsoleModel _a4MNamespaceConsoleModel;
        public A4MNamespaceConsoleThread(A4MNamespaceConsoleModel a4MNamespaceConsoleModel)
        {
            _a4MNamespaceConsoleModel = a4MNamespaceConsoleModel;
        }

        public bool Init()
        {
            bool success = true;
            if (_a4MNamespaceConsoleModel._processA4MConsole == null)
            {
                // Initialize Process
                var processInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    FileName = App.A4M32ExeName,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    StandardErrorEncoding = System.Text.Encoding.UTF8
                };

                try
                {
                    // The process is added to the shared App.RunningProcess list under its lock
                    // and removed again by RunThreadOutput once it has exited.
                    _a4MNamespaceConsoleModel._processA4MConsole = Process.Start(processInfo);
                    _a4MNamespaceConsoleModel.ProcessConsoleEvent(null, "A4MConsoleProcessStarted", 0);
                    lock (App.RunningProcess)
                    {
                        App.RunningProcess.Add(_a4MNamespaceConsoleModel._processA4MConsole);
                    }
                }
                catch (Win32Exception)
                {
                    // For example, a missing executable leaves the process null, so Run returns
                    // false.
                    success = false;
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        public override void RunThreadError()
        {
            // Reads and discards standard error while the process runs, then drains what is left
            // after it exits.
            while (!_a4MNamespaceConsoleModel._processA4MConsole.HasExited)
            {
                while (_a4MNamespaceConsoleModel._processA4MConsole.StandardError.ReadLine() != null) { }
                System.Threading.Thread.Sleep(10);
            }
            while (_a4MNamespaceConsoleModel._processA4MConsole.StandardError.ReadLine() != null) { }
        }

        public override void RunThreadOutput()
        {
            try
            {
                string line;
                // Output is read in three phases: wait for Initializing, then handle command
                // replies until Finalizing, then handle the remaining lines as LicenseArgs.
                while (!_a4MNamespaceConsoleModel._processA4MConsole.HasExited && (line = _a4MNamespaceConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
                {
                    // Matched by position: the 12 characters starting at index 17, so the line
                    // must be at least 30 characters long.
                    if (line.Length > 29 && line.Substring(17, 12) == "Initializing")
                    {
                        _a4MNamespaceConsoleModel.ProcessConsoleEvent(line, "Initializing");
                        break;
                    }
                }

                while (!_a4MNamespaceConsoleModel._processA4MConsole.HasExited && (line = _a4MNamespaceConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
                {
                    // Lines with "Ready" at index 2 are skipped in this phase and in the next.
                    if (line.Length > 7 && line.Substring(2, 5) == "Ready")
                    {
                        continue;
                    }

                    // ProcessConsoleEvent has no case for Finalizing, so this call changes
                    // nothing; the break moves reading to the last phase.
                    if (line.Length > 27 && line.Substring(17, 10) == "Finalizing")
                    {
                        _a4MNamespaceConsoleModel.ProcessConsoleEvent(line, "Finalizing");
                        break;
                    }
                    else
                    {
                        // Any other line is parsed only to read its Command field, which picks the
                        // ProcessConsoleEvent case; a line that yields null args throws
                        // NullReferenceException, caught below.
                        object args = new QueryArgs();
                        NetJsonReader.ReadObject(line, ref args);
                        QueryArgs queryArgs = args as QueryArgs;
                        _a4MNamespaceConsoleModel.ProcessConsoleEvent(line, queryArgs.Command);
                        System.Threading.Thread.Sleep(10);
                    }
                }

                while (!_a4MNamespaceConsoleModel._processA4MConsole.HasExited && (line = _a4MNamespaceConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
                {
                    if (line.Length > 7 && line.Substring(2, 5) == "Ready")
                    {
                        continue;
                    }
                    else
                    {
                        object args = new LicenseArgs();
                        NetJsonReader.ReadObject(line, ref args);
                        LicenseArgs licenseArgs = args as LicenseArgs;
                        _a4MNamespaceConsoleModel.ProcessConsoleEvent(line, licenseArgs.Command);
                    }
                }
            }
            catch (System.NullReferenceException)
            {
                // Clearing the process skips the cleanup below, so in this case no exit event is
                // raised.
                _a4MNamespaceConsoleModel._processA4MConsole = null;
            }
            // The process is removed from the shared list and the exit is reported only when it
            // has really ended; if the loops break while it is still running, the thread waits for it.
            if (_a4MNamespaceConsoleModel._processA4MConsole != null)
                _a4MNamespaceConsoleModel._processA4MConsole.WaitForExit();
            if (_a4MNamespaceConsoleModel._processA4MConsole != null && _a4MNamespaceConsoleModel._processA4MConsole.HasExited)
            {
                lock (App.RunningProcess)
                {
                    App.RunningProcess.Remove(_a4MNamespaceConsoleModel._processA4MConsole);
                }
                // Standard output is closed before the exit is reported, and the exit code passed
                // on becomes the model's ExitCode.
                _a4MNamespaceConsoleModel._processA4MConsole.StandardOutput.Close();
                _a4MNamespaceConsoleModel.ProcessConsoleEvent(null, "A4MConsoleProcessExited", _a4MNamespaceConsoleModel._processA4MConsole.ExitCode);
            }
        }
    }
}
