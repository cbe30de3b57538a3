/*
 * Describes the user table columns: GetFields turns a requested field set into an ordered column
 * list, and FieldSelectors reads each column's value from a UserModel.
 */
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Shared.Mcp.Tools;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetUsers;

public static class UsersTable
{
    /// <summary>
    /// Output order is fixed by the checks below, not by the caller's set. Lookups use the set's
    /// own comparer, so case sensitivity depends on how the caller built the set, and unknown names
    /// are silently dropped.
    /// </summary>
    public static IEnumerable<string> GetFields(IReadOnlySet<string> fields)
    {
        if (fields.Contains("id"))
            yield return "id";
        if (fields.Contains("username"))
            yield return "username";
        if (fields.Contains("name"))
            yield return "name";
        if (fields.Contains("displayName"))
            yield return "displayName";
        if (fields.Contains("email"))
            yield return "email";
        if (fields.Contains("status"))
            yield return "status";
        if (fields.Contains("primaryTeamId"))
            yield return "primaryTeamId";
    }

    /// <summary>
    /// Keys match case-insensitively, and Status is emitted as its enum name string rather than the
    /// enum value.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, Func<UserModel, object?>> FieldSelectors =
        new Dictionary<string, Func<UserModel, object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["id"] = static u => u.Id,
            ["username"] = static u => u.Username,
            ["name"] = static u => u.Name,
            ["displayName"] = static u => u.DisplayName,
            ["email"] = static u => u.Email,
            ["status"] = static u => u.Status.ToString(),
            ["primaryTeamId"] = static u => u.PrimaryTeamId,
        };
}
