/*
 * Event data that carries an exception, flags for sending its details and for restarting the
 * application, and an email address and comment, all set once through the constructor.
 */
using System;

namespace BelroFen.Common.Exceptions.UnhandledExceptions
{
  public class SendExceptionClickEventArgs : EventArgs
  {
    public bool SendExceptionDetails;
    public Exception UnhandledException;
    public bool RestartApp;
    public string EmailAddress;
    public string Comment;

    public SendExceptionClickEventArgs(bool SendDetailsArg, Exception ExceptionArg, string Email, string Comment, bool RestartAppArg)
    {
      SendExceptionDetails = SendDetailsArg;
      UnhandledException = ExceptionArg;
      RestartApp = RestartAppArg;
      EmailAddress = Email;
      this.Comment = Comment;
    }
  }
}
