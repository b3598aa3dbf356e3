/*
 * Starts the MAPI store helper process and turns its standard output into calls on
 * A4MMapiStoreConsoleModel. Init launches the 64-bit or 32-bit executable with redirected streams,
 * stores the process on the model and registers it in App.RunningProcess. RunThreadOutput walks
 * the output in three stages: waiting for Initializing, passing each reply on until Finalizing,
 * then passing later lines on. After exit it removes the process from the shared list and reports
 * its exit code.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace SyviZa.Model
{
  internal class ALLAVELMapiStoreConsoleThread : BaseThread
  {
    private A4MMapiStoreConsoleModel _allaVelMapiStoreConsoleModel;

    public ALLAVELMapiStoreConsoleThread(A4MMapiStoreConsoleModel allaVelMapiStoreConsoleModel) => _allaVelMapiStoreConsoleModel = allaVelMapiStoreConsoleModel;

    /// <summary>
    /// Returns false when the model already has a process or Process.Start fails with
    /// Win32Exception; only a true result means a new process was stored and registered.
    /// </summary>
    public bool Init(bool use64)
    {
      bool result = true;
      if (_allaVelMapiStoreConsoleModel._processA4MConsole == null)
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
          _allaVelMapiStoreConsoleModel._processA4MConsole = Process.Start(startInfo);
          _allaVelMapiStoreConsoleModel.ProcessConsoleEvent(null, "ALLAVELConsoleProcessStarted");
          // App.RunningProcess is shared, so changes to it are made under its lock, here and on
          // removal after exit.
          lock (App.RunningProcess)
            App.RunningProcess.Add(_allaVelMapiStoreConsoleModel._processA4MConsole);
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

    public override void RunThreadError()
    {
    }

    public override void RunThreadOutput()
    {
      try
      {
        string json;
        while (!_allaVelMapiStoreConsoleModel._processA4MConsole.HasExited && (json = _allaVelMapiStoreConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
        {
          // Lines before the marker are dropped. The marker is Initializing at index 17, and
          // Length greater than 29 keeps the substring in range.
          if (json.Length > 29 && json.Substring(17, 12) == "Initializing")
          {
            _allaVelMapiStoreConsoleModel.ProcessConsoleEvent(json, "Initializing");
            break;
          }
        }
        while (!_allaVelMapiStoreConsoleModel._processA4MConsole.HasExited && (json = _allaVelMapiStoreConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
        {
          // Ready at index 2 needs at least 7 characters; the check requires 8, and such lines are
          // not dispatched.
          if (json.Length <= 7 || !(json.Substring(2, 5) == "Ready"))
          {
            if (json.Length > 27 && json.Substring(17, 10) == "Finalizing")
            {
              _allaVelMapiStoreConsoleModel.ProcessConsoleEvent(json, "Finalizing");
              break;
            }
            // The reply's Command field decides which case in ProcessConsoleEvent handles it, and
            // a short pause follows each one.
            object result = new QueryArgs();
            Tools.Json.NetJsonReader.ReadObject(json, ref result);
            QueryArgs queryArgs = result as QueryArgs;
            _allaVelMapiStoreConsoleModel.ProcessConsoleEvent(json, queryArgs.Command);
            Thread.Sleep(10);
          }
        }
        while (!_allaVelMapiStoreConsoleModel._processA4MConsole.HasExited && (json = _allaVelMapiStoreConsoleModel._processA4MConsole.StandardOutput.ReadLine()) != null)
        {
          if (json.Length <= 7 || !(json.Substring(2, 5) == "Ready"))
          {
            object result = new LicenseArgs();
            Tools.Json.NetJsonReader.ReadObject(json, ref result);
            LicenseArgs licenseArgs = result as LicenseArgs;
            _allaVelMapiStoreConsoleModel.ProcessConsoleEvent(json, licenseArgs.Command);
          }
        }
      }
      catch (NullReferenceException ex)
      {
        // No wait or exit notice follows once the reference is cleared.
        _allaVelMapiStoreConsoleModel._processA4MConsole = null;
      }
      // The process is waited on until it has exited, then unregistered and reported.
      if (_allaVelMapiStoreConsoleModel._processA4MConsole == null || !_allaVelMapiStoreConsoleModel._processA4MConsole.WaitForExit(Timeout.Infinite))
        return;
      lock (App.RunningProcess)
        App.RunningProcess.Remove(_allaVelMapiStoreConsoleModel._processA4MConsole);
      // The exit notice passes the process exit code on to the model's Exited handler.
      _allaVelMapiStoreConsoleModel._processA4MConsole.StandardOutput.Close();
      _allaVelMapiStoreConsoleModel.ProcessConsoleEvent(null, "ALLAVELConsoleProcessExited", _allaVelMapiStoreConsoleModel._processA4MConsole.ExitCode);
    }
  }
}
