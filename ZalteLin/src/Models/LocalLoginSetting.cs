/*
 * Keeps the fast-login account list and a pending new graphic password in SecureStorage as JSON,
 * keyed by property name. Each get deserializes a new copy, so an edited FastLoginList persists
 * only when assigned back. A missing key gives an empty list or an empty string, and assigning
 * null deletes the key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace ZalteLin.Models
{
    public class LocalLoginSetting
    {
        public List<FastLogin> FastLoginList
        {
            get => GetValue(nameof(FastLoginList), new List<FastLogin>());
            set => SetValue(nameof(FastLoginList), value);
        }

        public string NewGraphicLoginPassword
        {
            get => GetValue(nameof(NewGraphicLoginPassword), string.Empty);
            set => SetValue(nameof(NewGraphicLoginPassword), value);
        }

        public void RemoveConfirmProperties()
        {
            // Removes only the pending graphic password; the account list stays.
            SecureStorage.Remove(nameof(NewGraphicLoginPassword));
        }

        private void SetValue<T>(string name, T value)
        {
            if (value == null)
            {
                SecureStorage.Remove(name);
                return;
            }

            // Not awaited, so the write may still be running when the setter returns.
            SecureStorage.SetAsync(name, JsonConvert.SerializeObject(value));
        }

        private T GetValue<T>(string name, T nullReturn)
        {
            if (string.IsNullOrEmpty(SecureStorage.GetAsync(name).Result))
            {
                return nullReturn;
            }

            return JsonConvert.DeserializeObject<T>(SecureStorage.GetAsync(name).Result);
        }
    }
}
