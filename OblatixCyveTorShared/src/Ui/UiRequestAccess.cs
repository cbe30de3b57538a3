namespace Oblatix.CyveTor.Shared.Ui;

/// <summary>
/// Who may send a UI request: anyone (None), a signed-in user who may use the UI (View), or one
/// who may also change data (Modify). The other names are the same levels under the names some
/// requests were marked with.
/// </summary>
public enum UiRequestAccess
{
    None,
    View,
    Modify,

    All = View,
    Authenticated = View,
    AuthenticatedUser = View,
    FromUiAndExternalDependenciesWithTwoFactorAuthentication = View,
    Get = View,
    LoggedIn = View,
    MembershipOnly = View,
    Private = View,
    PrivateContentJavaScript = View,
    Public = View,
    Read = View,
    ReportsRead = View,
    RequireLogin = View,
    User = View,
    UserOnly = View,

    Admin = Modify,
    ApiTokenWithUi = Modify,
    AuthorizeOnly = Modify,
    Edit = Modify,
    Full = Modify,
    LimitResourceHttpMethods = Modify,
    ServerUser = Modify
}
