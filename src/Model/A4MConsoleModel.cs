/*
 * Base for models that drive a console child process. It holds the process, the UTF-8 input
 * writer, a status value, and the running and exited flags that subclasses maintain. It provides
 * the shared Quit, Kill and line-writing logic. Quit sends a JSON Quit command and waits for the
 * running flag to clear, either on the caller's thread or on a BackgroundWorker.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using SyviZa.Tools.Json;

namespace SyviZa.Model
{
  public abstract class A4MConsoleModel
  {
    public enum ConsoleStatus
    {
      Undefined,
      Started,
      Stopped,
      Finalized,
      Failed,
    }

    public Process _processA4MConsole;

    protected int _pid;
    public int ExitCode { get; protected set; }
    public int Pid { get; set; }
    protected ConsoleStatus _status;
    public bool IsInitialized { get; set; }
    protected StreamWriter _UTF8StandardInput;
    public bool IsBusy { get; set; }
    protected bool _isA4MConsoleProcessRunning;
    protected bool _isA4MConsoleProcessExited;
    /// <summary>
    /// Limit on the cooperative wait when kill fallback is on: 5000 ms is 500 checks of 10 ms.
    /// </summary>
    private const int _quitCooperativeTimeoutMs = 5000;
    private System.ComponentModel.BackgroundWorker _BackgroundWorker_Quit;

    public A4MConsoleModel()
      : base ()
    {
      _processA4MConsole = null;
      _status = ConsoleStatus.Undefined;
    }

    /// <summary>
    /// Each call creates a new BackgroundWorker, so several quits can run at once. The field holds
    /// only the latest one.
    /// </summary>
    private void _Run_BackgroundWorker_Quit()
    {
      if (_BackgroundWorker_Quit == null)
      {
        _BackgroundWorker_Quit = new System.ComponentModel.BackgroundWorker();
        _BackgroundWorker_Quit.DoWork += _BackgroundWorker_Quit_DoWork;
        _BackgroundWorker_Quit.RunWorkerAsync();
      }
      else
      {
        _BackgroundWorker_Quit = new System.ComponentModel.BackgroundWorker();
        _BackgroundWorker_Quit.DoWork += _BackgroundWorker_Quit_DoWork;
        _BackgroundWorker_Quit.RunWorkerAsync();
      }
    }

    private void _BackgroundWorker_Quit_DoWork(object sender, DoWorkEventArgs e)
    {
      _Quit();
    }

    /// <summary>
    /// The base returns false, so Quit waits with no limit for the running flag to clear. A
    /// subclass returning true bounds that wait and then kills the process.
    /// </summary>
    protected virtual bool _killFallbackOnQuit
    {
      get
      {
        return false;
      }
    }

    private void _Quit()
    {
      if (_isA4MConsoleProcessExited)
      {
        return;
      }

      if (_isA4MConsoleProcessRunning)
      {
        var command = new NetJsonWriter(new A4MCommand
        {
          Command = "Quit",
        });
        WriteLineIntoUTF8StandardInput(command.BuildJson());

        if (_killFallbackOnQuit)
        {
          int waitedMs = 0;
          while (_isA4MConsoleProcessRunning && waitedMs < _quitCooperativeTimeoutMs)
          {
            System.Threading.Thread.Sleep(10);
            waitedMs += 10;
          }
        }
        else
        {
          while (_isA4MConsoleProcessRunning)
          {
            System.Threading.Thread.Sleep(10);
          }
        }
      }

      // With fallback on, Kill runs even after a clean exit or when the process never ran. Kill
      // skips a process that has already exited.
      if (_killFallbackOnQuit)
      {
        this.Kill();
      }
    }

    public void Quit(bool inBackground = false)
    {
      if (inBackground)
      {
        _Run_BackgroundWorker_Quit();
        return;
      }
      _Quit();
    }

    /// <summary>
    /// Kills only a process that is still running. Exceptions, such as the process exiting between
    /// the check and the kill, are swallowed.
    /// </summary>
    public void Kill()
    {
      try
      {
        if (_processA4MConsole != null && !_processA4MConsole.HasExited)
        {
          _processA4MConsole.Kill();
        }
      }
      catch (Exception)
      {
      }
    }

    public ConsoleStatus Status
    {
      get
      {
        return _status;
      }
      set
      {
        if (_status != value)
        {
          _status = value;
        }
      }
    }

    /// <summary>
    /// Sets IsBusy and does not clear it. The flush delivers each command at once, and write errors
    /// are swallowed, including a writer that Run has not yet created.
    /// </summary>
    public void WriteLineIntoUTF8StandardInput(string s)
    {
      IsBusy = true;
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
