/*
 * Holds a mail template's title and body text as plain strings.
 */
namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

public record TimesheetReportMailTemplateViewModel(string Title, string BodyText);
