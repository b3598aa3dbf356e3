/*
 * Runs the helper console process for MAPI profile listing and exchanges one JSON line per request
 * with it. Run launches the process through ALLAVELMapiProfileConsoleThread and blocks until the
 * helper announces Initializing or quits. GetMapiProfiles and SetCacheTempRoot clear a flag, send
 * a command and poll until either ProcessConsoleEvent stores the parsed reply and sets the flag,
 * or a poll limit runs out. An exit notice updates the flags and ExitCode, and the next Run starts
 * a fresh process.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace SyviZa.Model
{
  public class A4MMapiProfileConsoleModel : A4MConsoleModel
  {
    protected override bool _killFallbackOnQuit => true;

    private ALLAVELMapiProfileConsoleThread _allaVelMapiProfileConsoleThread;
    private event EventHandler ALLAVELConsoleProcessRunning;
    private event EventHandler ALLAVELConsoleProcessExited;
    private readonly object _lockRunningFlags = new object();
    /// <summary>
    /// Cleared by GetMapiProfiles before sending and set by the reply or by the exit notice.
    /// </summary>
    private bool _gotMapiProfiles;
    public GetMapiProfilesArgs _getMapiProfilesArgs = new GetMapiProfilesArgs();
    public SetCacheTempRootArgs _setCacheTempRootArgs = new SetCacheTempRootArgs();
    private bool _gotSetCacheTempRoot;

    public A4MMapiProfileConsoleModel()
    {
      _CreateALLAVELMapiProfileConsoleThread();
      ALLAVELConsoleProcessRunning += ALLAVELMapiProfileConsoleModel_Running;
      ALLAVELConsoleProcessExited += ALLAVELMapiProfileConsoleModel_Exited;
    }

    /// <summary>
    /// Resets before the first start and after each exit; leaving the process reference null is
    /// what lets Init launch a new one.
    /// </summary>
    private void _CreateALLAVELMapiProfileConsoleThread()
    {
      _allaVelMapiProfileConsoleThread = new ALLAVELMapiProfileConsoleThread(this);
      _processA4MConsole = null;
      lock (_lockRunningFlags)
      {
        _isA4MConsoleProcessRunning = false;
        _isA4MConsoleProcessExited = false;
        ExitCode = 0;
      }
    }

    /// <summary>
    /// When Initializing arrives, the running flag takes the process state, so it stays false for a
    /// helper that has already quit.
    /// </summary>
    private void ALLAVELMapiProfileConsoleModel_Running(object sender,
      EventArgs e)
    {
      lock (_lockRunningFlags)
        _isA4MConsoleProcessRunning = !_processA4MConsole.HasExited;
    }

    private void ALLAVELMapiProfileConsoleModel_Exited(object sender, EventArgs e)
    {
      lock (_lockRunningFlags)
      {
        IsBusy = false;
        _isA4MConsoleProcessRunning = false;
        _isA4MConsoleProcessExited = true;
        ExitCode = (e as EventThreadBase).ExitCode;
      }
    }

    /// <summary>
    /// Dispatches on the command name from the output reader. Unhandled names do nothing and every
    /// exception is swallowed, so a bad reply leaves its flag unset and the caller's poll limit
    /// decides.
    /// </summary>
    public void ProcessConsoleEvent(
      string json,
      string command,
      int exitCode = 0)
    {
      try
      {
        switch (command)
        {
          case "Initializing":
            IsInitialized = true;
            EventHandler eventHandler = ALLAVELConsoleProcessRunning;
            if (eventHandler == null)
              break;
            eventHandler(this, new EventArgs());
            break;
          case "ALLAVELConsoleProcessStarted":
            break;
          case "GetMapiProfiles":
            object getMapiProfilesArgs = new GetMapiProfilesArgs();
            // A failed read stores null so a stale profile list is not returned.
            if (Tools.Json.NetJsonReader.ReadObject(json, ref getMapiProfilesArgs))
              _getMapiProfilesArgs = getMapiProfilesArgs as GetMapiProfilesArgs;
            else
              _getMapiProfilesArgs = null;
            _gotMapiProfiles = true;
            break;
          case "SetCacheTempRoot":
            object setCacheTempRootArgs = new SetCacheTempRootArgs();
            Tools.Json.NetJsonReader.ReadObject(json, ref setCacheTempRootArgs);
            _setCacheTempRootArgs = setCacheTempRootArgs as SetCacheTempRootArgs;
            _gotSetCacheTempRoot = true;
            break;
          case "ALLAVELConsoleProcessExited":
            // Marks the profile reply as received so a waiting GetMapiProfiles stops polling when
            // the helper goes away.
            _gotMapiProfiles = true;
            EventThreadBase eventThreadBase = new EventThreadBase();
            eventThreadBase.ExitCode = exitCode;
            ALLAVELConsoleProcessExited?.Invoke(this, eventThreadBase);
            break;
        }
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Returns true at once when running. Otherwise it starts the helper, 64-bit when use64 is
    /// true, and reports whether the helper is still alive after the wait.
    /// </summary>
    public bool Run(bool use64)
    {
      if (_isA4MConsoleProcessRunning)
        return true;
      if (_isA4MConsoleProcessExited)
        _CreateALLAVELMapiProfileConsoleThread();
      if (_allaVelMapiProfileConsoleThread.Init(use64))
      {
        // No byte-order mark is written ahead of the first command.
        _UTF8StandardInput =
          new StreamWriter(_processA4MConsole.StandardInput.BaseStream, new UTF8Encoding(false));
        _allaVelMapiProfileConsoleThread.StartThreadError();
        _allaVelMapiProfileConsoleThread.StartThreadOutput();
        while (!_isA4MConsoleProcessRunning && !_isA4MConsoleProcessExited)
          Thread.Sleep(10);
      }
      else if (_processA4MConsole == null)
        return false;
      return !_isA4MConsoleProcessExited;
    }

    public GetMapiProfilesArgs GetMapiProfiles()
    {
      if (_isA4MConsoleProcessRunning)
      {
        _gotMapiProfiles = false;
        int i = 0;
        // 6000 polls of 10 ms allow about 60 seconds for the profile list.
        int max = 6000;
        Tools.Json.NetJsonWriter netJsonWriter = new Tools.Json.NetJsonWriter(
          new A4MCommand(){ Command = "GetMapiProfiles"});
        WriteLineIntoUTF8StandardInput(netJsonWriter.BuildJson());
        while (!_gotMapiProfiles && i < max)
        {
          ++i;
          Thread.Sleep(10);
        }
        // A timeout returns null. Otherwise the received reply is returned when ExitCode is 0; a
        // nonzero ExitCode is thrown as Tools.ExceptionEx.
        if (i == max)
          return null;
        if (ExitCode == 0)
          return _getMapiProfilesArgs;
        throw new Tools.ExceptionEx(ExitCode);
      }
      return null;
    }

    public SetCacheTempRootArgs SetCacheTempRoot(string cacheFolder,
      string tempFolder)
    {
      if (_isA4MConsoleProcessRunning)
      {
        _gotSetCacheTempRoot = false;
        int i = 0;
        // 100 polls of 10 ms give about one second before null is returned.
        int max = 100;
        Tools.Json.NetJsonWriter netJsonWriter = new Tools.Json.NetJsonWriter(
          new A4MCommandSetCacheTempRoot()
          {
            Command = nameof (SetCacheTempRoot),

            CacheFolder = cacheFolder,
            TempFolder = tempFolder
          });
        WriteLineIntoUTF8StandardInput(netJsonWriter.BuildJson());
        while (!_gotSetCacheTempRoot && i < max)
        {
          ++i;
          Thread.Sleep(10);
        }
        return i == max ? null :
          _setCacheTempRootArgs;
      }
      return null;
    }
  }
}
