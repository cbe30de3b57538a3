using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mcp.Tools;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTimelines;

/// <summary>
/// A timeline as the tools show it; the activity times are clock times of the server's time zone
/// ('yyyy-MM-ddTHH:mm:ss'), none while it has no activities.
/// </summary>
public record TimelineModel(string Key, string Type, DateTimeOffset LastUpdatedUtcTime, string? FirstActivityStartTime, string? LastActivityEndTime,
    EnvironmentModel Environment, UserModel? Owner)
{
    public static readonly IEdmModel EdmModel;
    public static readonly IEdmEntitySet EntitySet;

    static TimelineModel()
    {
        var builder = new ODataConventionModelBuilder().EnableLowerCamelCase();
        builder.EnumType<UserStatusModel>();
        builder.ComplexType<UserModel>();
        builder.ComplexType<EnvironmentModel>();
        builder.EntitySet<TimelineModel>("Timelines").EntityType.HasKey(x => x.Key);
        EdmModel = builder.GetEdmModel();
        EntitySet = EdmModel.EntityContainer.FindEntitySet("Timelines").MustNotBeNull();
    }
}
