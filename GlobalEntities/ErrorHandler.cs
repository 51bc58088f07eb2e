using System;
using System.Diagnostics;

namespace Welvidor.GlobalEntities
{
    public interface IErrorHandler
    {
        void AddError(Exception e);
        void ShowErrorToUser(Exception e);
    }

    /// <summary>
    /// An error whose message is meant for the user as it stands.
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Every error is traced; a CustomException is also shown to the user, since its message is
    /// written for them.
    /// </summary>
    public class ErrorHandler : IErrorHandler
    {
        public void AddError(Exception e)
        {
            Trace.TraceError(e.ToString());
            if (e is CustomException)
                ShowErrorToUser(e);
        }

        public void ShowErrorToUser(Exception e)
        {
            System.Windows.MessageBox.Show(e.Message);
        }
    }
}
