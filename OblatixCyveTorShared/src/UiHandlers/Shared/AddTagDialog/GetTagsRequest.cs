using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Tagging.AvailableTagsReading;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.AddTagDialog;

/// <summary>
/// The tags the add-tag dialog offers for the user (the current user without one).
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetTagsRequest(int? UserId, bool IncludeExternalSources) : IRequest<GetTagsResponse>;

public record GetTagsResponse(string[] ServerTags, RecentTagModel[] Tags, string BillableLabel);

public record RecentTagModel(string[] Tags, string? Notes, int Count)
{
    public static RecentTagModel Create(RecentTag recentTag) => new(recentTag.Tags, recentTag.Notes, recentTag.Count);
}
