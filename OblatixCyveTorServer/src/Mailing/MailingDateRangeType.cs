namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// The kind of period a mailed report covers, which decides how its dates are written.
/// </summary>
public enum MailingDateRangeType
{
    Year,
    Month,
    Week,
    Day,
    Custom
}
