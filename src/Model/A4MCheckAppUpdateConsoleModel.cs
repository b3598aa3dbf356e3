/*
 * Runs a console child process and talks to it one line at a time: commands go to its standard
 * input as JSON, and a worker thread reads its standard output and passes each recognised line to
 * ProcessConsoleEvent. BaseThread gives each worker one thread for standard error and one for
 * standard output. The model is a single shared instance that Get creates on first use. Get also
 * attaches static handlers that update the running and exited flags under a lock. Run must succeed
 * before CheckAppUpdate or Quit do anything, because both act only while the running flag is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using SyviZa.Tools.Json;
using SyviZa;

namespace SyviZa.Model
{
  /// <summary>
  /// Pairs one thread for the child's standard error with one for its standard output. Subclasses
  /// supply both bodies through the abstract methods.
  /// </summary>
  abstract class BaseThread
  {
    System.Threading.Thread _threadOutput;
    System.Threading.Thread _threadError;

    protected BaseThread()
      : base()
    {
      // Both threads are created here but start only through the Start methods. A Thread can be
      // started only once, so each new process run needs a new worker instance.
      _threadError = new System.Threading.Thread(RunThreadError);
      _threadOutput = new System.Threading.Thread(RunThreadOutput);
    }

    public abstract void RunThreadError();
    public abstract void RunThreadOutput();

    public void StartThreadError()
    {
      _threadError.Start();
    }
    public void JoinThreadError()
    {
      _threadError.Join();
    }
    public bool IsAliveThreadError
    {
      get { return _threadError.IsAlive; }
    }

    public void StartThreadOutput()
    {
      _threadOutput.Start();
    }
    public void JoinThreadOutput()
    {
      _threadOutput.Join();
    }
    public bool IsAliveThreadOutput
    {
      get { return _threadOutput.IsAlive; }
    }
  }

  class A4MCheckAppUpdateConsoleModel
  {
    /// <summary>
    /// Shared instance handed out by Get. Kill and Quit set it back to null, so the next Get builds
    /// a fresh model with its handlers attached.
    /// </summary>
    static A4MCheckAppUpdateConsoleModel _A4MCheckAppUpdateConsoleModel = null;

    private event EventHandler A4MConsoleProcessRunning;
    private event EventHandler A4MConsoleProcessExited;

    /// <summary>
    /// Set by the worker's Init when it starts the process. The worker clears it if reading output
    /// fails with a null reference.
    /// </summary>
    public Process _processA4MCheckAppUpdateConsole = null;

    private A4MCheckAppUpdateConsoleThread _a4MCheckAppUpdateConsoleThread;
    private StreamWriter _UTF8StandardInput;

    /// <summary>
    /// Cleared by CheckAppUpdate before it sends its command, and set by ProcessConsoleEvent when
    /// the reply arrives. CheckAppUpdate polls it.
    /// </summary>
    private bool _gotCheckAppUpdateArgs = false;

    /// <summary>
    /// Written under _lockRunningFlags by the event handlers, and read by the polling loops in Run,
    /// Quit and CheckAppUpdate.
    /// </summary>
    private bool _isA4MConsoleProcessRunning;
    private bool _isA4MConsoleProcessExited;
    private static readonly object _lockRunningFlags = new object();

    protected int _exitCode;
    public int ExitCode
    {
      get { return _exitCode; }
    }
    public int Pid { get; set; }
    public bool IsInitialized { get; private set; }
    public bool IsBusy { get; private set; }

    public static A4MCheckAppUpdateConsoleModel Get()
    {
      if (_A4MCheckAppUpdateConsoleModel == null)
      {
        _A4MCheckAppUpdateConsoleModel = new A4MCheckAppUpdateConsoleModel();
        // The handlers are static and act through the shared field, so they are attached once,
        // when the instance is first built.
        _A4MCheckAppUpdateConsoleModel.A4MConsoleProcessRunning += new System.EventHandler(A4MCheckAppUpdateConsoleModel_Running);
        _A4MCheckAppUpdateConsoleModel.A4MConsoleProcessExited += new System.EventHandler(A4MCheckAppUpdateConsoleModel_Exited);
      }
      return _A4MCheckAppUpdateConsoleModel;
    }

    public CheckAppUpdateArgs _checkAppUpdateArgs = new CheckAppUpdateArgs();
    public FilterScriptArgs _filterScriptArgs = new FilterScriptArgs();

    A4MCheckAppUpdateConsoleModel()
    {
      _CreateA4MQueryConsoleThread();
      IsInitialized = false;
      IsBusy = false;
    }

    public void Kill()
    {
      try
      {
        if (_processA4MCheckAppUpdateConsole != null)
        {
          _processA4MCheckAppUpdateConsole.Kill();
        }
        // Any exception from killing the process is swallowed. If Kill throws, the shared
        // reference is not cleared.
        _A4MCheckAppUpdateConsoleModel = null;
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Builds a new worker, because a worker's threads can be started only once. It also clears the
    /// process field, since Init starts a new process only when that field is null.
    /// </summary>
    private void _CreateA4MQueryConsoleThread()
    {
      _a4MCheckAppUpdateConsoleThread = new A4MCheckAppUpdateConsoleThread(this);
      _processA4MCheckAppUpdateConsole = null;
      lock (_lockRunningFlags)
      {
        _isA4MConsoleProcessRunning = false;
        _isA4MConsoleProcessExited = false;
      }
    }

    static void A4MCheckAppUpdateConsoleModel_Running(object sender, EventArgs e)
    {
      lock (_lockRunningFlags)
      {
        // Runs on the output thread when the Initializing line arrives. The running flag becomes
        // true only if the process has not already exited by then.
        _A4MCheckAppUpdateConsoleModel._isA4MConsoleProcessRunning = !_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.HasExited;
      }
    }

    static void A4MCheckAppUpdateConsoleModel_Exited(object sender, EventArgs e)
    {
      lock (_lockRunningFlags)
      {
        if (_A4MCheckAppUpdateConsoleModel != null)
        {
          _A4MCheckAppUpdateConsoleModel.IsBusy = false;
          _A4MCheckAppUpdateConsoleModel._isA4MConsoleProcessRunning = false;
          _A4MCheckAppUpdateConsoleModel._isA4MConsoleProcessExited = true;
          // The exit code travels inside the event arguments that ProcessConsoleEvent builds from
          // the worker's report.
          _A4MCheckAppUpdateConsoleModel._exitCode = (e as EventThreadBase).ExitCode;
        }
      }
    }

    /// <summary>
    /// Called from the output thread for each parsed line and from Init. Commands without a case,
    /// such as Finalizing, are ignored, and any exception is swallowed.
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
          case "CheckAppUpdate":
            object checkAppUpdateArgs = new CheckAppUpdateArgs();
            // If the JSON does not parse, ReadObject returns false and keeps the new empty object.
            // The flag is still set, so CheckAppUpdate returns that empty object.
            NetJsonReader.ReadObject(json, ref checkAppUpdateArgs);
            _checkAppUpdateArgs = checkAppUpdateArgs as CheckAppUpdateArgs;
            _gotCheckAppUpdateArgs = true;
            break;
          case "A4MConsoleProcessExited":
            var args = new EventThreadBase {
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
    /// Returns true at once if the process is already running. After an earlier exit, it builds a
    /// new worker first. Otherwise it blocks in 10 ms steps until the Initializing line sets the
    /// running flag or the exit handler sets the exited flag. It returns false if the start failed
    /// or the process exited during start-up.
    /// </summary>
    public bool Run()
    {
      if (_isA4MConsoleProcessRunning)
      {
        return true;
      }
      if (_isA4MConsoleProcessExited)
      {
        _CreateA4MQueryConsoleThread();
      }
      bool success = false;
      if (success = _a4MCheckAppUpdateConsoleThread.Init())
      {
        // UTF-8 without a byte order mark, so the first command line does not begin with a BOM.
        // The writer exists before Run returns, so commands can be sent straight away.
        _UTF8StandardInput = new StreamWriter(_A4MCheckAppUpdateConsoleModel._processA4MCheckAppUpdateConsole.StandardInput.BaseStream, new UTF8Encoding(false));
        _a4MCheckAppUpdateConsoleThread.StartThreadError();
        _a4MCheckAppUpdateConsoleThread.StartThreadOutput();
        while (!_isA4MConsoleProcessRunning && !_isA4MConsoleProcessExited)
        {
          System.Threading.Thread.Sleep(10);
        }
      }
      return !_isA4MConsoleProcessExited && success;
    }

    /// <summary>
    /// Sends Quit, then waits in 10 ms steps and calls App.DoEvents each time. It stops waiting
    /// when the running flag clears, the shared reference is gone, or App.IsClosed is set. If the
    /// process had already exited, it returns without clearing the shared instance.
    /// </summary>
    public void Quit()
    {
      if (_isA4MConsoleProcessExited)
      {
        return;
      }

      if (_isA4MConsoleProcessRunning)
      {
        var command = new NetJsonWriter(new A4MCommand() {
          Command = "Quit",
        });
        if (_A4MCheckAppUpdateConsoleModel != null)
        {
          _A4MCheckAppUpdateConsoleModel.WriteLineIntoUTF8StandardInput(command.BuildJson());
        }

        while (_A4MCheckAppUpdateConsoleModel != null && _isA4MConsoleProcessRunning)
        {
          System.Threading.Thread.Sleep(10);
          App.DoEvents();
          if (App.IsClosed) //No need to wait anymore if app is closed
          {
            break;
          }
        }
      }

      _A4MCheckAppUpdateConsoleModel = null;
    }

    /// <summary>
    /// Sends a CheckAppUpdate command that carries the file version of App.A4M5GuiExeName, then
    /// waits for the reply while calling App.DoEvents. It returns null on timeout or when the
    /// process is not running.
    /// </summary>
    public CheckAppUpdateArgs CheckAppUpdate()
    {
      if (_isA4MConsoleProcessRunning)
      {
        IsBusy = true;
        _gotCheckAppUpdateArgs = false;
        int timeout = 0;
        // 2000 checks of 10 ms each gives about 20 seconds of waiting.
        int timeoutThresholdInCentiseconds = 2000;

        A4MCommandCheckAppUpdate commandCheckAppUpdate = new A4MCommandCheckAppUpdate() {
          Command = "CheckAppUpdate",
          GuiVersion = FileVersionInfo.GetVersionInfo(App.A4M5GuiExeName).FileVersion,
        };

        var command = new NetJsonWriter(commandCheckAppUpdate);
        _A4MCheckAppUpdateConsoleModel.WriteLineIntoUTF8StandardInput(command.BuildJson());

        while (!_gotCheckAppUpdateArgs && timeout < timeoutThresholdInCentiseconds)
        {
          timeout++;
          System.Threading.Thread.Sleep(10);
          App.DoEvents();
          if (App.IsClosed) //No need to wait anymore if app is closed
          {
            break;
          }
        }
        IsBusy = false;
        // Only a full count of 2000 counts as a timeout. A break on App.IsClosed leaves a lower
        // count and returns the last stored arguments.
        if (timeout == timeoutThresholdInCentiseconds)
        {
          return null;
        }
        return _checkAppUpdateArgs;
      }
      return null;
    }

    /// <summary>
    /// Flushes after each line so the console receives the command at once. Write errors are
    /// swallowed, including a writer that Run has not yet created.
    /// </summary>
    public void WriteLineIntoUTF8StandardInput(string s)
    {
      try
      {
        _UTF8StandardInput.WriteLine(s);
        _UTF8StandardInput.Flush();
      }
      catch (Exception)
      {
      }
    }
  }
}
