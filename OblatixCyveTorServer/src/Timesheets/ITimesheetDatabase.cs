/*
 * A storage contract for saved timesheets: list, save and delete, each by owner. TimesheetDatabase
 * implements it over document storage.
 */
namespace Oblatix.CyveTor.Shared.Timesheets;

/// <summary>
/// The users' saved timesheets.
/// </summary>
public interface ITimesheetDatabase
{
    Task<Timesheet[]> GetAllByOwnerIdAsync(int ownerId, CancellationToken cancellationToken);

    Task<Timesheet> SaveAsync(Timesheet timesheet, CancellationToken cancellationToken);

    Task DeleteAsync(int timesheetId, int ownerId, CancellationToken cancellationToken);
}
