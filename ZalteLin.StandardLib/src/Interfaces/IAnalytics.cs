/*
 * Contract for reporting total post and impression counts, each computed for an
 * AuthenticationInstance.
 */
namespace ZalteLin.StandardLib.Interfaces
{
    public interface IAnalytics
    {
        int TotalPosts(ZalteLin.StandardLib.Controllers.AuthenticationInstance instance);

        int TotalImpressions(ZalteLin.StandardLib.Controllers.AuthenticationInstance instance);

    }
}
