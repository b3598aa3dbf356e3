/*
 * Talks to the helper console process that lists the stores of a MAPI profile, one JSON command
 * and reply at a time. Run starts the process through ALLAVELMapiStoreConsoleThread and waits
 * until the helper reports Initializing or exits. GetMapiStores and SetCacheTempRoot send a
 * command, then poll a flag until ProcessConsoleEvent sets it on the matching reply or a fixed
 * number of polls runs out. The exit notice clears the running flag and records ExitCode; a later
 * Run resets state and starts a new process.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace SyviZa.Model
{
  public class A4MMapiStoreConsoleModel : A4MConsoleModel
  {
    protected override bool _killFallbackOnQuit => true;

    private ALLAVELMapiStoreConsoleThread _allaVelMapiStoreConsoleThread;
    private event EventHandler ALLAVELConsoleProcessRunning;
    private event EventHandler ALLAVELConsoleProcessExited;
    private readonly object _lockRunningFlags = new object();
    /// <summary>
    /// Reset by GetMapiStores before sending; the reply or the exit notice sets it.
    /// </summary>
    private bool _gotMapiStores;
    public GetMapiStoresArgs _getMapiStoresArgs = new GetMapiStoresArgs();
    public SetCacheTempRootArgs _setCacheTempRootArgs = new SetCacheTempRootArgs();
    private bool _gotSetCacheTempRoot;

    public A4MMapiStoreConsoleModel()
    {
      _CreateALLAVELMapiStoreConsoleThread();
      // IsInitialized starts false and turns true only when the Initializing notice arrives.
      IsInitialized = false;
      ALLAVELConsoleProcessRunning += ALLAVELMapiStoreConsoleModel_Running;
      ALLAVELConsoleProcessExited += ALLAVELMapiStoreConsoleModel_Exited;
    }

    /// <summary>
    /// Called from the constructor and from Run after an exit; the null process reference is Init's
    /// signal to launch.
    /// </summary>
    private void _CreateALLAVELMapiStoreConsoleThread()
    {
      _allaVelMapiStoreConsoleThread = new ALLAVELMapiStoreConsoleThread(this);
      _processA4MConsole = null;
      lock (_lockRunningFlags)
      {
        _isA4MConsoleProcessRunning = false;
        _isA4MConsoleProcessExited = false;
        ExitCode = 0;
      }
    }

    private void ALLAVELMapiStoreConsoleModel_Running(object sender, EventArgs e)
    {
      lock (_lockRunningFlags)
        _isA4MConsoleProcessRunning = !_processA4MConsole.HasExited;
    }

    /// <summary>
    /// Runs under the lock so IsBusy, both flags and ExitCode change together. ExitCode comes from
    /// the EventThreadBase built for the exit notice.
    /// </summary>
    private void ALLAVELMapiStoreConsoleModel_Exited(object sender, EventArgs e)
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
    /// Handles the notices and replies forwarded by the output reader; names without a case change
    /// nothing and exceptions are dropped.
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
          case "GetMapiStores":
            object getMapiStoresArgs = new GetMapiStoresArgs();
            // When ReadObject fails, null is stored and still counts as a reply, so GetMapiStores
            // can return null.
            if (Tools.Json.NetJsonReader.ReadObject(json, ref getMapiStoresArgs))
              _getMapiStoresArgs = getMapiStoresArgs as GetMapiStoresArgs;
            else
              _getMapiStoresArgs = null;
            _gotMapiStores = true;
            break;
          case "SetCacheTempRoot":
            object setCacheTempRootArgs = new SetCacheTempRootArgs();
            Tools.Json.NetJsonReader.ReadObject(json, ref setCacheTempRootArgs);
            _setCacheTempRootArgs = setCacheTempRootArgs as SetCacheTempRootArgs;
            _gotSetCacheTempRoot = true;
            break;
          case "ALLAVELConsoleProcessExited":
            // Ends a pending GetMapiStores wait once the helper has exited.
            _gotMapiStores = true;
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
    /// A running helper returns true directly. After an exit the state is reset first, then the
    /// 64-bit or 32-bit helper is started.
    /// </summary>
    public bool Run(bool use64)
    {
      if (_isA4MConsoleProcessRunning)
        return true;
      if (_isA4MConsoleProcessExited)
        _CreateALLAVELMapiStoreConsoleThread();
      if (_allaVelMapiStoreConsoleThread.Init(use64))
      {
        _UTF8StandardInput =
          new StreamWriter(_processA4MConsole.StandardInput.BaseStream, new UTF8Encoding(false));
        _allaVelMapiStoreConsoleThread.StartThreadError();
        _allaVelMapiStoreConsoleThread.StartThreadOutput();
        // Unbounded 10 ms polling; Run returns only once the output reader's notices set one of
        // the two flags.
        while (!_isA4MConsoleProcessRunning && !_isA4MConsoleProcessExited)
          Thread.Sleep(10);
      }
      else if (_processA4MConsole == null)
        return false;
      return !_isA4MConsoleProcessExited;
    }

    /// <summary>
    /// MapiProfile names the profile whose stores are requested. Null is returned when the helper
    /// is not running or no reply arrives within about 60 seconds (6000 polls of 10 ms). A nonzero
    /// ExitCode raises Tools.ExceptionEx instead.
    /// </summary>
    public GetMapiStoresArgs GetMapiStores(string MapiProfile)
    {
      if (_isA4MConsoleProcessRunning)
      {
        _gotMapiStores = false;
        int i = 0;
        int max = 6000;
        Tools.Json.NetJsonWriter netJsonWriter = new Tools.Json.NetJsonWriter(
          new A4MCommandGetMapiStores()
          {
            Command = "GetMapiStores",
            Profile = MapiProfile
          });
        WriteLineIntoUTF8StandardInput(netJsonWriter.BuildJson());
        while (!_gotMapiStores && i < max)
        {
          ++i;
          Thread.Sleep(10);
        }
        if (i == max)
          return null;
        if (ExitCode == 0)
          return _getMapiStoresArgs;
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
        // About one second of polling (100 times 10 ms) before giving up with null.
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
