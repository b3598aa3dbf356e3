/*
 * Runs the query console as a child process and reads what it prints. Init starts the executable
 * with the -qc argument and all three standard streams redirected, and only when the model holds
 * no process. After that, RunThreadError discards standard error while RunThreadOutput walks
 * standard output through three phases: it waits for Initializing, then dispatches each query
 * reply by its Command until Finalizing, then dispatches license replies until the process ends.
 * Every notification goes to the model's ProcessConsoleEvent. The process reference lives on the
 * model, and both reader threads look it up there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace SyviZa.Model
{
    class A4MQueryConsoleThread : BaseThread
    {
        /// <summary>
        /// Shared with the model: the process reference is read and cleared through it, and every
        /// console event is reported to it.
        /// </summary>
        A4MQueryConsoleModel _a4MQueryConsoleModel;
        /// <summary>
        /// When true, Init starts App.A4M64ExeName instead of App.A4M32ExeName.
        /// </summary>
        private bool _force64Console;

        public A4MQueryConsoleThread(A4MQueryConsoleModel a4MQueryConsoleModel, bool force64Console=false)
        {
            _a4MQueryConsoleModel = a4MQueryConsoleModel;
            _force64Console = force64Console;
        }

        /// <summary>
        /// Returns false without starting anything if the model already holds a process, or if
        /// Process.Start throws. On success the model gets an A4MConsoleProcessStarted event with
        /// null JSON.
        /// </summary>
        public bool Init()
        {
            bool ret = true;
            if (_a4MQueryConsoleModel._processA4MQueryConsole == null)
            {
                List<string> queryargs = new List<string>();

                queryargs.Add("-qc");
                // Joining the single argument gives just -qc; more switches added to the list
                // would be separated by spaces.
                string args = string.Join(" ", queryargs);

                var psi = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    FileName = _force64Console? App.A4M64ExeName:App.A4M32ExeName,
                    Arguments = args,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                    StandardErrorEncoding = System.Text.Encoding.UTF8
                };

                try
                {
                    _a4MQueryConsoleModel._processA4MQueryConsole = Process.Start(psi);

                    _a4MQueryConsoleModel.ProcessConsoleEvent(null, "A4MConsoleProcessStarted");

                }
                catch (Exception)
                {
                    // Could have failed if specific .Net Framework not installed
                    ret = false;
                }

            }
            else
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Standard error is read only to be discarded. ReadLine blocks until a line arrives and
        /// returns null at end of stream. The inner loop empties what is available, and the final
        /// loop drains lines still left after exit.
        /// </summary>
        public override void RunThreadError()
        {
            Process process = _a4MQueryConsoleModel._processA4MQueryConsole;
            while (!process.HasExited)
            {
                while (process.StandardError.ReadLine() != null)
                {
                }
                Thread.Sleep(10);
            }

            do
            {
            } while (process.StandardError.ReadLine() != null);
        }

        public override void RunThreadOutput()
        {
            try
            {
                string output;

                while (!_a4MQueryConsoleModel._processA4MQueryConsole.HasExited)
                {
                    if ((output = _a4MQueryConsoleModel._processA4MQueryConsole.StandardOutput.ReadLine()) == null)
                    {
                        break;
                    }
                    // A line qualifies when characters 17 to 28 read Initializing, and 17 is the
                    // length of the {"ProgressType":" prefix. The length test keeps Substring from
                    // throwing on shorter lines, and any lines before this one are dropped.
                    if (output.Length > 29 && output.Substring(17, 12) == "Initializing")
                    {
                        _a4MQueryConsoleModel.ProcessConsoleEvent(output, "Initializing");
                        break;
                    }
                }

                while (!_a4MQueryConsoleModel._processA4MQueryConsole.HasExited)
                {
                    if ((output = _a4MQueryConsoleModel._processA4MQueryConsole.StandardOutput.ReadLine()) == null)
                    {
                        break;
                    }

                    // Lines with Ready at characters 2 to 6 are skipped, so they are never parsed
                    // as a query reply.
                    if (output.Length > 7 && output.Substring(2, 5) == "Ready")
                    {
                        continue;
                    }

                    // Finalizing at the same offset 17 ends the query phase; every later line is
                    // read as a license reply.
                    if (output.Length > 27 && output.Substring(17, 10) == "Finalizing")
                    {
                        _a4MQueryConsoleModel.ProcessConsoleEvent(output, "Finalizing");
                        break;
                    }

                    // ReadObject fills this pre-made instance by reference. Its Command then
                    // becomes the event type, and the whole line is passed on as data.
                    object queryArgsObject = new QueryArgs();

                    Tools.Json.NetJsonReader.ReadObject(output, ref queryArgsObject);

                    QueryArgs queryArgs = queryArgsObject as QueryArgs;

                    // If the result is null or not a QueryArgs, this throws
                    // NullReferenceException, which ends all reading through the catch below.
                    _a4MQueryConsoleModel.ProcessConsoleEvent(output, queryArgs.Command);

                    Thread.Sleep(10);
                }
                // License phase: runs without the 10 ms pause until the stream ends or the process
                // exits.
                while (!_a4MQueryConsoleModel._processA4MQueryConsole.HasExited)
                {
                    if ((output = _a4MQueryConsoleModel._processA4MQueryConsole.StandardOutput.ReadLine()) == null)
                    {
                        break;
                    }
                    if (output.Length > 7 && output.Substring(2, 5) == "Ready")
                    {
                        continue;
                    }

                    object licenseArgsObject = new LicenseArgs();

                    Tools.Json.NetJsonReader.ReadObject(output, ref licenseArgsObject);

                    LicenseArgs licenseArgs = licenseArgsObject as LicenseArgs;

                    _a4MQueryConsoleModel.ProcessConsoleEvent(output, licenseArgs.Command);
                }
            }
            catch (NullReferenceException)
            {
                // With the reference cleared, the exit step below is skipped, so no
                // A4MConsoleProcessExited event is sent, and Init may start a new process.
                _a4MQueryConsoleModel._processA4MQueryConsole = null;
            }
            // The exit event with the exit code is sent once the process, still referenced, has
            // exited; it is waited on, since its output can end just before it is seen as exited.
            if (_a4MQueryConsoleModel._processA4MQueryConsole != null && _a4MQueryConsoleModel._processA4MQueryConsole.WaitForExit(Timeout.Infinite))
            {
                // Standard output is closed before the exit event carries the process's exit code
                // to the model.
                _a4MQueryConsoleModel._processA4MQueryConsole.StandardOutput.Close();
                _a4MQueryConsoleModel.ProcessConsoleEvent(null, "A4MConsoleProcessExited",_a4MQueryConsoleModel._processA4MQueryConsole.ExitCode);

            }
        }
    }
}
