/*
 * A candidate site domain from the domain API. The page and status URLs are built by appending
 * fixed paths to FullDomain.
 */
namespace ZalteLin.Models
{
    public class DomainInfo
    {
        public string FullDomain { get; set; }
        public string Domain { get; set; }
        public string Marketing { get; set; }
        public string Version { get; set; }
        public string DownloadLink { get; set; }
        public string IosDownloadLink { get; set; }
        public string LoginPage => FullDomain + "/default.aspx";
        public string LogoutPage => FullDomain + "/Logout.aspx";
        /// <summary>
        /// Sends ConfigHelper.Version as the v query value; IsDomainAvailable expects the exact
        /// body "Success" from this URL.
        /// </summary>
        public string CheckStatusApi => FullDomain + "/handler/status.ashx?v=" + Helpers.ConfigHelper.Version;
    }
}
