/*
 * Runs a session in the console executable and turns its JSON output into events for the UI. Run
 * has the thread object start the process, wraps its standard input in a UTF-8 writer and starts
 * the reader threads. Those threads feed every output line to ProcessConsoleEvent and every error
 * line to ProcessConsoleError. ProcessConsoleEvent reads the progress type at a fixed offset,
 * fills the matching EventArgs type from the line and raises the event of that kind. Pause,
 * Resume, Stop and GetProgress each write one JSON command line. Status is shared with the output
 * thread, which treats an exit without Finalized or Stopped as failure.
 */
using System;
using System.IO;
using System.Text;

namespace SyviZa.Model
{
    public class A4MSessionConsoleModel : A4MConsoleModel
    {
        private ViewModel.Session _session;

        A4MSessionConsoleThread _a4MConsoleThread;

        public event EventHandler UpdateTotal;
        public event EventHandler MailStoreProcessed;
        public event EventHandler FolderProcessed;
        public event EventHandler ItemRead;
        public event EventHandler Initialized;
        public event EventHandler StartedRunning;
        public event EventHandler EventOccured;
        public event EventHandler Finished;
        public event EventHandler Finalized;
        public event EventHandler Failed;
        public event EventHandler ErrorOccured;
        public event EventHandler ProcessExitCode;

        /// <summary>
        /// The process is not started here. The thread object only keeps iniFileName for the
        /// StartSession command it sends once Run starts output reading.
        /// </summary>
        public A4MSessionConsoleModel(ViewModel.Session session, string iniFileName)
        {
            _processA4MConsole = null;

            _session = session;

            _status = A4MConsoleModel.ConsoleStatus.Undefined;

            _a4MConsoleThread = new A4MSessionConsoleThread(this,iniFileName);

        }
        public ViewModel.Session Session
        {
            get { return _session; }
        }

        /// <summary>
        /// Sets the session's own ConsoleStatus, not this model's Status. The progress poller calls
        /// it once the process has exited.
        /// </summary>
        public void SetFinalized()
        {
            _session.ConsoleStatus = ViewModel.ConsoleStatus.Finalized;
        }
        /// <summary>
        /// progressType is passed by reference so the output thread can see the type of the last
        /// line, such as Starting. With null json, the caller's progressType is used unchanged,
        /// which is how the exit event arrives together with its exitCode.
        /// </summary>
        public void ProcessConsoleEvent(string json, ref string progressType, int exitCode=0)
        {
            // Any exception is swallowed, whether from a line shorter than 17 characters, from a
            // missing quote after the type, or from a handler. One bad line therefore does not end
            // the reader thread that called this.
            try
            {
                if (json != null)
                {
                    // Example: for {"ProgressType":"Item","ItemName":"a"} the tail after character
                    // 17 is Item","ItemName":"a"}. Cutting it at the first quote leaves Item.
                    progressType = json.Substring(17); // Remove: {"ProgressType":"
                    progressType = progressType.Substring(0, progressType.IndexOf("\""));
                }

                switch (progressType)
                {

                    // IsInitialized is set even after the app has closed; only the event is
                    // suppressed.
                    case "Initializing":
                        IsInitialized = true;
                        if (!App.IsClosed)
                        {
                            Initialized?.Invoke(this, new EventArgs());
                        }

                        break;

                    case "Starting":

                        // Each progress case raises nothing once App.IsClosed is true. Otherwise
                        // it fills a new args object of the matching type by reference from the
                        // same line, then casts it to EventArgs for the handlers.
                        if (!App.IsClosed)
                        {
                            object startedRunningEventArgs = new StartedRunningEventArgs();

                            Tools.Json.NetJsonReader.ReadObject(json, ref startedRunningEventArgs);

                            StartedRunning?.Invoke(this, startedRunningEventArgs as EventArgs);
                        }
                        break;

                    case "Event":

                        if (!App.IsClosed)
                        {
                            object eventOccuredEventArgs = new EventOccuredEventArgs();

                            Tools.Json.NetJsonReader.ReadObject(json, ref eventOccuredEventArgs);

                            EventOccured?.Invoke(this, eventOccuredEventArgs as EventArgs);
                        }
                        break;

                    case "UpdateTotal":
                        if (!App.IsClosed)
                        {
                            object updateTotalEventArgs = new UpdateTotalEventArgs();

                            Tools.Json.NetJsonReader.ReadObject(json, ref updateTotalEventArgs);

                            UpdateTotal?.Invoke(this, updateTotalEventArgs as EventArgs);
                        }
                        break;

                    case "Store":

                        if (!App.IsClosed)
                        {
                            object mailStoreProcessedEventArgs = new MailStoreProcessedEventArgs();

                            Tools.Json.NetJsonReader.ReadObject(json, ref mailStoreProcessedEventArgs);

                            MailStoreProcessed?.Invoke(this, mailStoreProcessedEventArgs as EventArgs);
                        }
                        break;

                    case "Folder":

                        if (!App.IsClosed)
                        {
                            object folderProcessedEventArgs = new FolderProcessedEventArgs();

                            Tools.Json.NetJsonReader.ReadObject(json, ref folderProcessedEventArgs);

                            FolderProcessed?.Invoke(this, folderProcessedEventArgs as EventArgs);
                        }
                        break;

                    case "Item":

                        if (!App.IsClosed)
                        {
                            object itemReadEventArgs = new ItemReadEventArgs();

                            Tools.Json.NetJsonReader.ReadObject(json, ref itemReadEventArgs);

                            ItemRead?.Invoke(this, itemReadEventArgs as EventArgs);
                        }
                        break;

                    case "Finished":

                        if (!App.IsClosed)
                        {
                            object finishedEventArgs = new FinishedEventArgs();

                            Tools.Json.NetJsonReader.ReadObject(json, ref finishedEventArgs);

                            Finished?.Invoke(this, finishedEventArgs as EventArgs);
                        }
                        break;

                    case "Finalizing":

                        if (!App.IsClosed)
                        {
                            Finalized?.Invoke(this, new EventArgs());

                            // Status becomes Finalized only while the app is open. The output
                            // thread reads it after exit to tell a normal end from a failure.
                            _status = ConsoleStatus.Finalized;
                        }

                        break;

                    // Unlike the progress cases, this one is raised even after the app has closed.
                    // The exit code travels in an EventThreadBase.
                    case "A4MConsoleProcessExited":

                        EventThreadBase eventFailed = new EventThreadBase();

                        eventFailed.ExitCode = exitCode;

                        if (ProcessExitCode != null)
                        {
                            ProcessExitCode(this, eventFailed);
                        }
                        break;

                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Raises ErrorOccured with one raw standard error line as the message; nothing is parsed.
        /// </summary>
        public void ProcessConsoleError(string output)
        {
            EventErrorBase eventParserError = new EventErrorBase();

            eventParserError.Message = output;

            if (ErrorOccured != null)
            {
                ErrorOccured(this, eventParserError);
            }
        }
        /// <summary>
        /// Status is set to Failed before the event is raised, so handlers already see it.
        /// </summary>
        public void HandleFailure()
        {
            Status = ConsoleStatus.Failed;
            Failed?.Invoke(this, new EventArgs());
        }

        #region A4MConsole runs, Read Responses
        /// <summary>
        /// Order matters here. Init must start the process before its StandardInput is wrapped, and
        /// the writer must exist before the output thread sends StartSession through it.
        /// </summary>
        public void Run(bool use64)
        {
            _a4MConsoleThread.Init(use64);
            // UTF8Encoding(false) writes no byte order mark, so the first command line begins with
            // its JSON and not with marker bytes.
            _UTF8StandardInput = new StreamWriter(_processA4MConsole.StandardInput.BaseStream, new UTF8Encoding(false));

            _a4MConsoleThread.StartThreadError();
            _a4MConsoleThread.StartThreadOutput();
        }
        #endregion
        #region Write Methods
        public void Pause()
        {
            Tools.Json.NetJsonWriter netJsonWriter = new Tools.Json.NetJsonWriter(new A4MCommandPause()
            { Command = "Pause", Dummy = "0000000000000000000000000000000000000000" });
            // Each command is a single JSON line, and a failed write is swallowed; the same holds
            // for the other write methods.
            try
            {
                WriteLineIntoUTF8StandardInput(netJsonWriter.BuildJson());
            }
            catch (Exception)
            {
            }
        }

        public void Resume()
        {
            Tools.Json.NetJsonWriter netJsonWriter = new Tools.Json.NetJsonWriter(new A4MCommand() { Command = "Continue" });
            try
            {
                WriteLineIntoUTF8StandardInput(netJsonWriter.BuildJson());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The stop mode goes out as its enum name in method. Status becomes Stopped even if the
        /// write failed, and this keeps the output thread from treating the coming exit as a
        /// failure.
        /// </summary>
        public void Stop(ViewModel.StopMode stopMode = ViewModel.StopMode.Orderly)
        {
            Tools.Json.NetJsonWriter netJsonWriter = new Tools.Json.NetJsonWriter(new A4MCommandAbort()
            {
                Command = "Abort", method = stopMode.ToString(), Dummy = "0000000000000000000000000000000000000000"
            });
            try
            {
                WriteLineIntoUTF8StandardInput(netJsonWriter.BuildJson());
            }
            catch (Exception)
            {
            }

            _status = ConsoleStatus.Stopped;
        }

        /// <summary>
        /// Called by the session thread's poller every 10 ms while the process runs. Replies come
        /// back as ordinary output lines.
        /// </summary>
        public void GetProgress()
        {
            Tools.Json.NetJsonWriter netJsonWriter = new Tools.Json.NetJsonWriter(new A4MCommand() { Command = "GetProgress" });
            try
            {
                WriteLineIntoUTF8StandardInput(netJsonWriter.BuildJson());
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
