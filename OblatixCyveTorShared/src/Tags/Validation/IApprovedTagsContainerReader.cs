namespace Oblatix.CyveTor.Shared.Tags.Validation;

public interface IApprovedTagsContainerReader
{
    /// <summary>
    /// The validator for the user's tags (the current user's without one).
    /// </summary>
    Task<ApprovedTagsContainer> GetAsync(int? userId, CancellationToken cancellationToken);
}
