/*
 * The same rounding fields, but with the kind held as a string.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

public record TimesheetRoundingSettings(
	TimeSpanSeconds Accuracy,
	string Type,
	bool NeverRoundToZero,
	bool IncludeNotRounded
);
