/*
 * Persists the domain list and the remembered API URL as JSON in Xamarin.Essentials SecureStorage,
 * keyed by property name. Getters return a fresh fallback when nothing is stored, and a freshly
 * deserialized copy otherwise, so edits persist only when assigned back. Assigning null removes
 * the key.
 */
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ZalteLin.Models
{
    public class DomainStorage
    {
        public DomainInfo[] DomainList
        {
            get => GetValue<DomainInfo[]>(nameof(DomainList), new DomainInfo[0]);
            set => SetValue(nameof(DomainList), value);
        }

        public ApiProxyDomain ApiProxyDomainList
        {
            get => GetValue<ApiProxyDomain>(nameof(ApiProxyDomainList), new ApiProxyDomain());
            set => SetValue(nameof(ApiProxyDomainList), value);
        }

        public void RemoveDomainList()
        {
            SecureStorage.Remove(nameof(DomainList));
        }

        private void SetValue<T>(string name, T value)
        {
            if (value == null)
            {
                SecureStorage.Remove(name);
                return;
            }

            // SetAsync is not awaited, so the setter returns before the write completes.
            SecureStorage.SetAsync(name, JsonConvert.SerializeObject(value));
        }

        private T GetValue<T>(string name, T nullReturn)
        {
            // Blocks on the async read, and reads the key twice.
            if (string.IsNullOrEmpty(SecureStorage.GetAsync(name).Result))
            {
                return nullReturn;
            }

            return JsonConvert.DeserializeObject<T>(SecureStorage.GetAsync(name).Result);
        }
    }
}
