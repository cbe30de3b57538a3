namespace Oblatix.CyveTor.Server.Links;

/// <summary>
/// Absolute links to the API's resources, for the resources that point to each other.
/// </summary>
public interface IUris
{
    string Home();

    string Timelines();

    string Environments();

    string ClientSettings();

    string ClientState();

    string TagCombinationList();

    string AvailableTagCombinationList();
}
