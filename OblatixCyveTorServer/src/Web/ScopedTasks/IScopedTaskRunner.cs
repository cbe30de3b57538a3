namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

/// <summary>
/// Runs work in a child scope of the container; AutofacLifetimeScopeTaskRunner holds the members.
/// </summary>
public interface IScopedTaskRunner
{
}
