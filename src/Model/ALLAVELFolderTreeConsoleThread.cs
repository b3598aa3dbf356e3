/*
 * Starts the helper console process for A4MFolderTreeConsoleModel and reads its redirected
 * streams. Init launches the executable, registers it in App.RunningProcess and stores it on the
 * model. RunThreadError discards standard error, while RunThreadOutput turns standard output lines
 * into ProcessConsoleEvent calls. Output is handled in three phases: waiting for Initializing,
 * handling replies until Finalizing, then handling the remaining lines. After that the process is
 * unregistered and its exit code is passed back to the model.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace SyviZa.Model
{
  internal class ALLAVELFolderTreeConsoleThread : BaseThread
  {
    private A4MFolderTreeConsoleModel _allaVelFolderTreeConsoleModel;

    public ALLAVELFolderTreeConsoleThread(A4MFolderTreeConsoleModel allaVelFolderTreeConsoleModel) => _allaVelFolderTreeConsoleModel = allaVelFolderTreeConsoleModel;

    /// <summary>
    /// Returns false without starting anything when the model already holds a process. It also
    /// returns false when Process.Start throws Win32Exception, for example when the executable
    /// cannot be found.
    /// </summary>
    public bool Init(bool use64)
    {
      bool result = true;
      if (_allaVelFolderTreeConsoleModel._processA4MConsole == null)
      {
        ProcessStartInfo startInfo = new ProcessStartInfo
        {
          CreateNoWindow = true,
          FileName = use64 ? App.A4M64ExeName : App.A4M32ExeName,
          RedirectStandardError = true,
          RedirectStandardInput = true,
          RedirectStandardOutput = true,
          UseShellExecute = false,
          StandardOutputEncoding = Encoding.UTF8,
          StandardErrorEncoding = Encoding.UTF8
        };
        try
        {
          _allaVelFolderTreeConsoleModel._processA4MConsole = Process.Start(startInfo);
          _allaVelFolderTreeConsoleModel.ProcessConsoleEvent(null, "ALLAVELConsoleProcessStarted");
          // App.RunningProcess is shared, so it is locked here and again when the entry is removed
          // after exit.
          lock (App.RunningProcess)
            App.RunningProcess.Add(_allaVelFolderTreeConsoleModel._processA4MConsole);
        }
        catch (Win32Exception ex)
        {
          result = false;
        }
      }
      else
        result = false;
      return result;
    }

    /// <summary>
    /// Reads and discards every error line while the process lives, then empties what remains, so
    /// the redirected error pipe does not fill up.
    /// </summary>
    public override void RunThreadError()
    {
      while (!_allaVelFolderTreeConsoleModel._processA4MConsole.HasExited)
      {
        while (_allaVelFolderTreeConsoleModel._processA4MConsole.StandardError.ReadLine() != null)
        {
        }
        Thread.Sleep(10);
      }
      while (_allaVelFolderTreeConsoleModel._processA4MConsole.StandardError.ReadLine() != null)
      {
      }
    }

    public override void RunThreadOutput()
    {
      try
      {
        string json;
        while (!_allaVelFolderTreeConsoleModel._processA4MConsole.HasExited && (json = _allaVelFolderTreeConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
        {
          // The marker sits at a fixed offset: characters 17 to 28 must read Initializing. That
          // needs at least 29 characters, and earlier lines are skipped.
          if (json.Length > 29 && json.Substring(17, 12) == "Initializing")
          {
            _allaVelFolderTreeConsoleModel.ProcessConsoleEvent(json, "Initializing");
            break;
          }
        }
        while (!_allaVelFolderTreeConsoleModel._processA4MConsole.HasExited && (json = _allaVelFolderTreeConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
        {
          // A line of eight or more characters whose characters 2 to 6 spell Ready is skipped;
          // every other line is handled.
          if (json.Length <= 7 || !(json.Substring(2, 5) == "Ready"))
          {
            // Characters 17 to 26 spelling Finalizing end this phase after the notice is passed
            // on.
            if (json.Length > 27 && json.Substring(17, 10) == "Finalizing")
            {
              _allaVelFolderTreeConsoleModel.ProcessConsoleEvent(json, "Finalizing");
              break;
            }
            // The Command field of the parsed line selects the handler in ProcessConsoleEvent.
            object result = new QueryArgs();
            Tools.Json.NetJsonReader.ReadObject(json, ref result);
            QueryArgs queryArgs = result as QueryArgs;
            _allaVelFolderTreeConsoleModel.ProcessConsoleEvent(json, queryArgs.Command);
            Thread.Sleep(10);
          }
        }
        while (!_allaVelFolderTreeConsoleModel._processA4MConsole.HasExited && (json = _allaVelFolderTreeConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
        {
          if (json.Length <= 7 || !(json.Substring(2, 5) == "Ready"))
          {
            object result = new LicenseArgs();
            Tools.Json.NetJsonReader.ReadObject(json, ref result);
            LicenseArgs licenseArgs = result as LicenseArgs;
            _allaVelFolderTreeConsoleModel.ProcessConsoleEvent(json, licenseArgs.Command);
          }
        }
      }
      catch (NullReferenceException ex)
      {
        // Clearing the reference makes the code below return without waiting or reporting an exit.
        _allaVelFolderTreeConsoleModel._processA4MConsole = null;
      }
      // The process is waited on until it has exited, so the exit event always fires once the
      // output ends.
      if (_allaVelFolderTreeConsoleModel._processA4MConsole == null || !_allaVelFolderTreeConsoleModel._processA4MConsole.WaitForExit(Timeout.Infinite))
        return;
      lock (App.RunningProcess)
        App.RunningProcess.Remove(_allaVelFolderTreeConsoleModel._processA4MConsole);
      // The exit is reported only after the process has ended, carrying its exit code into the
      // model's Exited handler.
      _allaVelFolderTreeConsoleModel._processA4MConsole.StandardOutput.Close();
      _allaVelFolderTreeConsoleModel.ProcessConsoleEvent(null, "ALLAVELConsoleProcessExited", _allaVelFolderTreeConsoleModel._processA4MConsole.ExitCode);
    }
  }
}
