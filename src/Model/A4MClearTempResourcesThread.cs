/*
 * Starts the console executable for A4MClearTempResourcesModel and services its streams on
 * BaseThread's two threads. It uses App.A4M64ExeName when force64Console is set and
 * App.A4M32ExeName otherwise. The output thread waits for Initializing, then forwards each JSON
 * line's Command until Finalizing, then forwards lines read as LicenseArgs, skipping Ready lines.
 * When output ends, it waits for exit, removes the process from App.RunningProcess and reports the
 * exit code to the model.
 */
using System;
using System.Diagnostics;
using SyviZa.Tools.Json;

namespace SyviZa.Model
{
  class A4MClearTempResourcesThread : BaseThread
  {
    private A4MClearTempResourcesModel _a4MClearTempResourcesModel;
    private bool _force64Console;

    public A4MClearTempResourcesThread(A4MClearTempResourcesModel a4MClearTempResourcesModel, bool force64Console = false)
      : base ()
    {
      _a4MClearTempResourcesModel = a4MClearTempResourcesModel;
      _force64Console = force64Console;
    }

    /// <summary>
    /// Fails if the model already has a process or if Process.Start throws. On success it registers
    /// the process in App.RunningProcess while holding a lock on that collection.
    /// </summary>
    public bool Init()
    {
      bool success = true;

      if (_a4MClearTempResourcesModel._processA4MConsole == null)
      {
        var A4MConsoleProcessStartInfo = new ProcessStartInfo {
          CreateNoWindow = true,
          FileName = _force64Console ? App.A4M64ExeName : App.A4M32ExeName,
          RedirectStandardError = true,
          RedirectStandardInput = true,
          RedirectStandardOutput = true,
          UseShellExecute = false,
          StandardOutputEncoding = System.Text.Encoding.UTF8,
          StandardErrorEncoding = System.Text.Encoding.UTF8,
        };
        try
        {
          _a4MClearTempResourcesModel._processA4MConsole = Process.Start(A4MConsoleProcessStartInfo);
          // The model takes no action for this command.
          _a4MClearTempResourcesModel.ProcessConsoleEvent (null, "A4MConsoleProcessStarted", 0);
          lock (App.RunningProcess)
          {
            App.RunningProcess.Add(_a4MClearTempResourcesModel._processA4MConsole);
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
    /// Keeps reading standard error until it closes, then drains anything left after exit. Every
    /// line is discarded.
    /// </summary>
    public override void RunThreadError()
    {
      while (_a4MClearTempResourcesModel._processA4MConsole != null &&
        !_a4MClearTempResourcesModel._processA4MConsole.HasExited)
      {
        while (_a4MClearTempResourcesModel._processA4MConsole.StandardError.ReadLine() != null)
        {
        }
        System.Threading.Thread.Sleep(10);
      }
      while (_a4MClearTempResourcesModel._processA4MConsole.StandardError.ReadLine() != null)
      {
      }
    }

    public override void RunThreadOutput()
    {
      string line;

      try
      {
        if (_a4MClearTempResourcesModel._processA4MConsole != null)
        {
          while (_a4MClearTempResourcesModel._processA4MConsole.HasExited == false &&
            (line = _a4MClearTempResourcesModel._processA4MConsole.StandardOutput.ReadLine()) != null)
          {
            // Characters 17 to 28 must read Initializing, which needs a line longer than 29
            // characters. Earlier lines are dropped.
            if (line.Length > 29 && line.Substring(17, 12) == "Initializing")
            {
              _a4MClearTempResourcesModel.ProcessConsoleEvent (line, "Initializing", 0);
              break;
            }
          }

          while (_a4MClearTempResourcesModel._processA4MConsole.HasExited == false &&
            (line = _a4MClearTempResourcesModel._processA4MConsole.StandardOutput.ReadLine()) != null)
          {
            // Ready at characters 2 to 6 marks a line that is skipped without parsing.
            if (line.Length > 7 && line.Substring(2, 5) == "Ready")
            {
              continue;
            }

            // Finalizing at characters 17 to 26 ends the command phase.
            if (line.Length > 27 && line.Substring(17, 10) == "Finalizing")
            {
              _a4MClearTempResourcesModel.ProcessConsoleEvent (line, "Finalizing", 0);
              break;
            }

            // Parsed only for its Command. On a parse failure, the empty QueryArgs is passed on,
            // and the model parses the line again as needed.
            object args = new QueryArgs();
            NetJsonReader.ReadObject(line, ref args);
            var queryArgs = args as QueryArgs;

            _a4MClearTempResourcesModel.ProcessConsoleEvent (line, queryArgs.Command, 0);
            System.Threading.Thread.Sleep(10);
          }

          while (_a4MClearTempResourcesModel._processA4MConsole.HasExited == false &&
             (line = _a4MClearTempResourcesModel._processA4MConsole.StandardOutput.ReadLine()) != null)
          {
            if (line.Length > 7 && line.Substring(2, 5) == "Ready")
            {
              continue;
            }

            // Lines after Finalizing are read as LicenseArgs to learn their Command.
            object args = new LicenseArgs();
            NetJsonReader.ReadObject(line, ref args);
            var licenseArgs = args as LicenseArgs;
            _a4MClearTempResourcesModel.ProcessConsoleEvent (line, licenseArgs.Command, 0);
          }
        }
      }
      catch (NullReferenceException)
      {
        // Clearing the process field here skips the exit report below.
        _a4MClearTempResourcesModel._processA4MConsole = null;
      }

      // Unregister and report the exit for a process that is still set, once it has exited.
      if (_a4MClearTempResourcesModel._processA4MConsole != null &&
        _a4MClearTempResourcesModel._processA4MConsole.WaitForExit(System.Threading.Timeout.Infinite))
      {
        lock (App.RunningProcess)
        {
          App.RunningProcess.Remove(_a4MClearTempResourcesModel._processA4MConsole);
        }
        _a4MClearTempResourcesModel._processA4MConsole.StandardOutput.Close();
        // The exit code reaches the model's exited handler, which sets the exited flag and clears
        // IsBusy.
        _a4MClearTempResourcesModel.ProcessConsoleEvent (null, "A4MConsoleProcessExited", _a4MClearTempResourcesModel._processA4MConsole.ExitCode);
      }
    }
  }
}
