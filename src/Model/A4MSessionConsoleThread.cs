/*
 * Drives a session console process from three threads. The output thread sends StartSession with
 * this process's id and the ini file name, waits for a Starting line, then starts the poller and
 * dispatches every line until the process exits. The error thread forwards each standard error
 * line. The poller asks for progress every 10 ms until exit and then marks the session finalized.
 * All three reach the process through the model, and at the end the output thread reads the
 * model's Status to choose between the failure path and the exit-code event.
 */
using System.Diagnostics;
using System.Threading;

namespace SyviZa.Model
{
    class A4MSessionConsoleThread : BaseThread
    {
        private A4MSessionConsoleModel _a4MConsoleModel;
        private string _iniFileName;

        /// <summary>
        /// Created in the constructor but started only once Starting is seen. A Thread can be
        /// started only once, so each instance polls for a single run.
        /// </summary>
        protected Thread _threadRead;

        public void StartThreadRead()
        {
            _threadRead.Start();
        }
        public void JoinThreadRead()
        {
            _threadRead.Join();
        }
        public bool IsAliveThreadRead
        {
            get
            {
                return _threadRead.IsAlive;
            }
        }
        public A4MSessionConsoleThread(A4MSessionConsoleModel a4MConsoleModel, string iniFileName )
        {
            _a4MConsoleModel = a4MConsoleModel;
            _iniFileName = iniFileName;

            _threadRead = new Thread(this.RunThreadRead);
        }

        /// <summary>
        /// Status is set to Started even when Process.Start throws. The process reference then
        /// stays null, so the model's Run fails on it before any reader thread starts, and the
        /// session that called Run marks itself FailedAtStart.
        /// </summary>
        public void Init(bool use64)
        {
            // No command-line arguments are passed, unlike the query console; the session begins
            // with the StartSession command written on standard input.
            var psi = new ProcessStartInfo()
            {
                CreateNoWindow = true,
                FileName = use64? App.A4M64ExeName  :App.A4M32ExeName ,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardErrorEncoding = System.Text.Encoding.UTF8
            };

            try
            {
                // Only Win32Exception is caught; any other exception from Process.Start reaches
                // the caller of Run.
                _a4MConsoleModel._processA4MConsole = Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Could have failed if specific .Net Framework not installed
            }
            _a4MConsoleModel.Status = A4MConsoleModel.ConsoleStatus.Started;

        }



        /// <summary>
        /// ReadLine blocks until a line arrives or the stream ends. After exit, the last loop
        /// forwards lines still buffered.
        /// </summary>
        public override void RunThreadError()
        {
            string output;

            while (!_a4MConsoleModel._processA4MConsole.HasExited)
            {
                while ((output = _a4MConsoleModel._processA4MConsole.StandardError.ReadLine()) != null)
                {
                    _a4MConsoleModel.ProcessConsoleError(output);
                }

                Thread.Sleep(10);
            }

            while ((output = _a4MConsoleModel._processA4MConsole.StandardError.ReadLine()) != null)
            {
                _a4MConsoleModel.ProcessConsoleError(output);
            }
        }

        public override void RunThreadOutput()
        {
            int currentProcessId = Process.GetCurrentProcess().Id;


            // The first command carries this app's process id and the ini file name. It is written
            // before any output is read.
            Tools.Json.NetJsonWriter netJsonWriter = new Tools.Json.NetJsonWriter(new A4MCommandStart { Command = "StartSession", ProcessId = currentProcessId, filename = _iniFileName});
            _a4MConsoleModel.WriteLineIntoUTF8StandardInput(netJsonWriter.BuildJson());


            string output;
            string progressType = null;

            // Wait for Starting Text
            if (!_a4MConsoleModel._processA4MConsole.HasExited)
            {
                // Each line's type is written back into progressType. If the stream ends before
                // Starting, the poller never starts, so SetFinalized is not called for this run.
                while ((output = _a4MConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
                {
                    _a4MConsoleModel.ProcessConsoleEvent(output, ref progressType);
                    if (progressType == "Starting")
                    {
                        StartThreadRead();
                        break;
                    }
                }
            }
            // The main loop dispatches the same way until the process exits, and the loop after it
            // drains lines left in the buffer.
            while (!_a4MConsoleModel._processA4MConsole.HasExited)
            {
                while ((output = _a4MConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
                {
                    _a4MConsoleModel.ProcessConsoleEvent(output, ref progressType);
                }

                Thread.Sleep(10);
            }

            while ((output = _a4MConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
            {
                _a4MConsoleModel.ProcessConsoleEvent(output, ref progressType);
            }

            // An exit with neither Finalized nor Stopped status counts as a failure: Failed is
            // raised and the exit-code event is skipped.
            if (_a4MConsoleModel.Status != A4MConsoleModel.ConsoleStatus.Finalized && _a4MConsoleModel.Status != A4MConsoleModel.ConsoleStatus.Stopped)
            {
                if (_a4MConsoleModel._processA4MConsole.HasExited)
                {
                    _a4MConsoleModel.HandleFailure();
                    return;
                }

            }

            if (_a4MConsoleModel._processA4MConsole.HasExited)
            {
                // A local is needed because the type is passed by reference. Null json makes the
                // model skip parsing and use this type as it is.
                string exitedType = "A4MConsoleProcessExited";
                _a4MConsoleModel.ProcessConsoleEvent(null, ref exitedType, _a4MConsoleModel._processA4MConsole.ExitCode);
            }
        }

        /// <summary>
        /// Sends GetProgress every 10 ms. SetFinalized runs once the process has exited, whether or
        /// not a Finalizing line was seen.
        /// </summary>
        public void RunThreadRead()
        {
            while (!_a4MConsoleModel._processA4MConsole.HasExited)
            {
                _a4MConsoleModel.GetProgress();
                Thread.Sleep(10);
            }

            _a4MConsoleModel.SetFinalized();
        }
    }
}
