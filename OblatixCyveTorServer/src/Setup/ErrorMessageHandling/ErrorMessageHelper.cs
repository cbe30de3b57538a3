using System.Data.Common;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;

public static class ErrorMessageHelper
{
    /// <summary>
    /// The message for the person at the setup page: the database's own message for a database
    /// error, otherwise the innermost exception's message.
    /// </summary>
    public static string GetMessage(Exception exception, Translation? translation)
    {
        var innermost = exception;
        while (innermost.InnerException != null && innermost is not DbException)
        {
            innermost = innermost.InnerException;
        }

        return innermost.Message;
    }
}
