/*
 * Drives the leave endpoints end to end through the shared test server, using signed-in HTTP
 * clients for an administrator, plain users and a team approver. The first test covers leave
 * types: adding, renaming, protecting the built-in one and deleting a type together with its
 * leave. The second runs a leave through the approval workflow and checks mails caught by a local
 * SMTP receiver, notifications and reports. Small helpers turn each leave into a compact
 * "status|operations" string so each assertion compares one value. Leave settings are global on
 * the shared server, so the approval test restores them in a finally block.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class LeaveTests(ServerFixture server)
{
    [Fact]
    public async Task LeaveTypesAreAddedRenamedAndDeletedWithTheirLeaveButAnnualLeaveStays()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        await server.CreateUserAsync("rosa", password: "Rosa-Pass-2468");
        using var rosaClient = await server.SignInAsync("rosa", "Rosa-Pass-2468");

        // A request without an id creates the type; its id is then found by name so the same
        // endpoint can rename it by passing that id.
        await ServerFixture.RequestAsync(admin, "EditLeaveType", new { typeName = "Training", color = "#00FF00" });
        var training = (await LeaveTypesAsync(admin)).Single(t => t!["name"]!.GetValue<string>() == "Training")!["id"]!.GetValue<int>();
        await ServerFixture.RequestAsync(admin, "EditLeaveType", new { id = training, typeName = "Course", color = "#00AA00" });
        // Type 1 is the built-in annual leave (the only type left at the end, and the one the
        // workflow test's mail names), so renaming or deleting it is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await ServerFixture.PostRequestAsync(admin, "EditLeaveType", new { id = 1, typeName = "Holiday", color = "#000000" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await ServerFixture.PostRequestAsync(admin, "DeleteLeaveType", new { id = 1 })).StatusCode);
        // Editing leave types needs administrator rights; a plain user gets 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await ServerFixture.PostRequestAsync(rosaClient, "EditLeaveType", new { typeName = "Rosa's", color = "#000000" })).StatusCode);

        // An empty timestamp marks a new leave; this one uses the type that is about to be
        // deleted.
        await ServerFixture.RequestAsync(rosaClient, "EditLeave", new { from = "2027-02-01", to = "2027-02-02", typeId = training, dayFractionType = "Entire", timestamp = "" });
        // The confirmation step reports how many leaves would go with the type; rosa's single
        // leave gives 1.
        Assert.Equal(1, (await ServerFixture.RequestAsync(admin, "ConfirmDeleteLeavesForLeaveType", new { id = training }))["leaveCount"]!.GetValue<int>());
        await ServerFixture.RequestAsync(admin, "DeleteLeaveType", new { id = training });
        Assert.Equal("Annual leave", (await LeaveTypesAsync(admin)).Single()!["name"]!.GetValue<string>());
        // Deleting the type also deleted rosa's leave, so her list for that year is empty.
        Assert.Empty((await ServerFixture.RequestAsync(rosaClient, "GetLeavesForCurrentUser", new { year = 2027 }))["leaves"]!.AsArray());

        await ServerFixture.RequestAsync(admin, "SaveUserCanSeeAllLeavesSetting", new { enabled = false });
        Assert.Equal(HttpStatusCode.Forbidden, (await ServerFixture.PostRequestAsync(rosaClient, "SaveUserCanSeeAllLeavesSetting", new { enabled = true })).StatusCode);
    }

    [Fact]
    public async Task LeaveIsApprovedOrDeclinedByTheTeamsEditorWithNoticesAndMailsAndItsStatusDecidesWhatEachMayDo()
    {
        using var receiver = new SmtpReceiver();
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        (await admin.PostAsync("ui-api/mailingSettings/postMailingSettings", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["fromMail"] = "Leave", ["fromMailAddress"] = "server@example.org", ["predefinedSmtpProviderId"] = "0", ["port"] = receiver.Port.ToString(), ["hostName"] = "127.0.0.1",
            ["sslEnabled"] = "false", ["authEnabled"] = "false", ["password"] = "", ["passwordChanged"] = "false"
        }))).EnsureSuccessStatusCode();
        // The user names are mail addresses, so the mails are sent to them and the receiver can
        // wait on their "To:" header.
        var pia = await server.CreateUserAsync("pia@example.org", password: "Pia-Pass-2468");
        var quentin = await server.CreateUserAsync("quentin@example.org", password: "Quentin-Pass-2468");
        var team = await server.Resolve<TeamDatabase>().SaveAsync(new Team(0, "Support", [new TeamMember(pia.UserId, null), new TeamMember(quentin.UserId, null)], null), CancellationToken.None);
        // Making quentin a content editor of the team is what makes him pia's approver, as the
        // next assertion checks.
        await server.Resolve<ServerRoleDatabase>().SetMembersAsync(new ResourceRoleKey(ResourceKey.Team(team.TeamId), ServerRole.ContentEditor.ServerRoleId), CancellationToken.None, quentin.UserId);
        // Turns on required approval and the annual allowance; the finally block turns both off
        // again for later tests.
        await SetLeaveSettingsAsync(true);
        try
        {
            using var piaClient = await server.SignInAsync("pia@example.org", "Pia-Pass-2468");
            using var quentinClient = await server.SignInAsync("quentin@example.org", "Quentin-Pass-2468");
            Assert.Equal([quentin.UserId], (await ServerFixture.RequestAsync(piaClient, "GetApproverList", new { }))["approvers"]!.AsArray().Select(a => a!["userId"]!.GetValue<int>()));

            await ServerFixture.RequestAsync(piaClient, "EditLeave", new { from = "2027-08-02", to = "2027-08-06", typeId = 1, dayFractionType = "Entire", approverId = quentin.UserId, timestamp = "" });
            // This request overlaps the first on one day and adds no leave: the list keeps a
            // single leave, and later messages name only the first leave's range.
            await ServerFixture.RequestAsync(piaClient, "EditLeave", new { from = "2027-08-06", to = "2027-08-09", typeId = 1, dayFractionType = "Entire", approverId = quentin.UserId, timestamp = "" });
            var leave = Assert.Single((await ServerFixture.RequestAsync(piaClient, "GetLeavesForCurrentUser", new { year = 2027 }))["leaves"]!.AsArray())!;
            var id = leave["id"]!.GetValue<int>();
            Assert.Contains("asks for Annual leave from 2027-08-02", await receiver.WaitForMailAsync("To: quentin@example.org"));
            // The owner of a pending leave may view, change or delete it; the approver also gets
            // Approve and Deny.
            Assert.Equal("Pending|View,Update,Delete", await StateAsync(piaClient, id));
            Assert.Equal("Pending|View,Update,Delete,Approve,Deny", await StateAsync(quentinClient, id));
            Assert.Single((await ServerFixture.RequestAsync(quentinClient, "GetUnapprovedLeaveRequests", new { }))["approvalLeaves"]!.AsArray());
            Assert.True((await ServerFixture.RequestAsync(quentinClient, "GetCanCurrentUserApproveLeave", new { leaveUserId = pia.UserId }))["canCurrentUserApproveLeave"]!.GetValue<bool>());
            Assert.False((await ServerFixture.RequestAsync(piaClient, "GetCanCurrentUserApproveLeave", new { leaveUserId = pia.UserId }))["canCurrentUserApproveLeave"]!.GetValue<bool>());

            // A stale timestamp is refused with success false rather than an error, so the
            // approval has to carry the leave's current timestamp.
            Assert.False((await ServerFixture.RequestAsync(quentinClient, "SetLeaveApproval", new { id, isApproved = true, approverNotes = "", timestamp = "1-stale" }))["success"]!.GetValue<bool>());
            await ServerFixture.RequestAsync(quentinClient, "SetLeaveApproval", new { id, isApproved = true, approverNotes = "", timestamp = await TimestampAsync(piaClient, id) });
            Assert.Contains("was approved", await receiver.WaitForMailAsync("To: pia@example.org"));
            Assert.Contains(await MessagesAsync(piaClient), m => m == "Your Annual leave from 2027-08-02 to 2027-08-06 was approved.");
            // Once approved, the owner can only view the leave or ask for its deletion.
            Assert.Equal("Approved|View,RequestDelete", await StateAsync(piaClient, id));

            await ServerFixture.RequestAsync(piaClient, "RequestDeleteLeave", new { leaveId = id, approverId = quentin.UserId, timestamp = await TimestampAsync(piaClient, id) });
            Assert.Equal("DeleteRequested|View,ApproveDelete,DenyDelete", await StateAsync(quentinClient, id));
            // The delete request is cancelled and made again, each step needing the leave's fresh
            // timestamp, before quentin declines it.
            await ServerFixture.RequestAsync(piaClient, "CancelDeleteLeaveRequestRequest", new { leaveId = id, timestamp = await TimestampAsync(piaClient, id) });
            await ServerFixture.RequestAsync(piaClient, "RequestDeleteLeave", new { leaveId = id, approverId = quentin.UserId, timestamp = await TimestampAsync(piaClient, id) });
            await ServerFixture.RequestAsync(quentinClient, "SetLeaveDeleteApproval", new { id, isDeleteApproved = false, approverNotes = "Needed", timestamp = await TimestampAsync(piaClient, id) });
            // Declining the delete request puts the leave back to plain Approved.
            Assert.Equal("Approved|View,RequestDelete", await StateAsync(piaClient, id));

            var summary = await ServerFixture.RequestAsync(piaClient, "GetNewAnnualLeaveSummary", new { newLeaveFrom = "2027-12-20", newLeaveTo = "2027-12-31", dayFractionType = "Entire" });
            // A request running from a Monday to the Friday of the following week counts 10 work
            // days, since the weekend between is skipped; the allowance is not exceeded.
            Assert.Equal((10m, 0m), (summary["workDays"]!.GetValue<decimal>(), summary["annualLeaveDaysExceeded"]!.GetValue<decimal>()));
            var legend = await ServerFixture.RequestAsync(piaClient, "GetPersonalLeaveLegend", new { year = 2027 });
            // The five weekdays of the approved leave count as 5 days, and 15 days remain after
            // them; 2027 starts on a Friday, so it has 52 Saturdays and 52 Sundays, giving 104
            // weekend days.
            Assert.Equal((5m, 104, 15m), (legend["leaveTypes"]![0]!["days"]!.GetValue<decimal>(), legend["weekendsCount"]!.GetValue<int>(), legend["annualLeaveRemaining"]!["totalDaysRemaining"]!.GetValue<decimal>()));
            var chart = await ServerFixture.RequestAsync(piaClient, "GetPersonalLeaveChart", new { year = 2027 });
            Assert.Equal("5|5|0", $"{chart["headerItems"]![0]!["count"]}|{chart["headerItems"]![0]!["workDaysCount"]}|{chart["headerItems"]![0]!["weekendsCount"]}");
            var piaRow = (await ServerFixture.RequestAsync(quentinClient, "GetAnnualLeaveSummary", new { year = 2027 }))["items"]!.AsArray().Single(i => i!["user"]!["userId"]!.GetValue<int>() == pia.UserId)!;
            Assert.Equal(5m, piaRow["totalLeaveDays"]!.GetValue<decimal>());

            // Only the owner may ask to delete a leave; quentin's request fails with 500.
            await ServerFixture.RequestAsync(quentinClient, "RequestDeleteLeave", new { leaveId = id, approverId = quentin.UserId, timestamp = await TimestampAsync(piaClient, id) }, HttpStatusCode.InternalServerError);
            await ServerFixture.RequestAsync(piaClient, "EditLeave", new { from = "2027-09-06", to = "2027-09-06", typeId = 1, dayFractionType = "Entire", approverId = quentin.UserId, timestamp = "" });
            var second = (await ServerFixture.RequestAsync(piaClient, "GetLeavesForCurrentUser", new { year = 2027 }))["leaves"]!.AsArray().Single(l => l!["id"]!.GetValue<int>() != id)!["id"]!.GetValue<int>();
            await ServerFixture.RequestAsync(quentinClient, "SetLeaveApproval", new { id = second, isApproved = false, approverNotes = "Busy week", timestamp = await TimestampAsync(piaClient, second) });
            Assert.Contains("Busy week", await receiver.WaitForMailAsync("to 2027-09-06 was declined"));
            // An approved leave cannot be deleted by its owner, but the approver can delete it;
            // the declined one-day leave is not listed afterwards either.
            await ServerFixture.RequestAsync(piaClient, "DeleteLeave", new { leaveId = id }, HttpStatusCode.InternalServerError);
            await ServerFixture.RequestAsync(quentinClient, "DeleteLeave", new { leaveId = id });
            Assert.Empty((await ServerFixture.RequestAsync(piaClient, "GetLeavesForCurrentUser", new { year = 2027 }))["leaves"]!.AsArray());
        }
        finally
        {
            await SetLeaveSettingsAsync(false);
        }
    }

    /// <summary>
    /// Both keys are set through one updater and written by one commit.
    /// </summary>
    private async Task SetLeaveSettingsAsync(bool enabled)
    {
        using var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        updater.Update("leave.approvalRequired", enabled);
        updater.Update("leave.annualLeaveAllowanceEnabled", enabled);
        await updater.CommitAsync();
    }

    /// <summary>
    /// Gives the approval status and the allowed operations, joined with commas in the order the
    /// server returns them.
    /// </summary>
    private static async Task<string> StateAsync(HttpClient client, int leaveId)
    {
        var leave = (await ServerFixture.RequestAsync(client, "GetLeave", new { leaveId }))["leave"]!;
        return $"{leave["approved"]}|{string.Join(",", leave["allowedOperations"]!.AsArray())}";
    }

    /// <summary>
    /// Reads the leave's current timestamp, which each change request must send back.
    /// </summary>
    private static async Task<string> TimestampAsync(HttpClient client, int leaveId) =>
        (await ServerFixture.RequestAsync(client, "GetLeave", new { leaveId }))["leave"]!["timestamp"]!.GetValue<string>();

    private static async Task<string[]> MessagesAsync(HttpClient client) =>
        JsonNode.Parse(await client.GetStringAsync("ui-api/notifications"))!.AsArray().Select(n => n!["message"]!.GetValue<string>()).ToArray();

    /// <summary>
    /// Lists every leave type with its name and id.
    /// </summary>
    private static async Task<JsonArray> LeaveTypesAsync(HttpClient client) => (await ServerFixture.RequestAsync(client, "GetAllLeaveTypes", new { }))["leaveTypes"]!.AsArray();
}
