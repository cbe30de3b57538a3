namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

/// <summary>
/// A choice of one option; Value is the option chosen.
/// </summary>
public class ConnectionRadio(string id, string label, ConnectionOption[] options, object value) : ConnectionField(id, "radio", label)
{
    public ConnectionOption[] Options { get; } = options;

    public object Value { get; } = value;
}

public record ConnectionOption(string Label, object Value);
