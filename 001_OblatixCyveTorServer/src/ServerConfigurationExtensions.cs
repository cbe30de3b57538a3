using System.Reactive.Subjects;
using Autofac;
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientStates;
using Oblatix.CyveTor.Server.Controllers.Api;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.LatestVersionChecks;
using Oblatix.CyveTor.Server.LegacyTimelines;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.ServerTagging.AvailableTagsReading;
using Oblatix.CyveTor.Server.ServerTagging.Validation;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Server.Timelines.Legacy;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime;
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Shared.DataExport.File;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;
using Oblatix.CyveTor.Server.TagCombinationLists;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Mailing.TestMail;
using Oblatix.CyveTor.Server.Mailing.UserAccountMail;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Server.PasswordPolicy;
using Oblatix.CyveTor.Server.Plugins.AutoTagging.ServerTagging;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings.Migrations;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.Pages;
using Oblatix.CyveTor.Server.SharedReports;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Authentication;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Language;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.PortNumber;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Ipc;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Tagging.AvailableTagsReading;
using Oblatix.CyveTor.Shared.Tags.Validation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;
using Oblatix.CyveTor.Server.Timesheets;
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using Oblatix.CyveTor.Shared.Timesheets;

namespace Oblatix.CyveTor.Server;

public static class ServerConfigurationExtensions
{
    /// <summary>
    /// The server's modules and the services that no module registers.
    /// </summary>
    public static ContainerBuilder RegisterServer(this ContainerBuilder builder)
    {
        builder.RegisterModule<HostingModule>();
        builder.RegisterModule<WebModule>();
        builder.RegisterModule<ClientStatesModule>();
        builder.RegisterModule<SecurityModule>();
        builder.RegisterModule<ServerApiModule>();
        builder.RegisterClient();
        builder.RegisterServerTagging();

        // Event hubs: one subject for each event type, which publishers get as IObserver and
        // subscribers as IObservable.
        builder.RegisterGeneric(typeof(Subject<>)).As(typeof(IObservable<>)).As(typeof(IObserver<>)).SingleInstance();
        builder.RegisterInstance(TimeProvider.System);

        builder.RegisterType<ClientSettingsCache>().As<IClientSettingsCache>().SingleInstance();
        builder.RegisterType<TagCombinationListService>().SingleInstance();
        builder.RegisterType<LegacyTimelineDatabase>().SingleInstance();
        builder.RegisterType<LatestVersionChecker>().SingleInstance();
        builder.RegisterType<SharedReportsDatabase>().SingleInstance();
        builder.RegisterType<ScreenshotsDiagnosticsService>().SingleInstance();
        builder.RegisterType<MyTimelinesControllerService>().InstancePerLifetimeScope();
        builder.RegisterType<LegacyTimelineChangeGenerator>().SingleInstance();
        builder.RegisterType<ErrorHelper>().InstancePerLifetimeScope();
        builder.RegisterType<TagSourceService>().SingleInstance();
        builder.RegisterType<ScreenshotsDatabase>().SingleInstance();
        builder.RegisterType<ServerTimelineReader>().As<ITimelineReader>().SingleInstance();
        builder.RegisterType<ServerApprovedTagsContainerReader>().As<IApprovedTagsContainerReader>().InstancePerLifetimeScope();
        builder.RegisterType<ServerAvailableTagsReader>().As<IAvailableTagsReader>().InstancePerLifetimeScope();
        builder.RegisterType<Timelines.ServerAutoTagTimelineService>().As<IAutoTagTimelineService>().SingleInstance();
        builder.RegisterType<ActivityTimeTimelineReader>().SingleInstance();
        builder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
        builder.RegisterType<DefaultSettingsMigrationService>();
        builder.RegisterType<UserService>().As<IUserService>().SingleInstance();
        builder.RegisterType<PasswordValidator>().SingleInstance();
        builder.RegisterType<AccountControllerService>().InstancePerLifetimeScope();
        builder.RegisterType<Uris>().As<IUris>().InstancePerLifetimeScope();
        builder.RegisterType<SmtpMailSender>().AsSelf().As<IMailSender>();
        builder.RegisterType<PredefinedSmtpProviderDic>().SingleInstance();
        builder.RegisterType<TestMail>();
        builder.RegisterType<MailUrlBuilder>().InstancePerLifetimeScope();
        builder.RegisterType<UserAccountMail>().InstancePerLifetimeScope();

        builder.RegisterType<NotificationService>().SingleInstance();
        builder.RegisterType<NotificationsSavedService>().SingleInstance();
        builder.RegisterType<LongRunningTaskRunner>().SingleInstance();
        builder.RegisterType<LongRunningTaskCancellationManager>().SingleInstance();
        builder.RegisterType<SseSender>().AsSelf().As<ISseSender>().SingleInstance();
        builder.RegisterType<TranslationCache>().SingleInstance();
        builder.RegisterType<LanguagesEnumerator>().SingleInstance();
        builder.RegisterType<GeneralSettingsControllerService>().InstancePerLifetimeScope();
        builder.RegisterType<WorkFreeDaysService>().SingleInstance();
        builder.RegisterType<WorkFreeDaysHttpClient>().SingleInstance();
        builder.RegisterType<AssignmentUpdaterFactory>().SingleInstance();
        builder.RegisterType<CategoriesAutomaticAssignmentScheduler>().SingleInstance();
        builder.RegisterType<WebCatClient>().SingleInstance();
        builder.RegisterType<WebCatServiceChecker>().SingleInstance();
        builder.RegisterType<WebCatServiceStatus>().SingleInstance();
        builder.RegisterType<LeaveDatabase>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<LeaveTypeDatabase>().AsSelf().As<IDocumentDatabase>().SingleInstance();
        builder.RegisterType<LeaveService>().InstancePerLifetimeScope();
        builder.RegisterType<LeaveApproverReader>().SingleInstance();
        builder.RegisterType<LeaveNotificationSender>().InstancePerLifetimeScope();
        builder.RegisterType<LeaveNotificationFactory>().InstancePerLifetimeScope();
        builder.RegisterType<AnnualLeaveReader>().SingleInstance();
        builder.RegisterType<RangeServiceProvider>().SingleInstance();
        builder.RegisterType<VisibleUsersChecker>().InstancePerLifetimeScope();
        builder.RegisterType<AutoTagActivityReader>().SingleInstance();
        builder.RegisterType<ScreenshotsDeleteService>().SingleInstance();
        builder.RegisterType<ScreenshotsService>().SingleInstance();
        builder.RegisterType<SearchService>().SingleInstance();
        builder.RegisterType<DayWorkSummaryReader>().SingleInstance();
        builder.RegisterType<TimelineFilterFactory>().SingleInstance();
        builder.RegisterType<AnalyticsService>().SingleInstance();
        builder.RegisterType<LastActiveTimeReport>().SingleInstance();
        builder.RegisterType<FileDataExportService>().SingleInstance();
        builder.RegisterType<TempFileHandler>().SingleInstance();
        builder.RegisterType<ActivityExporterService>().SingleInstance();
        builder.RegisterType<MTGrammarWrapper>().SingleInstance();
        builder.RegisterType<TimeSheetActivityReader>().SingleInstance();
        builder.RegisterType<TimesheetReportGenerator>().InstancePerLifetimeScope();
        builder.RegisterType<ExportTimesheetService>().InstancePerLifetimeScope();
        builder.RegisterType<TimesheetDatabase>().AsSelf().As<ITimesheetDatabase>().SingleInstance();
        builder.RegisterType<TimesheetReportFileGenerator>().InstancePerLifetimeScope();
        builder.RegisterType<TimesheetMailFactory>().SingleInstance();
        builder.RegisterType<TimesheetReportEmailSender>().InstancePerLifetimeScope();
        builder.RegisterType<TransferAutoTagsToTagsForRangeService>().InstancePerLifetimeScope();
        builder.RegisterType<LocalMediator>().InstancePerLifetimeScope();
        builder.RegisterType<RemoteRequestHandler>().SingleInstance();

        builder.RegisterType<SettingsFileUpdater>().SingleInstance();
        builder.RegisterType<DatabaseSetupState>().InstancePerLifetimeScope();
        builder.RegisterType<DatabaseServiceProviderFactory>().SingleInstance();
        builder.RegisterType<DatabaseConnectionHandler>();
        builder.RegisterType<SetupDatabaseServiceProvider>().As<ISetupDatabaseServiceProvider>().InstancePerLifetimeScope();
        builder.RegisterType<LanguageConfigSummary>().As<IConfigSummary>();
        builder.RegisterType<PortNumberConfigSummary>().As<IConfigSummary>();
        builder.RegisterType<ConnectionStringsConfigSummary>().As<IConfigSummary>();
        builder.RegisterType<AuthenticationTypeConfigSummary>().As<IConfigSummary>();

        return builder;
    }
}
