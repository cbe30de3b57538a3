namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

/// <summary>
/// Builds the models of the administration's e-mail reports. It is registered with the UI
/// handlers' services; nothing in this program asks it for a model.
/// </summary>
public class EmailReportModelFactory;
