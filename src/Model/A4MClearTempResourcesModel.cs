/*
 * Drives a console child process that clears temporary resources and sets cache and temp folders.
 * It builds on A4MConsoleModel, which holds the process, the input writer and the flags. Each
 * instance builds its own worker, which can use App.A4M64ExeName instead of App.A4M32ExeName, and
 * attaches instance handlers to its private events. Run must succeed before either command does
 * anything. Each command writes a JSON line, then polls a flag that ProcessConsoleEvent sets from
 * the output thread.
 */
using System;
using System.IO;
using System.Text;
using SyviZa.Tools.Json;

namespace SyviZa.Model
{
  public class A4MClearTempResourcesModel : A4MConsoleModel
  {
    private event EventHandler A4MConsoleProcessRunning;
    private event EventHandler A4MConsoleProcessExited;

    private A4MClearTempResourcesThread _a4MClearTempResourcesThread;
    private bool _gotSetCacheTempRoot = false;
    private bool _clearTempResources = false;
    /// <summary>
    /// Static, so one lock object is shared by every instance of this class.
    /// </summary>
    private static readonly object _lockRunningFlags = new object();

    public SetCacheTempRootArgs _setCacheTempRootArgs = new SetCacheTempRootArgs();

    public A4MClearTempResourcesModel (bool force64Console = false)
      : base()
    {
      _CreateA4MClearTempResourcesThread(force64Console);
      this.A4MConsoleProcessRunning += new System.EventHandler(A4MClearTempResourcesModel_Running);
      this.A4MConsoleProcessExited += new System.EventHandler(A4MClearTempResourcesModel_Exited);
    }

    private void _CreateA4MClearTempResourcesThread(bool force64Console = false)
    {
      _a4MClearTempResourcesThread = new A4MClearTempResourcesThread(this, force64Console);
      _processA4MConsole = null;
      lock (_lockRunningFlags)
      {
        _isA4MConsoleProcessRunning = false;
        _isA4MConsoleProcessExited = false;
      }
    }

    /// <summary>
    /// Runs on the output thread when Initializing arrives. The running flag becomes true only if
    /// the process has not exited by then.
    /// </summary>
    void A4MClearTempResourcesModel_Running (object sender, EventArgs e)
    {
      lock (_lockRunningFlags)
      {
        _isA4MConsoleProcessRunning = !_processA4MConsole.HasExited;
      }
    }

    void A4MClearTempResourcesModel_Exited(object sender, EventArgs e)
    {
      lock (_lockRunningFlags)
      {
        IsBusy = false;
        _isA4MConsoleProcessRunning = false;
        _isA4MConsoleProcessExited = true;
        // The exit code comes from the event arguments built in ProcessConsoleEvent.
        ExitCode = (e as EventThreadBase).ExitCode;
      }
    }

    /// <summary>
    /// Commands without a case, including Finalizing, are ignored, and exceptions are swallowed.
    /// </summary>
    public void ProcessConsoleEvent(string json, string command, int exitCode = 0)
    {
      try
      {
        switch (command)
        {
          case "Initializing":
            IsInitialized = true;
            if (A4MConsoleProcessRunning != null)
            {
              A4MConsoleProcessRunning(this, new EventArgs());
            }
            break;
          case "ClearTempResources":
            _clearTempResources = true;
            break;
          case "SetCacheTempRoot":
            object setCacheTempRootArgs = new SetCacheTempRootArgs();
            // On a parse failure, the empty SetCacheTempRootArgs is kept, and the flag is still
            // set.
            NetJsonReader.ReadObject(json, ref setCacheTempRootArgs);
            _setCacheTempRootArgs = setCacheTempRootArgs as SetCacheTempRootArgs;
            _gotSetCacheTempRoot = true;
            break;
          case "A4MConsoleProcessExited":
            var args = new EventThreadBase
            {
              ExitCode = exitCode,
            };
            if (A4MConsoleProcessExited != null)
            {
              A4MConsoleProcessExited(this, args);
            }
            break;
          case "A4MConsoleProcessStarted":
            break;
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Returns true at once if already running. Otherwise it blocks in 10 ms steps until
    /// Initializing arrives or the process exits. It returns false when Init fails or the process
    /// exited during start-up.
    /// </summary>
    public bool Run()
    {
      if (_isA4MConsoleProcessRunning)
      {
        return true;
      }
      if (_isA4MConsoleProcessExited)
      {
        // Called without an argument here, so a restart after an exit uses App.A4M32ExeName even
        // if the model was built with force64Console.
        _CreateA4MClearTempResourcesThread();
      }
      bool success = false;
      if (success = _a4MClearTempResourcesThread.Init())
      {
        // UTF-8 without a byte order mark, so the first command line has no BOM in front of it.
        _UTF8StandardInput = new StreamWriter(_processA4MConsole.StandardInput.BaseStream, new UTF8Encoding(false));
        _a4MClearTempResourcesThread.StartThreadError();
        _a4MClearTempResourcesThread.StartThreadOutput();
        while (!_isA4MConsoleProcessRunning && !_isA4MConsoleProcessExited)
        {
          System.Threading.Thread.Sleep(10);
        }
      }
      return (!_isA4MConsoleProcessExited && success);
    }

    /// <summary>
    /// Waits up to 500 checks of 10 ms, about 5 seconds, for a line whose command is
    /// ClearTempResources. It returns true whether or not that line arrived, and false only when
    /// the process is not running.
    /// </summary>
    public bool ClearTempResources()
    {
      if (_isA4MConsoleProcessRunning)
      {
        // WriteLineIntoUTF8StandardInput also sets IsBusy. It is cleared here after the wait.
        IsBusy = true;
        _clearTempResources = false;
        var command = new NetJsonWriter(new A4MCommand
        {
          Command = "ClearTempResources",
        });

        WriteLineIntoUTF8StandardInput(command.BuildJson());

        int count = 0;
        while (!_clearTempResources && count < 500)
        {
          count++;
          System.Threading.Thread.Sleep(10);
        }
        IsBusy = false;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Sends both folders and waits up to 100 checks of 10 ms, about 1 second, for the reply. It
    /// returns null on timeout or when not running, and otherwise the parsed reply.
    /// </summary>
    public SetCacheTempRootArgs SetCacheTempRoot(string cacheFolder, string tempFolder, bool force = false)
    {
      if (_isA4MConsoleProcessRunning)
      {
        _gotSetCacheTempRoot = false;
        int timeout = 0;
        int timeoutThresholdInCentiseconds = 100;

        A4MCommandSetCacheTempRoot commandSetCacheTempRoot = new A4MCommandSetCacheTempRoot
        {
          Command = "SetCacheTempRoot",
          CacheFolder = cacheFolder,
          TempFolder = tempFolder,
        };

        var command = new NetJsonWriter(commandSetCacheTempRoot);
        WriteLineIntoUTF8StandardInput(command.BuildJson());

        while (!_gotSetCacheTempRoot && timeout < timeoutThresholdInCentiseconds)
        {
          timeout++;
          System.Threading.Thread.Sleep(10);
        }
        if (timeout == timeoutThresholdInCentiseconds)
        {
          return null;
        }
        return _setCacheTempRootArgs;
      }
      return null;
    }
  }
}
