/*
 * The two kinds of host; HostEnvironment.Type starts as OnPremise.
 */
namespace Oblatix.CyveTor.Shared.Startup;

public enum HostEnvironmentType
{
    OnPremise,
    Cloud
}
