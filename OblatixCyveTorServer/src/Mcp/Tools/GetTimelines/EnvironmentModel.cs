using Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTimelines;

/// <summary>
/// A device as the tools show it: its id, name, application and operating system as its client
/// told them, whether it is the server's own device ("server") or a client's, and its owner.
/// </summary>
public record EnvironmentModel(string Id, string? Name, string? Application, string? OperatingSystem, string EnvironmentType, UserModel? Owner)
{
    public static readonly string[] Fields = ["id", "name", "application", "operatingSystem"];

    public static readonly IReadOnlyDictionary<string, Func<EnvironmentModel, object?>> FieldSelectors =
        new Dictionary<string, Func<EnvironmentModel, object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["id"] = e => e.Id,
            ["name"] = e => e.Name,
            ["application"] = e => e.Application,
            ["operatingSystem"] = e => e.OperatingSystem,
        };

    public static EnvironmentModel Create(string environmentId, TimelineEnvironment? environment, string serverEnvironmentId, UserModel? owner) =>
        new(environmentId, environment?.DeviceDisplayName ?? environment?.Environment["deviceName"], environment?.Environment["application"],
            environment?.Environment["operatingSystem"], environmentId == serverEnvironmentId ? "server" : "client", owner);
}
