using Autofac;



namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

public class AttendanceModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // One AttendanceService per request scope, since the leave service it uses belongs to the
        // request.
        builder.RegisterType<AttendanceService>().InstancePerLifetimeScope();
    }
}
