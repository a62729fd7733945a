/*
 * Adapts the static Movin SDK to ILocalMovin. Most calls forward straight to MovinSDK, while maps
 * and the beacon scanner come back wrapped in wrapper types. Initialize turns the SDK's completion
 * callback into a Task, and the stored context is used only there.
 */
using Android.Content;
using ZalteLin.State;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace ZalteLin.Droid
{
    public class LocalMovin : ILocalMovin
    {
        readonly Context _context;
        /// <summary>
        /// One listener instance is shared by every scanner wrapper that GetBeaconScanner creates.
        /// </summary>
        private MovinBeaconScannerListener scannerListener = new MovinBeaconScannerListener();

        public LocalMovin(Context context)
        {
            _context = context;
        }

        public IMovinBeaconScanner GetBeaconScanner()
        {
            return new MovinBeaconScannerWrapper(Com.Movin.Sdk.MovinSDK.BeaconScanner, scannerListener);
        }

        public IMovinMap GetMapWithId(string id)
        {
            // Returns null, without calling GetMap, when the SDK is not initialized or id is null.
            if (Com.Movin.Sdk.MovinSDK.IsInitialized && id != null)
            {
                return new MovinMapWrapper(Com.Movin.Sdk.MovinSDK.GetMap(id));
            }

            return null;
        }

        public IList<IMovinMap> GetMaps()
        {
            return Com.Movin.Sdk.MovinSDK.Maps
              .Select(map => new MovinMapWrapper(map))
              .ToList<IMovinMap>();
        }

        /// <summary>
        /// The task faults with a MovinException carrying only the message when the callback
        /// reports an exception; otherwise it completes with the callback's flag. It stays pending
        /// until the callback runs.
        /// </summary>
        public Task<bool> Initialize(string customer, string apiKey)
        {
            var tcs = new TaskCompletionSource<bool>();

            Com.Movin.Sdk.MovinSDK.Initialize(customer, apiKey, _context, new MovinSDKCallback
            {
                OnInitialized = (isInitialized, exception) =>
                {
                    if (exception != null)
                    {
                        tcs.TrySetException(new MovinException(exception.Message));
                    }
                    else
                    {
                        tcs.TrySetResult(isInitialized);
                    }
                }
            });

            return tcs.Task;
        }

        public string GetVersionString()
        {
            return Com.Movin.Sdk.MovinSDK.VersionString;
        }

        public void SetHostName(string hostname)
        {
            Com.Movin.Utils.UrlFactory.SetHostName(hostname);
        }

        public void Reset()
        {
            Com.Movin.Sdk.MovinSDK.Reset();
        }

        public void ClearCache()
        {
            Com.Movin.Sdk.MovinSDK.ClearCache();
        }
    }
}
