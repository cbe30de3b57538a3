/*
 * Holds the fixed schemas, all at version 1.0.0.0. Group and GroupList have no base. Every other
 * schema is made from Group, so both its BaseType and its type's BaseType are Group's type.
 */
namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

/// <summary>
/// The schemas the server knows: the bases Group and GroupList, and the kinds clients publish.
/// </summary>
public static class ChangeLogSchemas
{
    private static readonly Version Version1 = new(1, 0, 0, 0);

    public static readonly ChangeLogSchema Group = new(new ChangeLogSchemaType("Group", Version1), null);
    public static readonly ChangeLogSchema GroupList = new(new ChangeLogSchemaType("GroupList", Version1), null);
    /// <summary>
    /// Static fields are set in text order, so Group has to stay above the schemas built from it.
    /// </summary>
    public static readonly ChangeLogSchema Application = Group.CreateInherited("Application", Version1);
    public static readonly ChangeLogSchema Document = Group.CreateInherited("Document", Version1);
    public static readonly ChangeLogSchema ComputerUsage = Group.CreateInherited("ComputerUsage", Version1);
    public static readonly ChangeLogSchema Tag = Group.CreateInherited("Tag", Version1);
    public static readonly ChangeLogSchema AutoTag = Group.CreateInherited("AutoTag", Version1);
}
