namespace Oblatix.CyveTor.Shared.Ui;

/// <summary>
/// Marks a request that the web UI may send to ui-api/requests/{name}; without an access level it
/// needs the right to change data.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UiRequestAttribute(UiRequestAccess access = UiRequestAccess.Modify) : Attribute
{
    public UiRequestAccess Access { get; } = access;
}
