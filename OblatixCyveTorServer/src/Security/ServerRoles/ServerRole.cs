/*
 * Fixed set of server roles, each with an id, a translation key, an optional display order and two
 * permission arrays. The second array applies when the member is archived. Each static role is
 * built through CreateServerRole, which adds it to the id dictionary and rebuilds All. Get and All
 * therefore see every role initialised so far.
 */
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

public partial class ServerRole
{
    /// <summary>
    /// Must stay above the role fields. Static initialisers in one file run in textual order, and
    /// CreateServerRole writes to this dictionary.
    /// </summary>
    private static readonly Dictionary<int, ServerRole> _serverRoles = new();

    public static readonly ServerRole Administrator = CreateServerRole(
        1,
        "ServerRole_Administrator",
        1,
        [Operation.IsAdmin],
        [Operation.IsAdmin]);

    public static readonly ServerRole ContentReader = CreateServerRole(
        2,
        "ServerRole_ContentReader",
        2,
        contentReader_Permissions,
        contentReader_Permissions);

    public static readonly ServerRole ContentEditor = CreateServerRole(
        3,
        "ServerRole_ContentEditor",
        3,
        contentEditor_Permissions,
        contentEditor_Permissions);

    /// <summary>
    /// Regular users get every permission except IsAdmin, ContentEditor and CanImpersonateMembers,
    /// but switch to a separate set when archived.
    /// </summary>
    public static readonly ServerRole RegularUser = CreateServerRole(
        4,
        "ServerRole_RegularUser",
        4,
        all_Permissions.Where(p => p is not (Operation.IsAdmin or Operation.ContentEditor or Operation.CanImpersonateMembers)).ToArray(),
        regularUser_PermissionsWhenMemberArchived);

    public static readonly ServerRole NoUiPermissions = CreateServerRole(
        5,
        "ServerRole_NoUiPermissions",
        null,
        [Operation.NoUiPermissions],
        [Operation.NoUiPermissions]);

    public int ServerRoleId { get; }
    public string TranslationKey { get; }
    public int? DisplayOrder { get; }

    public Operation[] Permissions { get; }
    public Operation[] PermissionsWhenMemberArchived { get; }

    ServerRole(int serverRoleId, string translationKey, int? displayOrder,
        Operation[] permissions, Operation[] permissionsWhenMemberArchived)
    {
        ServerRoleId = serverRoleId;
        TranslationKey = translationKey;
        DisplayOrder = displayOrder;
        Permissions = permissions;
        PermissionsWhenMemberArchived = permissionsWhenMemberArchived;
    }

    public static ServerRole[] All { get; private set; }
    
    public static ServerRole Get(int serverRoleId)
    {
        // An unknown id throws KeyNotFoundException rather than returning null.
        return _serverRoles[serverRoleId];
    }

    private static ServerRole CreateServerRole(int serverRoleId, string name, int? displayOrder, Operation[] permissions, Operation[] permissionsWhenArchived)
    {
        var serverRole = new ServerRole(
            serverRoleId,
            name,
            displayOrder,
            permissions,
            permissionsWhenArchived);
        // Add throws on a repeated id, so each role's id must be unique.
        _serverRoles.Add(serverRoleId, serverRole);
        // The array is rebuilt after every add, so it ends up holding all five roles.
        All = _serverRoles.Values.ToArray();
        return serverRole;
    }

    public override string ToString() => TranslationKey;
}
