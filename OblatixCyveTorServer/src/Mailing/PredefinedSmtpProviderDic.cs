namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// Mail services whose server settings are known, and Custom for any other server.
/// </summary>
public class PredefinedSmtpProviderDic
{
    public const int Custom = 0;

    private static readonly List<PredefinedSmtpProvider> Providers =
    [
        new(Custom, "Custom", "", 587, false, true),
        new(1, "Gmail", "smtp.gmail.com", 587, true, true),
        new(2, "Microsoft 365", "smtp.office365.com", 587, true, true),
        new(3, "Outlook.com", "smtp-mail.outlook.com", 587, true, true),
        new(4, "Yahoo", "smtp.mail.yahoo.com", 587, true, true)
    ];

    public List<PredefinedSmtpProvider> GetAll() => Providers.ToList();

    public PredefinedSmtpProvider Get(int id) => Providers.Single(p => p.Id == id);
}
