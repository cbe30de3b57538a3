using Autofac;

using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.HelpfulComponents;


namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

public class AttendanceModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Registered as a single instance, so one AttendanceService is shared by all requests for
        // the life of the container.
        builder.RegisterType<AttendanceService>().SingleInstance();
    }
}
