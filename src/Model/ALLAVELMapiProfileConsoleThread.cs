/*
 * Launches and reads the helper console process on behalf of A4MMapiProfileConsoleModel. Init
 * starts the 64-bit or 32-bit executable with all three standard streams redirected, stores it on
 * the model and adds it to App.RunningProcess. RunThreadError keeps draining standard error.
 * RunThreadOutput feeds output lines to ProcessConsoleEvent in three stages: the Initializing
 * marker, replies until Finalizing, then any later lines. After output ends, the process is
 * awaited, removed from the shared list and its exit code handed to the model.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace SyviZa.Model
{
  internal class ALLAVELMapiProfileConsoleThread : BaseThread
  {
    private A4MMapiProfileConsoleModel _allaVelMapiProfileConsoleModel;

    public ALLAVELMapiProfileConsoleThread(A4MMapiProfileConsoleModel allaVelMapiProfileConsoleModel) => _allaVelMapiProfileConsoleModel = allaVelMapiProfileConsoleModel;

    /// <summary>
    /// False means nothing new was started: either a process is already held or Process.Start threw
    /// Win32Exception.
    /// </summary>
    public bool Init(bool use64)
    {
      bool result = true;
      if (_allaVelMapiProfileConsoleModel._processA4MConsole == null)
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
          _allaVelMapiProfileConsoleModel._processA4MConsole = Process.Start(startInfo);
          // The model handles this notice with an empty case, so it changes no state.
          _allaVelMapiProfileConsoleModel.ProcessConsoleEvent(null, "ALLAVELConsoleProcessStarted");
          lock (App.RunningProcess)
            App.RunningProcess.Add(_allaVelMapiProfileConsoleModel._processA4MConsole);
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
    /// The inner loop reads until ReadLine returns null; the final loop picks up lines left after
    /// exit.
    /// </summary>
    public override void RunThreadError()
    {
      while (!_allaVelMapiProfileConsoleModel._processA4MConsole.HasExited)
      {
        while (_allaVelMapiProfileConsoleModel._processA4MConsole.StandardError.ReadLine() != null)
        {
        }
        Thread.Sleep(10);
      }
      while (_allaVelMapiProfileConsoleModel._processA4MConsole.StandardError.ReadLine() != null)
      {
      }
    }

    public override void RunThreadOutput()
    {
      try
      {
        string json;
        while (!_allaVelMapiProfileConsoleModel._processA4MConsole.HasExited && (json = _allaVelMapiProfileConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
        {
          // Initializing at index 17 spans 12 characters and so needs length 29. The check asks
          // for more than 29, so a line must have at least 30 characters to count as the start
          // marker.
          if (json.Length > 29 && json.Substring(17, 12) == "Initializing")
          {
            _allaVelMapiProfileConsoleModel.ProcessConsoleEvent(json, "Initializing");
            break;
          }
        }
        while (!_allaVelMapiProfileConsoleModel._processA4MConsole.HasExited && (json = _allaVelMapiProfileConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
        {
          // A line longer than 7 characters with Ready at index 2 (five characters) is ignored.
          if (json.Length <= 7 || !(json.Substring(2, 5) == "Ready"))
          {
            // Finalizing at index 17 needs 27 characters; the check asks for more before leaving
            // this stage.
            if (json.Length > 27 && json.Substring(17, 10) == "Finalizing")
            {
              _allaVelMapiProfileConsoleModel.ProcessConsoleEvent(json, "Finalizing");
              break;
            }
            object result = new QueryArgs();
            Tools.Json.NetJsonReader.ReadObject(json, ref result);
            QueryArgs queryArgs = result as QueryArgs;
            _allaVelMapiProfileConsoleModel.ProcessConsoleEvent(json, queryArgs.Command);
            Thread.Sleep(10);
          }
        }
        while (!_allaVelMapiProfileConsoleModel._processA4MConsole.HasExited && (json = _allaVelMapiProfileConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
        {
          if (json.Length <= 7 || !(json.Substring(2, 5) == "Ready"))
          {
            // Lines after Finalizing are read as LicenseArgs, whose Command field picks the
            // model's handler.
            object result = new LicenseArgs();
            Tools.Json.NetJsonReader.ReadObject(json, ref result);
            LicenseArgs licenseArgs = result as LicenseArgs;
            _allaVelMapiProfileConsoleModel.ProcessConsoleEvent(json, licenseArgs.Command);
          }
        }
      }
      catch (NullReferenceException ex)
      {
        // With the reference cleared, the wait and exit report below are skipped.
        _allaVelMapiProfileConsoleModel._processA4MConsole = null;
      }
      // The process is waited on until it has exited, then unregistered and reported.
      if (_allaVelMapiProfileConsoleModel._processA4MConsole == null || !_allaVelMapiProfileConsoleModel._processA4MConsole.WaitForExit(Timeout.Infinite))
        return;
      lock (App.RunningProcess)
        App.RunningProcess.Remove(_allaVelMapiProfileConsoleModel._processA4MConsole);
      // The exit notice carries the process exit code, which the model turns into ExitCode.
      _allaVelMapiProfileConsoleModel._processA4MConsole.StandardOutput.Close();
      _allaVelMapiProfileConsoleModel.ProcessConsoleEvent(null, "ALLAVELConsoleProcessExited", _allaVelMapiProfileConsoleModel._processA4MConsole.ExitCode);
    }
  }
}
