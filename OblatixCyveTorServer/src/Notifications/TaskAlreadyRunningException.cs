/*
 * Plain Exception subclass with the standard constructors: none, a message, or a message with an
 * inner exception.
 */
using System;

namespace Oblatix.CyveTor.Server.Notifications;

public class TaskAlreadyRunningException : Exception
{
    public TaskAlreadyRunningException()
    {
    }

    public TaskAlreadyRunningException(string message)
        : base(message)
    {
    }

    public TaskAlreadyRunningException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
