/*
 * Manages users' leave-of-absence records: it reads and filters them, enriches them with user,
 * leave type, working-day amount and allowed operations, and creates, updates, approves, denies
 * and deletes them. Create, update and the approval-workflow operations first compute the
 * operations the current user may perform on a leave and throw if the requested one is missing;
 * force and bulk deletes instead require the ManageUsers permission. Writes for one leave user are
 * serialized by a keyed async lock on that user's id; inside it the leave is re-read, its
 * timestamp compared for optimistic concurrency, and overlapping leave for the same user rejected.
 * Whether approval is required, read from the global settings snapshot, drives the approver rules
 * and the initial status. Notifications are sent only after the lock has been released.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public class LeaveService
{
  private readonly LeaveDatabase _leaveDatabase;
  private readonly LeaveTypeDatabase _leaveTypeDatabase;
  private readonly IUserAccessor _userAccessor;
  private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
  private readonly GlobalAppSettings _globalAppSettings;
  private readonly LeaveNotificationSender _leaveNotificationSender;
  private readonly IUserDatabase _userDatabase;
  private readonly AuthorizationReader _authorizationReader;
  private readonly TranslationCache _translationCache;
  private readonly RangeServiceProvider _rangeServiceProvider;
  private readonly TeamDatabase _teamDatabase;
  private readonly VisibleUsersChecker _visibleUsersChecker;
  private readonly LeaveApproverReader _leaveApproverReader;
  /// <summary>
  /// Keyed lock whose key is the leave owner's user id as a string. CreateAsync and
  /// LockLeaveForUpdateAsync use the same key, so the overlap check and save for one user cannot
  /// interleave with another change for that user.
  /// </summary>
  private readonly AsyncLockWithKey _updateLockWithKey = new(true);

  public LeaveService(
    LeaveDatabase leaveDatabase,
    LeaveTypeDatabase leaveTypeDatabase,
    IUserAccessor userAccessor,
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    GlobalAppSettings globalAppSettings,
    LeaveNotificationSender leaveNotificationSender,
    IUserDatabase userDatabase,
    AuthorizationReader authorizationReader,
    TranslationCache translationCache,
    RangeServiceProvider rangeServiceProvider,
    TeamDatabase teamDatabase,
    VisibleUsersChecker visibleUsersChecker,
    LeaveApproverReader leaveApproverReader)
  {
    _leaveDatabase = leaveDatabase;
    _leaveTypeDatabase = leaveTypeDatabase;
    _userAccessor = userAccessor;
    _authorizationTokenAccessor = authorizationTokenAccessor;
    _globalAppSettings = globalAppSettings;
    _leaveNotificationSender = leaveNotificationSender;
    _userDatabase = userDatabase;
    _authorizationReader = authorizationReader;
    _translationCache = translationCache;
    _rangeServiceProvider = rangeServiceProvider;
    _teamDatabase = teamDatabase;
    _visibleUsersChecker = visibleUsersChecker;
    _leaveApproverReader = leaveApproverReader;
  }

  /// <summary>
  /// Returns null when no leave has this id; LockLeaveForUpdateAsync relies on that to report a
  /// missing leave.
  /// </summary>
  public async Task<Leave?> GetAsync(int leaveId, CancellationToken cancellationToken = default)
  {
    return await _leaveDatabase.GetAsync(leaveId, cancellationToken).ConfigureAwait(false);
  }

  public async Task<Leave[]> GetAllAsync(CancellationToken cancellationToken = default)
  {
    return await _leaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
  }

  /// <summary>
  /// Loads every leave and filters in memory. A null UserIds matches all users, but an empty array
  /// matches none. Both date comparisons are inclusive, so a leave ending exactly on query.From
  /// still matches.
  /// </summary>
  public async Task<Leave[]> GetAsync(LeaveQuery query, CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(GetAsync)}(LeaveQuery)");
    var leaves = await _leaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
    return leaves
      .Where(l =>
        (query.UserIds == null || query.UserIds.Contains(l.UserId)) &&
        query.From <= l.To &&
        query.To >= l.From)
      .OnlyApproved(query.OnlyApproved, () => _globalAppSettings.GetSnapshot().GetLeaveApprovalRequired())
      .ToArray();
  }

  /// <summary>
  /// Uses the user of the current request as the leave owner.
  /// </summary>
  public async Task<LeaveWithUser[]> GetWithUserAsync(int year, bool approvedOnly, CancellationToken cancellationToken = default)
  {
    return await GetWithUserAsync(year, _userAccessor.User.UserId, approvedOnly, cancellationToken);
  }

  /// <summary>
  /// The user's leave in the year (0: the current one), with its user, type, working days and
  /// allowed operations.
  /// </summary>
  public async Task<LeaveWithUser[]> GetWithUserAsync(int year, int userId, bool approvedOnly, CancellationToken cancellationToken = default)
  {
    // Year 0 means the current UTC year. The range runs from 1 January to 31 December inclusive,
    // so leave crossing a year boundary is returned in full.
    year = year == 0 ? DateTime.UtcNow.Year : year;
    return await GetWithUserAsync(new LeaveQuery([userId], new DateOnly(year, 1, 1), new DateOnly(year, 12, 31), approvedOnly), cancellationToken).ConfigureAwait(false);
  }

  public async Task<LeaveWithUser[]> GetWithUserAsync(LeaveQuery query, CancellationToken cancellationToken = default)
  {
    return await GetWithUserAsync(await GetAsync(query, cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
  }

  /// <summary>
  /// Builds id lookups for users and leave types once for the whole batch. The indexers below throw
  /// KeyNotFoundException if a leave refers to a user or type that is not loaded, and ToDictionary
  /// throws on duplicate ids.
  /// </summary>
  public async Task<LeaveWithUser[]> GetWithUserAsync(Leave[] leaves, CancellationToken cancellationToken = default)
  {
    var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
    var userById = users.ToDictionary(u => u.UserId);
    var leaveTypes = await _leaveTypeDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
    var leaveTypeById = leaveTypes.ToDictionary(lt => lt.Id);
    var translation = await _translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
    var rangeService = _rangeServiceProvider.Create();

    var allowedOperationsByLeaveId = await GetAllowedOperationsByLeaveIdAsync(leaves, cancellationToken);

    return leaves
      .Select(leave => LeaveWithUser.Create(
        leave,
        userById[leave.UserId],
        leaveTypeById[leave.LeaveTypeId],
        rangeService.GetWorkDays(leave.From, leave.To).Length * leave.DayFractionType.ToDayFractionValue(),
        allowedOperationsByLeaveId[leave.Id].ToArray(),
        translation)
      )
      .ToArray();
  }

  public async Task<LeaveWithUserAndApprover> GetWithUserAndApproverAsync(
    Leave leave,
    CancellationToken cancellationToken = default)
  {
    var leaveWithUsers = await GetWithUserAsync([leave], cancellationToken).ConfigureAwait(false);
    // Exactly one leave goes in, so Single yields its enriched form.
    var leaveWithUser = leaveWithUsers.Single();

    if (leave.ApproverId == null)
    {
      return new LeaveWithUserAndApprover(leaveWithUser, null, null);
    }

    // The approver id is returned only if that user still exists and is currently among the
    // owner's valid approvers. The display name is returned whenever the user exists, even when
    // the id is dropped.
    var approver = await _userDatabase.GetUserAsync(leave.ApproverId.Value, cancellationToken).ConfigureAwait(false);
    var validApproverIds = new HashSet<int>(await _leaveApproverReader
      .GetApproversForUserAsync(leave.UserId, cancellationToken)
      .Select(a => a.UserId)
      .ToHashSetAsync(null, cancellationToken)
      .ConfigureAwait(false));

    return new LeaveWithUserAndApprover(
      leaveWithUser,
      approver != null && validApproverIds.Contains(approver.UserId) ? leave.ApproverId : null,
      approver?.DisplayName);
  }

  public async Task<Leave[]> GetAnnualLeavesAsync(LeaveQuery query, CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(GetAnnualLeavesAsync)}");

    var annualLeaveType = await _leaveTypeDatabase.GetAnnualLeaveType(cancellationToken).ConfigureAwait(false);

    var leaves = await GetAsync(query, cancellationToken).ConfigureAwait(false);

    // Narrows the general query result to the single annual leave type.
    return leaves
      .Where(l => l.LeaveTypeId == annualLeaveType.Id)
      .ToArray();
  }

  public async Task<bool> CanCurrentUserSkipApproval()
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(CanCurrentUserSkipApproval)}");

    var snapshot = _globalAppSettings.GetSnapshot();
    // When approval is switched off, everyone may skip it.
    if (!snapshot.GetLeaveApprovalRequired())
    {
      return true;
    }

    // Checks, for the current user's own id as target, whether the user may edit leave requests.
    var isHrManager = await _authorizationReader.IsAuthorizedAsync(
      _authorizationTokenAccessor.Token, _userAccessor.User.UserId, Operation.EditLeaveOfAbsenceRequests
    ).ConfigureAwait(false);

    // This check uses only the token and no target user. The result is true only when the targeted
    // check passes and either this token-wide check or the team-content-editor setting allows it.
    var isSystemAdmin = _authorizationTokenAccessor.Token.IsAuthorized(Operation.EditLeaveOfAbsenceRequests);
    var teamContentEditorCanSkipApproval = snapshot.GetTeamContentEditorCanSkipApproval();

    return isHrManager && (isSystemAdmin || teamContentEditorCanSkipApproval);
  }

  public async Task<Leave?> CreateAsync(
    int leaveUserId,
    DateOnly from,
    DateOnly to,
    int typeId,
    DayFractionType dayFractionType,
    int? approverId,
    CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(CreateAsync)}");

    var isLeaveApprovalRequired = _globalAppSettings.GetSnapshot().GetLeaveApprovalRequired();
    if (isLeaveApprovalRequired)
    {
      // With approval required and no approver given, the current user becomes the approver.
      approverId ??= _userAccessor.User.UserId;
    }
    else
    {
      if (approverId != null)
      {
        throw new InvalidOperationException("Approver is not allowed when leave approval is not required");
      }
    }

    // Creating leave whose approver is its own owner counts as self-approval and needs the skip
    // right.
    var isApprover = approverId == leaveUserId;
    if (isApprover && !await CanCurrentUserSkipApproval())
    {
      throw new SecurityException("Current user is not allowed to approve their own leave.");
    }

    if (to < from)
    {
      throw new ArgumentException("From date is bigger than To date");
    }

    // Leave is null here, so the allowed operations are computed for a leave that does not yet
    // exist, with no approval status.
    await AssertOperationAllowedAsync(null, leaveUserId, LeaveOperation.Create, cancellationToken).ConfigureAwait(false);
    await CheckApproverAsync(leaveUserId, approverId, cancellationToken).ConfigureAwait(false);

    var leave = Leave.CreateNew(
      leaveUserId,
      typeId,
      from, to,
      !isLeaveApprovalRequired ? LeaveApprovalStatus.NotRequired :
        _userAccessor.User.UserId == approverId ? LeaveApprovalStatus.Approved : LeaveApprovalStatus.PendingApproval,
      dayFractionType,
      approverId);

    Leave? savedLeave;
    using (await _updateLockWithKey.LockAsync(leaveUserId.ToString(), cancellationToken))
    {
      // The overlap check runs inside the lock, so two concurrent creates for the same user cannot
      // both pass it. Overlap is reported by returning null instead of throwing.
      var existingLeaveForDays = await LeaveForDaysExists(leave, cancellationToken).ConfigureAwait(false);
      if (existingLeaveForDays)
      {
        return null;
      }

      savedLeave = await _leaveDatabase.SaveAsync(leave, cancellationToken).ConfigureAwait(false);
    }

    await _leaveNotificationSender.SendLeaveCreatedNotificationsAsync(
      leave, _userAccessor.User.UserId, cancellationToken).ConfigureAwait(false);

    return savedLeave;
  }

  public async Task<Leave?> UpdateAsync(
    int leaveId,
    DateOnly from,
    DateOnly to,
    int typeId,
    DayFractionType dayFractionType,
    RandomSequence? timestamp,
    CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(UpdateAsync)}");

    // The date order is validated before any lookup or lock is taken.
    if (to < from)
    {
      throw new ArgumentException("From date is bigger than To date");
    }

    Leave leaveBefore;
    Leave? leaveAfter;
    // A null timestamp skips the concurrency comparison. The lock is held until the save below has
    // finished.
    using (var leaveLock = await LockLeaveForUpdateAsync(
      leaveId, timestamp, LeaveOperation.Update, cancellationToken).ConfigureAwait(false))
    {
      leaveBefore = leaveLock.Leave;

      // The copy keeps the id, owner, approval status and approver, so an update does not reset an
      // approval.
      var updatedLeave = leaveBefore with
      {
        From = from,
        To = to,
        LeaveTypeId = typeId,
        DayFractionType = dayFractionType
      };

      // The leave's own stored row is excluded by id, so only other leave for the owner counts as
      // a collision.
      var existingLeaveForDays = await LeaveForDaysExists(updatedLeave, cancellationToken).ConfigureAwait(false);
      if (existingLeaveForDays)
      {
        return null;
      }

      // The save ignores the caller's token, so a cancellation arriving after the checks passed
      // does not abort it.
      leaveAfter = await _leaveDatabase.SaveAsync(updatedLeave, CancellationToken.None).ConfigureAwait(false);
    }

    await _leaveNotificationSender.SendLeaveUpdatedNotificationsAsync(
      leaveBefore, leaveAfter, _userAccessor.User.UserId, cancellationToken).ConfigureAwait(false);

    return leaveAfter;
  }

  public async Task<Leave?> RequestDelete(
    int leaveId,
    int approverId,
    RandomSequence timestamp,
    CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(RequestDelete)}");

    // Moves the leave to DeleteRequested and sets the chosen approver. That approver is validated
    // unless it is the current user.
    var leave = await ExecuteLeaveOperationAsync(
      leaveId, timestamp, LeaveOperation.RequestDelete,
      newApprovalStatus: LeaveApprovalStatus.DeleteRequested,
      newApproverId: approverId,
      cancellationToken).ConfigureAwait(false);

    await _leaveNotificationSender.SendLeaveDeleteRequestedNotificationsAsync(leave, cancellationToken).ConfigureAwait(false);

    return leave;
  }

  public async Task<Leave?> CancelDeleteRequest(
    int leaveId,
    RandomSequence timestamp,
    CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(CancelDeleteRequest)}");

    // Restores Approved. A null new approver keeps the approver already stored on the leave.
    return await ExecuteLeaveOperationAsync(
      leaveId, timestamp, LeaveOperation.CancelDelete,
      newApprovalStatus: LeaveApprovalStatus.Approved,
      newApproverId: null,
      cancellationToken).ConfigureAwait(false);
  }

  public async Task ApproveAsync(
    int leaveId,
    RandomSequence timestamp,
    CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(ApproveAsync)}");

    // Records the current user as the approver.
    var leave = await ExecuteLeaveOperationAsync(
      leaveId, timestamp, LeaveOperation.Approve,
      newApprovalStatus: LeaveApprovalStatus.Approved,
      newApproverId: _userAccessor.User.UserId,
      cancellationToken).ConfigureAwait(false);

    await _leaveNotificationSender.SendLeaveApprovedNotificationsAsync(leave, cancellationToken).ConfigureAwait(false);
  }

  public async Task DenyAsync(
    int leaveId,
    string approverNotes,
    RandomSequence timestamp,
    CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(DenyAsync)}");

    // A null new status makes ExecuteLeaveOperationAsync delete the record, so a denied request is
    // removed. The notification gets the leave as it was before deletion.
    var leave = await ExecuteLeaveOperationAsync(
      leaveId, timestamp, LeaveOperation.Deny,
      newApprovalStatus: null,
      newApproverId: null,
      cancellationToken).ConfigureAwait(false);

    await _leaveNotificationSender.SendLeaveDeclinedNotificationsAsync(leave, approverNotes, cancellationToken).ConfigureAwait(false);
  }

  public async Task DenyDeleteAsync(
    int leaveId,
    string approverNotes,
    RandomSequence timestamp,
    CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(DenyDeleteAsync)}");

    // Returns the leave to Approved and records the current user as approver.
    var leave = await ExecuteLeaveOperationAsync(
      leaveId, timestamp, LeaveOperation.DenyDelete,
      newApprovalStatus: LeaveApprovalStatus.Approved,
      newApproverId: _userAccessor.User.UserId,
      cancellationToken).ConfigureAwait(false);

    await _leaveNotificationSender.SendLeaveDeleteDeniedNotificationsAsync(leave, approverNotes, cancellationToken).ConfigureAwait(false);
  }

  public async Task ApproveDeleteAsync(
    int leaveId, RandomSequence timestamp,
    CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(ApproveDeleteAsync)}");

    // Approving a delete request removes the record.
    var leave = await ExecuteLeaveOperationAsync(
      leaveId, timestamp, LeaveOperation.ApproveDelete,
      newApprovalStatus: null,
      newApproverId: null,
      cancellationToken).ConfigureAwait(false);

    await _leaveNotificationSender.SendLeaveDeleteApprovedNotificationsAsync(leave, cancellationToken).ConfigureAwait(false);
  }

  public async Task DeleteAsync(int leaveId, CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(DeleteAsync)}");

    // There is no timestamp, so the concurrency check is skipped; the allowed-operation check for
    // Delete still applies.
    await ExecuteLeaveOperationAsync(leaveId, null, LeaveOperation.Delete, null, null, cancellationToken).ConfigureAwait(false);
  }

  public async Task ForceDeleteAsync(
    int leaveId,
    CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(ForceDeleteAsync)}");

    // Takes no leave lock and does no allowed-operation check; only the ManageUsers permission
    // gates it.
    _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);
    await _leaveDatabase.DeleteAsync(leaveId, cancellationToken);
  }

  public async Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(DeleteAllForUserAsync)}");

    _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);

    var allLeaves = await _leaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
    var leaveIdsToDelete = allLeaves
      .Where(l => userId == l.UserId)
      .Select(l => l.Id)
      .ToArray();

    // Each delete is a separate call. If one throws, the deletes issued before it remain.
    foreach (var leaveId in leaveIdsToDelete)
    {
      await _leaveDatabase.DeleteAsync(leaveId, cancellationToken).ConfigureAwait(false);
    }
  }

  public async Task<IReadOnlySet<LeaveOperation>> GetAllowedOperationsAsync(Leave leave, CancellationToken cancellationToken = default)
  {
    return await GetAllowedOperationsAsync(leave, leave.UserId, cancellationToken).ConfigureAwait(false);
  }

  /// <summary>
  /// Loads only the distinct owners of the given leaves. It then asks once which of them the
  /// current user may edit leave for, instead of authorizing each leave separately.
  /// </summary>
  public async Task<IReadOnlyDictionary<int, IReadOnlySet<LeaveOperation>>> GetAllowedOperationsByLeaveIdAsync(
    IReadOnlyList<Leave> leaves,
    CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(GetAllowedOperationsByLeaveIdAsync)}");

    var snapshot = _globalAppSettings.GetSnapshot();
    var approvalRequired = snapshot.GetLeaveApprovalRequired();

    var users = await _userDatabase.GetAsync(
      UserDatabaseQuery.All.WithUserIds(leaves.Select(l => l.UserId).Distinct().ToArray()),
      cancellationToken).ConfigureAwait(false);

    var visibleUsers = await _authorizationReader.GetTargetUsersForOperationAsync(
      AuthorizationUser.Create(_userAccessor.User),
      Operation.EditLeaveOfAbsenceRequests,
      users,
      cancellationToken).ConfigureAwait(false);

    var editLeaveUserIds = visibleUsers.Select(u => u.UserId).ToHashSet();
    var allowedOperationsByLeaveId = new Dictionary<int, IReadOnlySet<LeaveOperation>>();

    foreach (var leave in leaves)
    {
      // Dictionary.Add throws if two leaves share an id. The skip-approval result does not depend
      // on the leave but is awaited on each iteration.
      allowedOperationsByLeaveId.Add(leave.Id, AllowedLeaveOperations.Get(
        _userAccessor.User.UserId,
        leave.UserId,
        snapshot.GetUsersCanSeeOtherUsersLeaves(),
        leave.ApprovalStatus,
        editLeaveUserIds.Contains(leave.UserId),
        await CanCurrentUserSkipApproval().ConfigureAwait(false),
        approvalRequired));
    }

    return allowedOperationsByLeaveId;
  }

  public async Task<LeaveQuery> CreateLeaveQueryAsync(
    int? teamId,
    string[]? userIds,
    int currentUserId,
    DateOnly from,
    DateOnly to,
    GroupByUnit groupByUnit,
    CancellationToken cancellationToken)
  {
    // The first matching case wins: a team, then the single entry "0" meaning the current user,
    // then explicit ids, then everyone.
    var userIdsList = Array.Empty<int>();
    if (teamId.HasValue)
    {
      var team = await _teamDatabase.GetAsync(teamId.Value, cancellationToken).ConfigureAwait(false);
      team.MustNotBeNull();
      // A team with no members yields an empty, non-null id list, which matches no leave in
      // GetAsync.
      userIdsList = team.Members.Select(x => x.UserId).ToArray();
    }
    else if (userIds is ["0"])
    {
      userIdsList = [currentUserId];
    }
    else if (userIds is { Length: > 0 })
    {
      // An entry containing ";" uses the part before the first ";", so "42;x" becomes 42. A
      // non-numeric part makes int.Parse throw FormatException.
      userIdsList = userIds.Select(x => x.Contains(";") ? int.Parse(x.Split(";").First()) : int.Parse(x)).ToArray();
    }
    else if (userIds is null or { Length: 0 })
    {
      if (groupByUnit == GroupByUnit.Team)
      {
        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Grouping by team limits "everyone" to users who belong to at least one team, with each
        // user counted once.
        userIdsList = teams.SelectMany(x => x.Members).Select(x => x.UserId).Distinct().ToArray();
      }
      else
      {
        var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        userIdsList = users.Select(x => x.UserId).ToArray();
      }
    }

    var usersCanSeeOtherUsersLeaves = _globalAppSettings.GetSnapshot().GetUsersCanSeeOtherUsersLeaves();
    // When users may see each other's leave, the ids are used unfiltered. Otherwise they are cut
    // down to the users visible to the current user.
    if (usersCanSeeOtherUsersLeaves)
    {
      return new LeaveQuery(userIdsList, from, to);
    }

    var visibleUsers = await _visibleUsersChecker.GetUsersVisibleToCurrentUserAsync(userIdsList)
      .ConfigureAwait(false);
    var ids = visibleUsers.Select(u => u.UserId).ToArray();
    return new LeaveQuery(ids, from, to);
  }

  private async Task<Leave> ExecuteLeaveOperationAsync(
    int leaveId,
    RandomSequence? timestamp,
    LeaveOperation operation,
    LeaveApprovalStatus? newApprovalStatus,
    int? newApproverId,
    CancellationToken cancellationToken)
  {
    // The using declaration keeps the owner's lock until the save or delete below has completed.
    using var leaveLock = await LockLeaveForUpdateAsync(leaveId, timestamp, operation, cancellationToken).ConfigureAwait(false);
    // A new approver other than the current user must pass CheckApproverAsync. Null or the current
    // user's own id skips that check.
    if (newApproverId.HasValue && newApproverId != _userAccessor.User.UserId)
    {
      await CheckApproverAsync(leaveLock.Leave.UserId, newApproverId, cancellationToken).ConfigureAwait(false);
    }

    // A null status means the operation ends the leave, so the record is deleted. The pre-delete
    // snapshot is returned for the notifications.
    if (newApprovalStatus == null)
    {
      await _leaveDatabase.DeleteAsync(leaveId, cancellationToken).ConfigureAwait(false);
      return leaveLock.Leave;
    }

    // A null approver keeps the stored one, for example when a delete request is cancelled.
    return await _leaveDatabase.SaveAsync(leaveLock.Leave with
    {
      ApproverId = newApproverId ?? leaveLock.Leave.ApproverId,
      ApprovalStatus = newApprovalStatus.Value,
    }, cancellationToken).ConfigureAwait(false);
  }

  private async Task CheckApproverAsync(
    int leaveUserId,
    int? approverId,
    CancellationToken cancellationToken)
  {
    // When approval is off, an approver must not be given. When it is on, one is required.
    var isApprovalRequired = _globalAppSettings.GetSnapshot().GetLeaveApprovalRequired();
    if (!isApprovalRequired)
    {
      if (approverId != null)
      {
        throw new InvalidOperationException("Approver is not allowed when leave approval is not required");
      }

      return;
    }

    if (approverId == null)
    {
      throw new InvalidOperationException("Approver is required when leave approval is required");
    }

    // Archived users are excluded, so an archived approver is reported as not found.
    var approverQuery = UserDatabaseQuery.All.WithUserId(approverId.Value) with { IncludeArchived = false };
    var approver = (await _userDatabase.GetAsync(approverQuery, cancellationToken).ConfigureAwait(false)).SingleOrDefault();
    if (approver == null)
    {
      throw new InvalidOperationException($"User {approverQuery.UserIds.Single()} not found");
    }

    // Builds the approver's own authorization token. It then asserts that the approver, not the
    // current user, may edit leave requests of the leave owner.
    var approverToken = await _authorizationReader.CreateAuthorizationTokenAsync(
      AuthorizationUser.Create(approver), cancellationToken).ConfigureAwait(false);
    await _authorizationReader.AssertAuthorizedAsync(
      approverToken, leaveUserId, Operation.EditLeaveOfAbsenceRequests, cancellationToken
    ).ConfigureAwait(false);
  }

  private async Task<bool> LeaveForDaysExists(
    Leave leave, CancellationToken cancellationToken)
  {
    // Passing false includes leave in every approval status, so pending leave also blocks new
    // overlapping days.
    var leaves = await GetAsync(
      new LeaveQuery([leave.UserId], leave.From, leave.To, false),
      cancellationToken).ConfigureAwait(false);

    return leaves.Any(l => l.Id != leave.Id);
  }

  /// <summary>
  /// Pairs the leave read under the lock with the lock handle. Disposing it releases the owner's
  /// lock.
  /// </summary>
  private sealed class LeaveLock(Leave leave, IDisposable leaveLock) : IDisposable
  {
    public Leave Leave { get; } = leave;

    public void Dispose()
    {
      leaveLock.Dispose();
    }
  }

  private async Task<LeaveLock> LockLeaveForUpdateAsync(
    int leaveId, RandomSequence? timestamp, LeaveOperation leaveOperation, CancellationToken cancellationToken)
  {
    // Throws InvalidOperationException when the leave is missing. It throws DBConcurrencyException
    // when a timestamp is given and differs from the stored one.
    async Task<Leave> GetLeaveAndCheckTimestamp()
    {
      var leave = await GetAsync(leaveId, cancellationToken).ConfigureAwait(false);
      if (leave == null)
      {
        throw new InvalidOperationException($"Leave with id {leaveId} was not found");
      }

      if (timestamp != null && !leave.Timestamp.Equals(timestamp))
      {
        throw new DBConcurrencyException($"Leave with id {leave.Id} was already updated");
      }

      return leave;
    }

    if (!_userAccessor.HasValue)
    {
      throw new InvalidOperationException("Request user not set");
    }

    // The first read and the permission check happen before locking, because the lock key is the
    // owner's id and that is only known after reading the leave.
    var leave = await GetLeaveAndCheckTimestamp().ConfigureAwait(false);
    await AssertOperationAllowedAsync(leave, leaveOperation, cancellationToken);

    var leaveLock = await _updateLockWithKey.LockAsync(leave.UserId.ToString(), cancellationToken).ConfigureAwait(false);
    try
    {
      // The leave is read again under the lock, since another writer may have changed it while
      // this call waited.
      leave = await GetLeaveAndCheckTimestamp().ConfigureAwait(false);
      return new LeaveLock(leave, leaveLock);
    }
    catch
    {
      // Releases the lock if the second read throws, so a missing or changed leave does not leave
      // the owner locked.
      leaveLock.Dispose();
      throw;
    }
  }

  /// <summary>
  /// Takes the owner id from the leave itself.
  /// </summary>
  private async Task AssertOperationAllowedAsync(Leave? leave, LeaveOperation operation, CancellationToken cancellationToken)
  {
    await AssertOperationAllowedAsync(leave, leave.UserId, operation, cancellationToken).ConfigureAwait(false);
  }

  /// <summary>
  /// Leave may be null for creation. In that case the message shows an empty id and status.
  /// </summary>
  private async Task AssertOperationAllowedAsync(Leave? leave, int leaveUserId, LeaveOperation operation, CancellationToken cancellationToken)
  {
    var allowedOperations = await GetAllowedOperationsAsync(leave, leaveUserId, cancellationToken).ConfigureAwait(false);
    if (!allowedOperations.Contains(operation))
    {
      throw new InvalidOperationException(
        $"Operation {operation} is not allowed for leave {leave?.Id} with status {leave?.ApprovalStatus}. " +
        $"Leave user ID is {leaveUserId}, current user ID is {_userAccessor.User.UserId}.");
    }
  }

  private async Task<IReadOnlySet<LeaveOperation>> GetAllowedOperationsAsync(
    Leave? leave, int leaveUserId, CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task($"{nameof(LeaveService)}.{nameof(GetAllowedOperationsAsync)}");

    // When a leave is given, its owner must equal leaveUserId.
    leave?.UserId.MustBe(leaveUserId);
    var snapshot = _globalAppSettings.GetSnapshot();
    var approvalRequired = snapshot.GetLeaveApprovalRequired();

    // The allowed set combines: current and owner ids, the setting on seeing others' leave, the
    // leave's status (null for creation), edit permission over the owner, the skip-approval right
    // and the approval setting.
    return AllowedLeaveOperations.Get(
      _userAccessor.User.UserId,
      leaveUserId,
      snapshot.GetUsersCanSeeOtherUsersLeaves(),
      leave?.ApprovalStatus,
      (await _authorizationReader.IsAuthorizedAsync(_authorizationTokenAccessor.Token, leaveUserId, Operation.EditLeaveOfAbsenceRequests, cancellationToken).ConfigureAwait(false)),
      await CanCurrentUserSkipApproval().ConfigureAwait(false),
      approvalRequired);
  }
}
