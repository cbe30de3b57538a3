/*
 * Keeps an in-memory snapshot of which operations each member may perform on which resources. The
 * snapshot is built from server role memberships plus a configurable default server role, with
 * separate results for archived and non-archived members. RefreshIfStaleAsync rebuilds the whole
 * snapshot under an async lock once it is older than a caller-given age. The two Get methods read
 * whatever snapshot was last built and fall back to the default role when a member has no entry.
 * Settings or membership notifications only mark the snapshot stale, and the next refresh rebuilds
 * it.
 */
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Security;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Oblatix.CyveTor.Shared.AsyncHelpers;

namespace Oblatix.CyveTor.Server.Security
{
    public class AuthorizerCache : IDisposable, ICacheThingsAsync
    {
        private readonly ServerRoleDatabase _serverRoleDatabase;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly IObservable<ServerRoleMembersUpdated> _serverRoleMembersUpdatedObservable;

        private readonly AsyncLock _refreshLock = new();

        /// <summary>
        /// Each member has two entries, one per archived flag, each mapping a resource key to the
        /// union of operations from every role the member holds on it.
        /// </summary>
        private Dictionary<(int MemberId, bool IsMemberArchived), IReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>>>? _authorizedOperationsByMemberId;
        private Dictionary<(int MemberId, bool IsMemberArchived, ResourceTypeOperation ResourceTypeOperation), string[]>? _authorizedResourceIds;
        /// <summary>
        /// Built from the default role alone and keyed only by the archived flag, so every value
        /// holds just the Server resource id.
        /// </summary>
        private Dictionary<(bool IsMemberArchived, ResourceTypeOperation ResourceTypeOperation), string[]>? _defaultAuthorizedResourceIds;
        /// <summary>
        /// Started at the end of a completed rebuild; null means the snapshot must be rebuilt on
        /// the next refresh.
        /// </summary>
        private Stopwatch? _timeSinceLastFullUpdate;
        private IReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>>? _defaultAuthorizedOperations;
        private IReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>>? _defaultAuthorizedOperationsWhenMemberArchived;
        private IDisposable? _settingsChangedSubscription;
        private IDisposable? _serverRoleMembersUpdatedSubscription;
        /// <summary>
        /// Starts at zero, so the first settings notification carrying a different id invalidates
        /// the snapshot.
        /// </summary>
        private int _defaultRoleId;
        /// <summary>
        /// When false, the freshness checks below never pass, so every RefreshIfStaleAsync call
        /// rebuilds.
        /// </summary>
        private bool _cacheEnabled = true;

        public AuthorizerCache(ServerRoleDatabase serverRoleDatabase, GlobalAppSettings globalAppSettings,
            IObservable<ServerRoleMembersUpdated> serverRoleMembersUpdatedObservable)
        {
            _serverRoleDatabase = serverRoleDatabase;
            _globalAppSettings = globalAppSettings;
            _serverRoleMembersUpdatedObservable = serverRoleMembersUpdatedObservable;
        }

        public async Task RefreshIfStaleAsync(TimeSpan maxAge, CancellationToken cancellationToken = default)
        {
            // Lock-free fast path, for example with maxAge of five minutes and a rebuild two
            // minutes ago the call returns at once.
            if (_cacheEnabled && _timeSinceLastFullUpdate is { } && _timeSinceLastFullUpdate.Elapsed < maxAge)
            {
                return;
            }

            using var profiler = Profiler.Task("AuthorizerCache.RefreshIfStale");

            using var _ = await _refreshLock.LockAsync(cancellationToken).ConfigureAwait(false);

            // Checked again after taking the lock because a caller that held it may have just
            // rebuilt the snapshot.
            if (_cacheEnabled && _timeSinceLastFullUpdate is { } && _timeSinceLastFullUpdate.Elapsed < maxAge)
            {
                return;
            }

            // Subscribe to any observables the first time cache needs to get refreshed
            // so that cache isn't active if nobody uses it
            _settingsChangedSubscription ??= _globalAppSettings.Subscribe(OnSettingsChanged);
            _serverRoleMembersUpdatedSubscription ??= _serverRoleMembersUpdatedObservable.Subscribe(OnServerRoleMembersUpdated);

            // The default role is read from the current settings on every rebuild, not from
            // _defaultRoleId.
            var defaultServerRoleId = _globalAppSettings.GetSnapshot().GetPermissionsDefaultServerRoleId();
            var defaultServerRole = ServerRole.Get(defaultServerRoleId);

            var defaultAuthorizedOperationsPerm = defaultServerRole.Permissions.ToHashSet();

            _defaultAuthorizedOperations = new Dictionary<ResourceKey, IReadOnlySet<Operation>>
            {
                { ResourceKey.Server, defaultAuthorizedOperationsPerm },
            };

            var defaultAuthorizedOperationsPermWhenMemberArchived = defaultServerRole.PermissionsWhenMemberArchived.ToHashSet();

            _defaultAuthorizedOperationsWhenMemberArchived = new Dictionary<ResourceKey, IReadOnlySet<Operation>>
            {
                { ResourceKey.Server, defaultAuthorizedOperationsPermWhenMemberArchived },
            };

            _defaultAuthorizedResourceIds = defaultServerRole.Permissions
            .Select(p => new { Key = (false, new ResourceTypeOperation(ResourceKey.Server.Type, p)), Value = new[] { ResourceKey.Server.Id } })
            .Concat(defaultServerRole.PermissionsWhenMemberArchived.Select(p => new { Key = (true, new ResourceTypeOperation(ResourceKey.Server.Type, p)), Value = new[] { ResourceKey.Server.Id } }))
            .ToDictionary(x => x.Key, x => x.Value);

            var serverRoleMembers = await _serverRoleDatabase.GetServerRoleMembersAsync(cancellationToken).ConfigureAwait(false);

            var authorizedOperationsByMemberId = new Dictionary<(int MemberId, bool IsMemberArchived), Dictionary<ResourceKey, IReadOnlySet<Operation>>>();

            // Memberships are grouped by member and then by resource key, so a member holding two
            // roles on one collection gets the union of both roles' permissions for that key.
            foreach (var srm in serverRoleMembers.Select(srm => new { srm.MemberId, Role = ServerRole.Get(srm.ResourceRoleKey.RoleId), srm.ResourceRoleKey.ResourceKey }).GroupBy(srm => srm.MemberId)
                .Select(g => new { MemberId = g.Key, ResourceKeys = g.GroupBy(g1 => g1.ResourceKey) }))
            {
                var permsById = srm.ResourceKeys.ToDictionary(rk => rk.Key, rk => (IReadOnlySet<Operation>)rk.SelectMany(x => x.Role.Permissions).ToHashSet());
                authorizedOperationsByMemberId.Add((srm.MemberId, IsMemberArchived: false), permsById);

                var permsByIdWhenMemberArchived = srm.ResourceKeys.ToDictionary(rk => rk.Key, rk => (IReadOnlySet<Operation>)rk.SelectMany(x => x.Role.PermissionsWhenMemberArchived).ToHashSet());
                authorizedOperationsByMemberId.Add((srm.MemberId, IsMemberArchived: true), permsByIdWhenMemberArchived);
            }

            foreach (var kv in authorizedOperationsByMemberId)
            {
                var isMemberArchived = kv.Key.IsMemberArchived;
                // always set Server permissions to what has global role set
                var authorizedOperations = kv.Value.GetValueOrDefault(ResourceKey.Server)
                    ?? (isMemberArchived ? defaultAuthorizedOperationsPermWhenMemberArchived : defaultAuthorizedOperationsPerm);

                // all collections should contain Server resource
                if (kv.Value.Keys.Any(k => k.Type == ResourceType.Collection))
                {
                    // For example, a member whose only role is on a collection gets the default
                    // role's Server operations plus the RegularUser operations.
                    authorizedOperations = authorizedOperations.Concat(isMemberArchived ? ServerRole.RegularUser.PermissionsWhenMemberArchived : ServerRole.RegularUser.Permissions).ToHashSet();
                }
                // Only the inner dictionary is replaced, so the outer dictionary being enumerated
                // is not changed.
                kv.Value[ResourceKey.Server] = authorizedOperations;
            }

            _authorizedOperationsByMemberId = authorizedOperationsByMemberId.ToDictionary(kv => kv.Key, kv => (IReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>>)kv.Value);

            // A second index answers the reverse question, which resource ids each member may use
            // for a given resource type and operation, for both archived states.
            _authorizedResourceIds = GetGroupedOperations(serverRoleMembers, srm => ServerRole.Get(srm.ResourceRoleKey.RoleId).Permissions, false)
                .Concat(GetGroupedOperations(serverRoleMembers, srm => ServerRole.Get(srm.ResourceRoleKey.RoleId).PermissionsWhenMemberArchived, true)).ToDictionary(g => g.Item1, g => g.Item2);

            // Set last, so a cancelled or failed rebuild leaves the snapshot marked stale.
            _timeSinceLastFullUpdate = Stopwatch.StartNew();

            // free memory
            defaultAuthorizedOperationsPerm = null!;
            defaultAuthorizedOperationsPermWhenMemberArchived = null!;
        }

        public IReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>> GetAuthorizedOperations(int memberId, bool isMemberArchived)
        {
            // Before any refresh both maps are null, so the result is the empty dictionary.
            var res = _authorizedOperationsByMemberId?.GetValueOrDefault((memberId, isMemberArchived));
            if (res is null)
            {
                res = (isMemberArchived ? _defaultAuthorizedOperationsWhenMemberArchived : _defaultAuthorizedOperations)
                            ?? ReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>>.Empty;
            }
            return res;
        }

        public IReadOnlyDictionary<ResourceTypeOperation, IReadOnlySet<string>> GetAuthorizedResourceIds(int memberId, bool isMemberArchived)
        {
            // Scans every cached entry and unions the ids that share a resource type and
            // operation.
            var result = _authorizedResourceIds?.Where(kv => kv.Key.Item1 == memberId && kv.Key.Item2 == isMemberArchived).GroupBy(kv => kv.Key.Item3)
                    .ToDictionary(g => g.Key, g => (IReadOnlySet<string>)g.SelectMany(o => o.Value).ToHashSet()) ?? [];

            // Default ids are added only for type-operation pairs the member has no explicit grant
            // for, so an explicit Server grant replaces rather than extends the default one.
            _defaultAuthorizedResourceIds?.Where(kv => kv.Key.IsMemberArchived == isMemberArchived && !result.ContainsKey(kv.Key.ResourceTypeOperation))
                .Each(kv => result.Add(kv.Key.ResourceTypeOperation, kv.Value.ToHashSet()));

            return result;
        }

        public void Dispose()
        {
            // Subscriptions are null if no refresh has ever run.
            _settingsChangedSubscription?.Dispose();
            _serverRoleMembersUpdatedSubscription?.Dispose();
            _refreshLock.Dispose();
        }

        public async Task EnableCacheAsync(bool enabled, CancellationToken cancellationToken)
        {
            // Taken so that a toggle never interleaves with a rebuild in progress.
            using var _ = await _refreshLock.LockAsync(cancellationToken).ConfigureAwait(false);

            _cacheEnabled = enabled;

            // Member maps are emptied and the timestamp is cleared, while the default role data is
            // kept, so lookups fall back to defaults until the next refresh.
            _authorizedOperationsByMemberId = [];
            _authorizedResourceIds = [];
            _timeSinceLastFullUpdate = null;
        }

        private IEnumerable<((int MemberId, bool IsMemberArchived, ResourceTypeOperation ResourceTypeOperation), string[])> GetGroupedOperations(ServerRoleMember[] serverRoleMembers,
            Func<ServerRoleMember, Operation[]> getPermissions, bool isMemberArchived)
        {
            // Example: member 7 holding roles on collections A and B that both grant Read yields
            // key (7, flag, Collection+Read) with ids [A, B]; Distinct drops ids repeated through
            // several roles.
            return serverRoleMembers.SelectMany(getPermissions, (srm, o) => new { srm, o })
                .GroupBy(x => (x.srm.MemberId, isMemberArchived, new ResourceTypeOperation(x.srm.ResourceRoleKey.ResourceKey.Type, x.o)))
                .Select(g => (g.Key, g.Select(gi => gi.srm.ResourceRoleKey.ResourceKey.Id).Distinct().ToArray()));
        }

        private void OnSettingsChanged(IGlobalAppSettingsSnapshot snapshot)
        {
            var defaultRoleId = snapshot.GetPermissionsDefaultServerRoleId();
            // Only a change in the default role id matters here; other setting changes leave the
            // snapshot alone.
            if (_defaultRoleId != defaultRoleId)
            {
                _defaultRoleId = defaultRoleId;
                // Fire-and-forget, so the notification callback does not wait for the refresh
                // lock.
                InvalidateCacheAsync().Forget();
            }
        }

        private void OnServerRoleMembersUpdated(ServerRoleMembersUpdated subject)
        {
            // Any membership change marks the whole snapshot stale rather than patching single
            // members.
            InvalidateCacheAsync().Forget();
        }

        private async Task InvalidateCacheAsync()
        {
            using var _ = await _refreshLock.LockAsync().ConfigureAwait(false);

            // The old snapshot is still served until the next RefreshIfStaleAsync, and because
            // this waits for the lock, a rebuild that was already running cannot mark the snapshot
            // fresh after this runs.
            _timeSinceLastFullUpdate = null;
        }
    }
}
