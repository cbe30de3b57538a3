namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

/// <summary>
/// A text, password or number box; DependsOnId names a field it is shown with.
/// </summary>
public class ConnectionInputField(string id, string type, string label, string? dependsOnId = null, bool required = false, string? value = null, string? error = null)
    : ConnectionField(id, type, label)
{
    public const string TypeString = "string";
    public const string TypePassword = "password";
    public const string TypeNumber = "number";

    public string? DependsOnId { get; } = dependsOnId;

    public bool Required { get; } = required;

    public string? Value { get; } = value;

    public string? Error { get; } = error;
}
