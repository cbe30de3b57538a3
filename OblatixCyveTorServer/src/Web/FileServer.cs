namespace Oblatix.CyveTor.Server.Web;

public static class FileServer
{
    /// <summary>
    /// The web root for static files (/css, /js), beside the program.
    /// </summary>
    public static string ContentFolder => Path.Combine(AppContext.BaseDirectory, "wwwroot");
}
