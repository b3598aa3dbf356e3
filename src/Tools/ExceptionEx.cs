/*
 * Exception that carries an integer ExitCode, with or without a message, set through either
 * constructor.
 */
using System;

namespace SyviZa.Tools
{
  #region ExceptionEx
  public class ExceptionEx : Exception
  {
    public int ExitCode { get; set; }

    public ExceptionEx(int exitCode) : base()
    {
      this.ExitCode = exitCode;
    }

    public ExceptionEx(string message, int exitCode) : base(message)
    {
      this.ExitCode = exitCode;
    }
  }
  #endregion
}
