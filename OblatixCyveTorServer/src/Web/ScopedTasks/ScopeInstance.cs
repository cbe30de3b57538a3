namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

/// <summary>
/// An instance registered only in the child scope of a task, as the given types.
/// </summary>
public class ScopeInstance
{
    public ScopeInstance(object instance, Type[] types)
    {
        Instance = instance;
        Types = types;
    }

    public object Instance { get; }

    public Type[] Types { get; }

    public bool ExternallyOwned { get; init; }
}
