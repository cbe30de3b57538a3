/*
 * Registers the UI handlers' helper services with an Autofac container and returns the builder for
 * chaining.
 */
using Autofac;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Controls.UserPickerDropdown;

namespace Oblatix.CyveTor.Server.UiHandlers;

public static class UiHandlerConfigurationExtensions
{
    public static ContainerBuilder RegisterUiHandlers(this ContainerBuilder builder)
    {
        // SingleInstance makes Autofac share one instance across the container, so these services
        // are shared by every request and user.
        builder.RegisterType<CategoriesRequestSourceDataReader>().SingleInstance();
        builder.RegisterType<ProductivityRequestSourceDataReader>().SingleInstance();
        builder.RegisterType<ProductivityAndCategoriesTopGroupsService>().SingleInstance();
        // AsSelf with no lifetime gets Autofac's default of a new instance per resolve, so this
        // provider is not shared like the services above.
        builder.RegisterType<UserPickerUsersAndTeamsProvider>().AsSelf();
        builder.RegisterType<EmailReportModelFactory>().SingleInstance();
        builder.RegisterType<ScreenshotsService>().SingleInstance();

        return builder;
    }
}
