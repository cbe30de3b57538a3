/*
 * A unit of work that receives its parameters as an untyped object.
 */
namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

public interface IScopedTask
{
    void Execute(object parameters);
}
