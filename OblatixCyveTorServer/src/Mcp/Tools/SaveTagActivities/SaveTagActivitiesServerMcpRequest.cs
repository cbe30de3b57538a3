/*
 * Input record of the save-tag-activities tool. It carries the activities and the overlap mode,
 * and both go unchanged into the mediator request. The 10000 cap is stated only in the
 * description, and this record does no count check.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools.SaveTagActivities;

namespace Oblatix.CyveTor.Server.Mcp.Tools.SaveTagActivities;

public record SaveTagActivitiesServerMcpRequest(
    [property: Description("Tag activities to save. Maximum number of activities is 10000.")] SaveTagActivityModel[] Activities,
    [property: Description("Tag mode. Applied when tag activities overlap with existing tags.")] TagModeModel TagMode
)
{
    public SaveTagActivitiesForMcpRequest CreateMediatorRequest()
    {
        return new SaveTagActivitiesForMcpRequest(Activities, TagMode);
    }
}
