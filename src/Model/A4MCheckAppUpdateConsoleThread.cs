/*
 * Starts the console executable named by App.A4M32ExeName with all three standard streams
 * redirected, and services those streams for the model that owns it. The output thread works in
 * three phases. First it waits for an Initializing line. Next it forwards each JSON line's Command
 * to the model until a Finalizing line. Then it forwards remaining lines read as LicenseArgs. The
 * error thread only reads and discards standard error. Once output ends and the process exits, the
 * process is removed from App.RunningProcess and its exit code is reported, which sets the model's
 * exited flag.
 */
using System;
using System.Diagnostics;
using SyviZa.Tools.Json;
using SyviZa;

namespace SyviZa.Model
{
  class A4MCheckAppUpdateConsoleThread : BaseThread
  {
    private A4MCheckAppUpdateConsoleModel _A4MCheckAppUpdateConsoleModel;

    public A4MCheckAppUpdateConsoleThread(A4MCheckAppUpdateConsoleModel A4MCheckAppUpdateConsoleModel)
      : base()
    {
      _A4MCheckAppUpdateConsoleModel = A4MCheckAppUpdateConsoleModel;
    }

    /// <summary>
    /// Returns false without starting anything if the model already holds a process, or if
    /// Process.Start throws. On success, the process is added to App.RunningProcess while holding a
    /// lock on that collection.
    /// </summary>
    public bool Init()
    {
      bool success = true;

      if (_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole == null)
      {
        var A4MConsoleProcessStartInfo = new ProcessStartInfo {
          CreateNoWindow = true,
          FileName = App.A4M32ExeName,
          RedirectStandardError = true,
          RedirectStandardInput = true,
          RedirectStandardOutput = true,
          UseShellExecute = false,
          StandardOutputEncoding = System.Text.Encoding.UTF8,
          StandardErrorEncoding = System.Text.Encoding.UTF8,
        };
        try
        {
          _A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole = Process.Start(A4MConsoleProcessStartInfo);
          // The model's switch takes no action for this command.
          _A4MCheckAppUpdateConsoleModel.ProcessConsoleEvent (null, "A4MConsoleProcessStarted", 0);
          lock (App.RunningProcess)
          {
            App.RunningProcess.Add(_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole);
          }
        }
        catch (Exception)
        {
          success = false;
        }
      }
      else
      {
        success = false;
      }
      return success;
    }

    /// <summary>
    /// ReadLine blocks until a line or end of stream arrives, so the inner loop ends only when the
    /// error stream closes. The final loop drains whatever is left after exit.
    /// </summary>
    public override void RunThreadError()
    {
      while (_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole != null &&
        !_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.HasExited)
      {
        while (_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.StandardError.ReadLine() != null)
        {
        }
        System.Threading.Thread.Sleep(10);
      }
      while (_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.StandardError.ReadLine() != null)
      {
      }
    }

    public override void RunThreadOutput()
    {
      string line;

      try
      {
        if (_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole != null)
        {
          while (_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.HasExited == false &&
            (line = _A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.StandardOutput.ReadLine()) != null)
          {
            // The keyword is matched at a fixed position: characters 17 to 28 must read
            // Initializing, so the line must be longer than 29 characters. Lines before it are
            // discarded.
            if (line.Length > 29 && line.Substring(17, 12) == "Initializing")
            {
              _A4MCheckAppUpdateConsoleModel.ProcessConsoleEvent(line, "Initializing", 0);
              break;
            }
          }

          while (_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.HasExited == false &&
            (line = _A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.StandardOutput.ReadLine()) != null)
          {
            // Lines with Ready at characters 2 to 6 are skipped without parsing.
            if (line.Length > 7 && line.Substring(2, 5) == "Ready")
            {
              continue;
            }

            // Finalizing at characters 17 to 26 ends this phase. The model ignores that command.
            if (line.Length > 27 && line.Substring(17, 10) == "Finalizing")
            {
              _A4MCheckAppUpdateConsoleModel.ProcessConsoleEvent(line, "Finalizing", 0);
              break;
            }

            // The line is read as QueryArgs only to learn its Command. The model parses the same
            // line again as the type that command needs. If parsing fails, the new empty QueryArgs
            // is passed on.
            object args = new QueryArgs();
            NetJsonReader.ReadObject(line, ref args);
            var queryArgs = args as QueryArgs;

            _A4MCheckAppUpdateConsoleModel.ProcessConsoleEvent(line, queryArgs.Command, 0);
            System.Threading.Thread.Sleep(10);
          }

          while (_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.HasExited == false &&
             (line = _A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.StandardOutput.ReadLine()) != null)
          {
            if (line.Length > 7 && line.Substring(2, 5) == "Ready")
            {
              continue;
            }

            // After Finalizing, the remaining lines are read as LicenseArgs to learn their
            // Command.
            object args = new LicenseArgs();
            NetJsonReader.ReadObject(line, ref args);
            var licenseArgs = args as LicenseArgs;
            _A4MCheckAppUpdateConsoleModel.ProcessConsoleEvent(line, licenseArgs.Command, 0);
          }
        }
      }
      catch (NullReferenceException)
      {
        // A null reference ends reading and clears the process field. The exit block below is then
        // skipped, so no exit is reported.
        _A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole = null;
      }

      // The process is waited on until it has exited before it is unregistered and reported, so the
      // exit code is read safely.
      if (_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole != null &&
        _A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.WaitForExit(System.Threading.Timeout.Infinite))
      {
        lock (App.RunningProcess)
        {
          App.RunningProcess.Remove(_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole);
        }
        _A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.StandardOutput.Close();
        // The reported exit code reaches the model's exited handler. That handler sets the exited
        // flag that Run polls and clears IsBusy.
        _A4MCheckAppUpdateConsoleModel.ProcessConsoleEvent(null, "A4MConsoleProcessExited", _A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.ExitCode);
      }
    }
  }
}
