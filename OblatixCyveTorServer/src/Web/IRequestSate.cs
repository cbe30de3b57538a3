/*
 * A keyed store of per-request values that can be enumerated, read, set and removed.
 */
namespace Oblatix.CyveTor.Server.Web;

public interface IRequestSate : IEnumerable<KeyValuePair<string, object>>
{
    object this[string key] { get; set; }

    bool ContainsKey(string key);

    void Remove(string key);

    IEnumerable<string> Keys { get; }
}
