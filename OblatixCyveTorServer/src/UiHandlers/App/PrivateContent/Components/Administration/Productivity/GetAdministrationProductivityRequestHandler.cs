/*
 * Loads the data for the productivity administration screen. It first checks that the caller may
 * read productivity and category settings. It then reads the categories and the
 * automatic-assignment flag from one settings snapshot, and checks the web categorization service
 * only when that flag is on. It returns two category lists and any service error. The other
 * records turn shared assignment, assignee and productivity-type values into UI models through
 * static Create methods.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using JetBrains.Annotations;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;

[UiRequest(UiRequestAccess.Modify)]
public record GetAdministrationProductivityRequest : IRequest<GetAdministrationProductivityResponse>;

public record GetAdministrationProductivityResponse(
    IEnumerable<CategoryModel> CategoriesForSelection,
    IEnumerable<CategoryModel> CategoriesForEdit,
    bool AutomaticCategoryAssignmentEnabled,
    string? WebCatServiceError);

public class GetAdministrationProductivityRequestHandler(
    GlobalAppSettings appSettings,
    TranslationCache translationCache,
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    IMultitenancySettings multitenancySettings,
    WebCatServiceChecker webCatApiKeyChecker)
    : IRequestHandler<GetAdministrationProductivityRequest, GetAdministrationProductivityResponse>
{
    public async Task<GetAdministrationProductivityResponse> Handle(GetAdministrationProductivityRequest request,
        CancellationToken cancellationToken)
    {
        // Done first, so the check comes before any settings are read.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ReadProductivityAndCategoriesSettings);

        // All later reads in this method come from this one snapshot, so the categories and the
        // automatic flag share the same settings scope.
        var appSettingsSnapshot = multitenancySettings.Enabled
            ? appSettings.GetSnapshot()
            : appSettings.GetSnapshotForGlobalScope();
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken)
            .ConfigureAwait(false);
        // ToArray is needed because the sequence is enumerated twice below: once to sort and once
        // to filter.
        var categoriesForSelection = appSettingsSnapshot.GetCategories(translation)
            .Select(CategoryModel.Create).ToArray();
        var automaticCategoryAssignmentEnabled = appSettingsSnapshot.GetAutomaticCategoriesEnabled();
        string? webCatServiceError = null;
        // When automatic assignment is off, the check is skipped and the error stays null. A null
        // error alone therefore does not show that the service was checked.
        if (automaticCategoryAssignmentEnabled)
        {
            webCatServiceError = await webCatApiKeyChecker.CheckAsync(cancellationToken).ConfigureAwait(false);
        }

        // Puts Ignore last, then sorts by name; for example, B, Ignore, A becomes A, B, Ignore.
        // The query runs only when it is enumerated.
        var categoriesForEdit = categoriesForSelection
            .OrderBy(c => c.Id == CategoryIds.Ignore ? 1 : 0)
            .ThenBy(c => c.Name);

        var categories = new List<CategoryModel>();
        // Keeps the original order but leaves out the Ignore category.
        categories.AddRange(categoriesForSelection.Where(c => c.Id != CategoryIds.Ignore));

        return new(categoriesForEdit, categories, automaticCategoryAssignmentEnabled, webCatServiceError);
    }
}

public record GroupAssignmentModel(
    AssigneeModel Assignee,
    [CanBeNull] ProductivityTypeModel? ProductivityType,
    [CanBeNull] int? CategoryId)
{
    /// <summary>
    /// The assignee comes from the assignment's key; the productivity type and category id come
    /// from its value.
    /// </summary>
    public static GroupAssignmentModel Create(Assignment assignment) =>
        new(AssigneeModel.Create(assignment.Key.Assignee), assignment.Value.ProductivityType.ToProductivityTypeModel(), assignment.Value.CategoryId);
}

public record AssigneeModel(AssigneeTypeModel Type, int Id)
{
    /// <summary>
    /// A null assignee gives null instead of a model.
    /// </summary>
    public static AssigneeModel? Create(Assignee? assignee) => 
        assignee is not null ? new(assignee.Type.ToAssigneeTypeModel(), assignee.Id) : null;

    /// <summary>
    /// Turns the model back into a shared Assignee, the reverse of Create.
    /// </summary>
    public Assignee CreateAssignee() => new(Type.ToAssigneeType(), Id);
}

public record ProductivityTypeNameModels(ProductivityTypeModel ProductivityType, string Name)
{
    public static ProductivityTypeNameModels Create(ProductivityTypeName productivity) => 
        new(productivity.ProductivityType.ToProductivityTypeModel(), productivity.Name);
}
