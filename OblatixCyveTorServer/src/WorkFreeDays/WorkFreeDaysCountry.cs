namespace Oblatix.CyveTor.Server.WorkFreeDays;

/// <summary>
/// A country of the public-holiday service; OtherCountry stands for days entered by hand.
/// </summary>
public record WorkFreeDaysCountry(string Name, string CountryCode)
{
    public static WorkFreeDaysCountry OtherCountry { get; } = new("Other", "Other");
}
