/*
 * Carries a title and a settings string for a shared report page.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Public
{
    public class SharedReportHomeModel
    {
        public string Title { get; set; }
        public string Settings { get; set; }
    }
}
