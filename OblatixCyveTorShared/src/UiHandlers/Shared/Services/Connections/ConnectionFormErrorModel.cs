/*
 * Pairs a form field's id with the error message to show for that field.
 */
namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

public record ConnectionFormErrorModel(string FieldId, string Error);
