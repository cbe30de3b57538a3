/*
 * Collects the mailing settings for the admin page from one global settings snapshot: whether
 * mailing is on, and each stored email report converted to its server-side report settings.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.Mailing.EmailReport;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings
{
	public class EmailReportsSettings
	{
		public bool MailingEnabled { get; set; }
		public List<EmailReport> MailReports { get; set; } = null!;

		public EmailReportsSettings(IGlobalAppSettingsSnapshot settingsSnapshot)
		{
			MailingEnabled = settingsSnapshot.GetMailingEnabled();

			var emailReportingReports = settingsSnapshot.GetEmailReportingReports();
			MailReports = emailReportingReports.Select(r => r.ToServerMailReportSettings()).ToList();
		}
	}
}
