/*
 * Two plain enumerations: Visibility with four values and DeployState with two.
 */
namespace Zaltatra.Forms.Client
{
    public enum Visibility
    {
        Public,
        Private,
        PublicTenant,
        Custom
    };

    public enum DeployState
    {
        Development,
        Production
    };
}
