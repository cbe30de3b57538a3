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
}
