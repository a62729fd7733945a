/*
 * Holds purchase details (ids, token, receipt, type, renewal and test flags, platform number) and
 * serializes them as JSON for the api/AccountSubscriptions/Add route.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class AccountUserSubscription: IPostable
    {
        public string PurchaseId { get; set; }
        public string PurchaseToken { get; set; }
        public string receiptData { get; set; }
        public string Type { get; set; }
        public bool renuewing { get; set; }
        public int  platform { get; set; }
        public bool isTest { get; set; }
        /// <summary>
        /// JsonIgnore keeps the route string out of the body; every other public property is
        /// written, null strings included.
        /// </summary>
        [JsonIgnore]
        public string PostApiRefrence => "api/AccountSubscriptions/Add";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
