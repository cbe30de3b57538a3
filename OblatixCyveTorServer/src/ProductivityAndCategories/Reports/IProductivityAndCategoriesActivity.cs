using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

/// <summary>
/// An application's activity (clock times of the server's time zone) in the productivity type or
/// category assigned to the application.
/// </summary>
public interface IProductivityAndCategoriesActivity
{
    IProductivityAndCategoriesGroup Group { get; }

    DateTime StartTime { get; }

    DateTime EndTime { get; }
}

public interface IProductivityAndCategoriesGroup
{
    int Id { get; }

    string Name { get; }

    string Color { get; }
}

/// <summary>
/// A kind of group: Create gives the group an assignment puts an application in, none for an
/// assignment that does not count.
/// </summary>
public interface IProductivityAndCategoriesGroup<TGroup> : IProductivityAndCategoriesGroup
    where TGroup : IProductivityAndCategoriesGroup<TGroup>
{
    static abstract TGroup? Create(AssignmentValue assignment, ITranslation translation, IGlobalAppSettingsSnapshot snapshot);
}
