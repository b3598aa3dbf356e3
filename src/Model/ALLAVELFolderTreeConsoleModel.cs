/*
 * Drives a separate helper console process that answers folder-tree queries over its redirected
 * standard streams. Run starts the process through ALLAVELFolderTreeConsoleThread and blocks until
 * the helper reports Initializing or exits. GetFolderTree and SetCacheTempRoot write one JSON
 * command line to its input and poll a flag until the reply arrives. Replies come back through
 * ProcessConsoleEvent, which the thread class calls from its output reader; it stores the parsed
 * result and sets the matching flag. The running and exited flags and ExitCode are reset whenever
 * a new process has to be started.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace SyviZa.Model
{
  public class A4MFolderTreeConsoleModel : A4MConsoleModel
  {
    protected override bool _killFallbackOnQuit => true;

    private ALLAVELFolderTreeConsoleThread _allaVelFolderTreeConsoleThread;
    private event EventHandler ALLAVELConsoleProcessRunning;
    private event EventHandler ALLAVELConsoleProcessExited;
    private readonly object _lockRunningFlags = new object();
    /// <summary>
    /// Cleared before each GetFolderTree request and set by either the reply or the exit notice;
    /// the caller spins on it.
    /// </summary>
    private bool _gotFolderTree;
    public GetFolderTreeArgs _getFolderTreeArgs = new GetFolderTreeArgs();
    public SetCacheTempRootArgs _setCacheTempRootArgs = new SetCacheTempRootArgs();
    private bool _gotSetCacheTempRoot;

    public A4MFolderTreeConsoleModel()
    {
      _CreateALLAVELFolderTreeConsoleThread();
      ALLAVELConsoleProcessRunning += ALLAVELFolderTreeConsoleModel_Running;
      ALLAVELConsoleProcessExited += ALLAVELFolderTreeConsoleModel_Exited;
    }

    /// <summary>
    /// Run also calls this after an exit. Dropping the old process reference lets Init start a new
    /// process, because Init only starts one while the reference is null.
    /// </summary>
    private void _CreateALLAVELFolderTreeConsoleThread()
    {
      _allaVelFolderTreeConsoleThread = new ALLAVELFolderTreeConsoleThread(this);
      _processA4MConsole = null;
      lock (_lockRunningFlags)
      {
        _isA4MConsoleProcessRunning = false;
        _isA4MConsoleProcessExited = false;
        ExitCode = 0;
      }
    }

    /// <summary>
    /// Fires on the Initializing notice. If the helper has already quit, the flag stays false and
    /// Run keeps waiting for the exit notice.
    /// </summary>
    private void ALLAVELFolderTreeConsoleModel_Running(object sender, EventArgs e)
    {
      lock (_lockRunningFlags)
        _isA4MConsoleProcessRunning = !_processA4MConsole.HasExited;
    }

    private void ALLAVELFolderTreeConsoleModel_Exited(object sender, EventArgs e)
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
    /// Called by the thread class with a command name and, for replies, the raw JSON line. Commands
    /// without a case, such as Finalizing, do nothing, and any exception thrown while handling one
    /// is discarded.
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
          case "GetFolderTree":
            object getFolderTreeArgs = new GetFolderTreeArgs();
            // ReadObject reports success. On failure the stored result becomes null rather than
            // keeping a stale reply.
            if (Tools.Json.NetJsonReader.ReadObject(json, ref getFolderTreeArgs))
              _getFolderTreeArgs = getFolderTreeArgs as GetFolderTreeArgs;
            else
              _getFolderTreeArgs = null;
            _gotFolderTree = true;
            IsBusy = false;
            break;
          case "SetCacheTempRoot":
            object setCacheTempRootArgs = new SetCacheTempRootArgs();
            Tools.Json.NetJsonReader.ReadObject(json, ref setCacheTempRootArgs);
            _setCacheTempRootArgs = setCacheTempRootArgs as SetCacheTempRootArgs;
            _gotSetCacheTempRoot = true;
            break;
          case "ALLAVELConsoleProcessExited":
            // Setting the reply flag here releases a GetFolderTree caller that would otherwise
            // poll forever once the helper has gone.
            _gotFolderTree = true;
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
    /// Returns at once when already running. After an exit, the reset clears the process first,
    /// then the 64-bit or 32-bit helper is launched.
    /// </summary>
    public bool Run(bool use64)
    {
      if (_isA4MConsoleProcessRunning)
        return true;
      if (_isA4MConsoleProcessExited)
        _CreateALLAVELFolderTreeConsoleThread();
      if (_allaVelFolderTreeConsoleThread.Init(use64))
      {
        // UTF8Encoding(false) writes no byte-order mark, so the first command line reaches the
        // helper without leading marker bytes.
        _UTF8StandardInput =
          new StreamWriter(_processA4MConsole.StandardInput.BaseStream, new UTF8Encoding(false));
        _allaVelFolderTreeConsoleThread.StartThreadError();
        _allaVelFolderTreeConsoleThread.StartThreadOutput();
        // Polls every 10 ms with no limit until the Initializing notice sets the running flag or
        // the exit notice sets the exited flag.
        while (!_isA4MConsoleProcessRunning && !_isA4MConsoleProcessExited)
          Thread.Sleep(10);
      }
      else if (_processA4MConsole == null)
        return false;
      // Returns true when the helper is running, and false when it could not be started.
      return !_isA4MConsoleProcessExited;
    }

    /// <summary>
    /// Returns null when the helper is not running. Otherwise it sends all arguments as one JSON
    /// command and blocks until a reply or the exit arrives. It then returns the parsed reply,
    /// which may be null, or throws Tools.ExceptionEx when ExitCode is nonzero.
    /// </summary>
    public GetFolderTreeArgs GetFolderTree(
      string projectFolder,
      string sessionName,
      string format,
      string location,
      string criteria,
      string position,
      bool includeEmptyFolders,
      bool includeHiddenFolders,
      bool includeUnpurgedFolder,
      bool preserveSourcePst,
      bool mapiOpenRemoteStore,
      bool processOnlyEmails,
      bool includeItemCount = true)
    {
      if (_isA4MConsoleProcessRunning)
      {
        _gotFolderTree = false;
        Tools.Json.NetJsonWriter netJsonWriter = new Tools.Json.NetJsonWriter(
          new A4MGetFolderTree()
          {
            Command = nameof (GetFolderTree),
            ProjectFolder = projectFolder,
            SessionName = sessionName,
            Format = format,
            Location = location,
            Criteria = criteria,
            Position = position,
            IncludeEmptyFolders = includeEmptyFolders,
            IncludeHiddenFolders = includeHiddenFolders,
            IncludeUnpurgedFolder = includeUnpurgedFolder,
            PreserveSourcePst = preserveSourcePst,
            MapiOpenRemoteStore = mapiOpenRemoteStore,
            ProcessOnlyEmails = processOnlyEmails,
            IncludeItemCount = includeItemCount
          });
        WriteLineIntoUTF8StandardInput(netJsonWriter.BuildJson());
        while (!_gotFolderTree)
          Thread.Sleep(10);
        if (ExitCode == 0)
          return _getFolderTreeArgs;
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
        // 100 polls of 10 ms give the reply about one second; running out of polls yields null
        // instead of the stored reply.
        int i = 0;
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
