/*
 * Value key that pairs a resource key with a role id. It provides equality, hashing and a
 * "resourceKey;roleId" text form that Parse reads back.
 */
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

public class ResourceRoleKey
{
    public ResourceKey ResourceKey
    {
        get;
        private set;
    }

    public int RoleId
    {
        get;
        private set;
    }

    /// <summary>
    /// A null ResourceKey counts as 0, so such a key hashes to its RoleId alone.
    /// </summary>
    public override int GetHashCode() => (ResourceKey != null ? ResourceKey.GetHashCode() : 0) * 397 ^ RoleId;

    public ResourceRoleKey(ResourceKey resourceKey, int roleId)
    {
        ResourceKey = resourceKey;
        RoleId = roleId;
    }

    /// <summary>
    /// The as-cast gives null for other types, so any non-ResourceRoleKey compares unequal.
    /// </summary>
    public override bool Equals(object? obj) => Equals(obj as ResourceRoleKey);

    public string Format()
    {
        return string.Format("{0};{1}", ResourceKey.Format(), RoleId);
    }

    public static ResourceRoleKey? Parse(string? value)
    {
        if (value == null)
            return null;

        // The role id is written after the last ';'. A non-numeric tail makes int.Parse throw.
        var parts = value.SplitLast(";");
        return new ResourceRoleKey(ResourceKey.Parse(parts.Item1), int.Parse(parts.Item2));
    }

    protected bool Equals(ResourceRoleKey? other)
    {
        return other != null && object.Equals(ResourceKey, other.ResourceKey) && RoleId == other.RoleId;
    }
}
