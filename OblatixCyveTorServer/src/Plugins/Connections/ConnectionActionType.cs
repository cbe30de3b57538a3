namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// What the page does with an action. The web page knows Redirect, RedirectNewTab, Get, Post and
/// Refresh; the others tell the plug-in's own form script what happened.
/// </summary>
public enum ConnectionActionType
{
    Redirect,
    RedirectNewTab,
    Get,
    Post,
    Refresh,
    Submit,
    Error,
    RemoveAllPluginData,
    Pull,
    NoAction,
    Disconnect,
    ErrorDisplay
}
