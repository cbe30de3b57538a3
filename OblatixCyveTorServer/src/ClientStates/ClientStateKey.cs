/*
 * Value key for client states: two keys are equal when the user id and environment id match
 * ordinally, and the hash is built from the same two fields.
 */
namespace Oblatix.CyveTor.Server.ClientStates;

public class ClientStateKey
{
    public ClientStateKey(int userId, string environmentId)
    {
        UserId = userId;
        EnvironmentId = environmentId;
    }

    public int UserId { get; }
    public string EnvironmentId { get; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as ClientStateKey);
    }

    public override int GetHashCode()
    {
        // UserId * 397 binds before ^; unchecked lets the product wrap, and a null environment id
        // hashes as 0.
        return unchecked(UserId * 397 ^ (EnvironmentId?.GetHashCode() ?? 0));
    }

    protected bool Equals(ClientStateKey? other)
    {
        if (other == null)
        {
            return false;
        }

        return
            UserId == other.UserId &&
            string.Equals(EnvironmentId, other.EnvironmentId);
    }
}
