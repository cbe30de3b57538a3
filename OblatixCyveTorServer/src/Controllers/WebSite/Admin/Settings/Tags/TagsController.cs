/*
 * Serves the admin API for tag combination lists: the current list, the edit form, and saving a
 * new source and flag. Every action first asserts the ManageTags operation on the caller's token.
 * Reads go through TagCombinationListService. A save either points the service at a file and waits
 * briefly for the first file check, which an observable signals, or stores manually typed tags. It
 * then writes the allow-append flag to the global app settings.
 */
using System.Reactive.Linq;
using Oblatix.CyveTor.Server.TagCombinationLists;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.TimeProviders;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Links;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Tags;

[Route("ui-api/tags")]
public class TagsController : Controller
{
    private readonly TagCombinationListService _tagCombinationListService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IUris _uris;
    private readonly IAuthorizationService _authorizationService;
    private readonly GlobalAppSettings _appSettings;
    /// <summary>
    /// Raises an event each time a check of the tag list file finishes; the file branch of the POST
    /// edit waits on it.
    /// </summary>
    private readonly IObservable<TagCombinationListFileUpdateCheckComplete> _tagCombinationListFileUpdateCheckCompleteObservable;

    public TagsController(
        TagCombinationListService tagCombinationListService,
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        IUris uris,
        IAuthorizationService authorizationService,
        IObservable<TagCombinationListFileUpdateCheckComplete> tagCombinationListFileUpdateCheckCompleteObservable,
        GlobalAppSettings appSettings
    )
    {
        _tagCombinationListService = tagCombinationListService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _uris = uris;
        _authorizationService = authorizationService;
        _tagCombinationListFileUpdateCheckCompleteObservable = tagCombinationListFileUpdateCheckCompleteObservable;
        _appSettings = appSettings;
    }

    [Authorize]
    [HttpGet]
    [Route("")]
    public async Task<object> Get(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageTags);

        var tagCombinationListDocument = await _tagCombinationListService.GetAsync(cancellationToken);

        var tagAction = new TagsHandler_Tags();

        // With no stored document the model keeps its defaults: no tags, a default LastUpdate and
        // AreTagsDefined false. Otherwise AreTagsDefined is true only for a non-empty list.
        if (tagCombinationListDocument != null)
        {
            tagAction.ManualTags = tagCombinationListDocument.TagCombinations;
            tagAction.LastUpdate = tagCombinationListDocument.UpdatedUtcTime.ToClockLocalTime();
            tagAction.AreTagsDefined = tagAction.ManualTags?.Any() ?? false;
        }

        return tagAction;
    }

    [Authorize]
    [HttpGet]
    [Route("editTags")]
    public async Task<object> EditTags(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageTags);

        // The form combines the service's source settings, the tag list URL and the
        // AllowAppendTags value from a snapshot of the app settings.
        var tagCombinationListSourceSettings = _tagCombinationListService.GetSourceSettings();
        var model = new TagsHandler_EditTags
        {
            SourceType = tagCombinationListSourceSettings.SourceType,
            FileLocation = tagCombinationListSourceSettings.SourceFilePath,
            TagCombinationListUrl = _uris.TagCombinationList(),
            AllowAppendTags = _appSettings.GetSnapshot().GetAllowAppendTags(),
        };

        if (tagCombinationListSourceSettings.SourceType == TagCombinationListSourceType.Manual)
        {
            var loadedDocument = await _tagCombinationListService.GetAsync(cancellationToken);
            // Tags are loaded only for a manual source, so ManualTags stays null otherwise.
            // UnparsedTagCombinations is preferred and TagCombinations is used when it is null. A
            // missing document gives an empty array.
            model.ManualTags = (loadedDocument == null) ? Array.Empty<string>() : loadedDocument.UnparsedTagCombinations ?? loadedDocument.TagCombinations;
        }

        return model;
    }

    [Authorize]
    [HttpPost]
    [Route("editTags")]
    public async Task EditTags(string inputType, string fileLocation, string manualTags, bool allowAppendTags)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageTags);

        // Any inputType that does not parse as a source type, null included, is treated as Manual.
        if (!Enum.TryParse(inputType, out TagCombinationListSourceType tagCombinationListSourceType))
        {
            tagCombinationListSourceType = TagCombinationListSourceType.Manual;
        }

        // Only non-manual sources need the IsNotCloud policy; the Manual type skips this check.
        if (tagCombinationListSourceType != TagCombinationListSourceType.Manual && (await _authorizationService.AuthorizeAsync(User, "IsNotCloud")).Succeeded == false)
        {
            throw new InvalidOperationException($"Only manual tag type is supported.");
        }

        if (tagCombinationListSourceType == TagCombinationListSourceType.File)
        {
            // The subscription is made before the source is changed, so a check that finishes
            // during SetSourceSettingsAsync still sets the event.
            var fileUpdateCheckWaiter = new ManualResetEvent(false);

            // The wait after switching the source is capped at three seconds.
            using (_tagCombinationListFileUpdateCheckCompleteObservable.SafeSubscribe(_ => fileUpdateCheckWaiter.SafeSet()))
            {
                await _tagCombinationListService.SetSourceSettingsAsync(TagCombinationListSourceSettings.File(fileLocation), default);
                // Wait until the first file update check is complete
                await fileUpdateCheckWaiter.WaitOneAsync(TimeSpan.FromSeconds(3), default);
            }
        }
        else
        {
            await _tagCombinationListService.SetSourceSettingsAsync(TagCombinationListSourceSettings.Manual, default);
            // The typed text is parsed into tag combinations and saved only after the source has
            // been switched to Manual. Like the other calls here, it runs without request
            // cancellation.
            await _tagCombinationListService.SaveAsync(manualTags.ParseTagCombinationLists(), default);
        }

        // Runs after either branch, so the allow-append flag is written at global scope on every
        // save, whatever the tag source.
        using var updater = await _appSettings.GetUpdaterForGlobalScopeAsync(default);
        updater.SetAllowAppendTags(allowAppendTags);

        await updater.CommitAsync(default);
    }
}

/// <summary>
/// Response of the list GET; all fields stay at their defaults when no document exists.
/// </summary>
public class TagsHandler_Tags
{
    public bool AreTagsDefined { get; set; }
    public DateTime LastUpdate { get; set; }
    public string[] ManualTags { get; set; }
}

/// <summary>
/// Response of the editTags GET; ManualTags is filled only for the Manual source type.
/// </summary>
public class TagsHandler_EditTags
{
    public TagCombinationListSourceType SourceType { get; set; }
    public string FileLocation { get; set; }
    public string[] ManualTags { get; set; }
    public string TagCombinationListUrl { get; set; }
    public bool AllowAppendTags { get; set; }
}
