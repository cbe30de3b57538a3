namespace Oblatix.CyveTor.Server.SharedReports;

/// <summary>
/// A report shared under a secret hash, over the given tag combinations.
/// </summary>
public class SharedReport
{
    public int Id { get; set; }

    public string? OwnerId { get; set; }

    public string? Hash { get; set; }

    public string? Name { get; set; }

    public string[] TagCombinations { get; set; }

    public int BillableFilterType { get; set; }

    public static SharedReport CreateNew(string? ownerId, string name, string[] tagCombinations, int billableFilterType)
    {
        var sharedReport = new SharedReport { OwnerId = ownerId };
        sharedReport.Update(name, tagCombinations, billableFilterType);
        sharedReport.ResetHash();
        return sharedReport;
    }

    public void Update(string name, string[] tagCombinations, int billableFilterType)
    {
        Name = name;
        TagCombinations = tagCombinations;
        BillableFilterType = billableFilterType;
    }

    /// <summary>
    /// A new secret for the link, so that the old link stops working.
    /// </summary>
    public void ResetHash() => Hash = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
}
