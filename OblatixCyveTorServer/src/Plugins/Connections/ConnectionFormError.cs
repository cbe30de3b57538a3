namespace Oblatix.CyveTor.Server.Plugins.Connections;

public record ConnectionFormError(string FieldId, string Error);
