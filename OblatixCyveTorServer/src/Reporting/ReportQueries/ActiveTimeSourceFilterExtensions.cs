/*
 * Builds a predicate over change-log schema names that accepts computer-usage schemas, tag schemas
 * or both, according to the active time source; untagged-time queries always accept both.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using System;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries;

public static class ActiveTimeSourceFilterExtensions
{
    public static Func<string, bool> GetTimelineSchemaFilter(this ActiveTimeSource activeTimeSource, bool forUntaggedTime)
    {
        if (activeTimeSource == ActiveTimeSource.ComputerAndTags || forUntaggedTime)
            return schema => schema == ChangeLogSchemas.ComputerUsage.Type.Name
                             || schema == ChangeLogSchemas.Tag.Type.Name;
        // Any source other than Tags or ComputerAndTags falls back to computer usage only.
        return activeTimeSource == ActiveTimeSource.Tags
            ? schema => schema == ChangeLogSchemas.Tag.Type.Name
            : schema => schema == ChangeLogSchemas.ComputerUsage.Type.Name;
    }
}
