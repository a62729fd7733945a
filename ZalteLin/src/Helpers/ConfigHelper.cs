/*
 * Holds the app configuration: the interface version, cookie names, fast-login rollback scripts,
 * and JSON configs read from embedded "Configs" resources through ResourceHelper. The config
 * properties have no cache, so every access reloads and reparses their resource. GetApiUrl turns
 * ApiConfig.json entries into full request URLs for HttpRequestHelper.
 */
using Newtonsoft.Json;
using ZalteLin.Extensions;
using ZalteLin.Models;
using System.Collections.Generic;
using System.Linq;

namespace ZalteLin.Helpers
{
    public class ConfigHelper
    {
        private readonly ResourceHelper _resourceHelper = new ResourceHelper("Configs");

        public static readonly bool IsTestMode = false;

        /// <summary>
        /// 做為介面版本驗證
        /// </summary>
        public const string Version = "v1.084";

        /// <summary>
        /// 做為不同 App 之間判斷 Cookie 用
        /// </summary>
        public const string AppTypeCookieName = "appType";

        /// <summary>
        /// 做為快速登入類別判斷對應 Cookie 用
        /// </summary>
        public const string FastLoginTypeCookieName = "fastLoginType";

        /// <summary>
        /// 快速登入退回設定的 Js
        /// </summary>
        public static Dictionary<FastLoginType, string> FastLoginAccountSettingRollbackScript = new Dictionary<FastLoginType, string>()
        {
            { FastLoginType.Graphic, "$('#GraphicsCheckBox').prop('checked', false); fastLoginSetting.isGraphic = false;" },
            { FastLoginType.Biometric, "$('#BiometricCheckBox').prop('checked', false); fastLoginSetting.isBiometric = false;" }
        };

        public List<LanguageSetting> LanguageConfig
        {
            get => _resourceHelper.GetJsonResource<List<LanguageSetting>>("Language.json");
        }

        private List<ApiConfig> ApiConfig
        {
            get => _resourceHelper.GetJsonResource<List<ApiConfig>>("ApiConfig.json");
        }

        public FastLoginConfig FastLoginConfig
        {
            get => _resourceHelper.GetJsonResource<FastLoginConfig>("FastLoginConfig.json");
        }

        public IEnumerable<string> GetApiUrl(string type, string method)
        {
            // First throws if no Type matches, or if ApiConfig.json failed to load and ApiConfig
            // is null.
            var apiConfig = ApiConfig.First(t => t.Type.ExtEqualsIgnoreCare(type));

            // The deserialized dictionary uses the default comparer, so the method name is
            // case-sensitive, and a missing one throws KeyNotFoundException.
            var action = apiConfig.Methods[method];

            // Concatenates with no separator, so Urls ["u1/", "u2/"] and the path "Get" give
            // ["u1/Get", "u2/Get"].
            return apiConfig.Urls.Select(apiUrl => apiUrl + action).ToList();
        }
    }
}
