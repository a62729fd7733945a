/*
 * Supplies device location on Android through the Google Play services fused location provider.
 * Each Start method builds a tracker that is itself the LocationCallback and requests updates in
 * its constructor. The tracker converts every delivered fix to the app's Model.Location before
 * calling the caller's delegate. The GPS tracker asks for high-accuracy updates every 2.5 s and
 * drops fixes that have not moved past its distance filter. The significant-change tracker asks
 * for balanced-power updates every 30 s and 100 m. Changing any tracker setting issues a new
 * update request with the current values, and the visit, pause and region-left streams never emit.
 */
using System;
using System.Reactive.Linq;
using Android.Content;
using Android.Gms.Location;
using Android.Locations;
using Microsoft.AppCenter.Crashes;
using ZalteLin.Common;
using ZalteLin.Model;
using Xamarin.Essentials;

namespace ZalteLin.Droid
{
    public class LocalLocationService : ILocalLocationService
    {
        private readonly Context context;

        public LocalLocationService(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Base for both trackers. It holds its own FusedLocationProviderClient and forwards the
        /// newest fix of each result to the onLocation delegate.
        /// </summary>
        private abstract class Tracker : LocationCallback, ILocalLocationTracker
        {
            protected readonly FusedLocationProviderClient client;
            private readonly Action<Model.Location> onLocation;

            protected Tracker(Context context, Action<Model.Location> onLocation)
            {
                this.client = new FusedLocationProviderClient(context);
                this.onLocation = onLocation;
            }

            public virtual void StopTracking()
            {
                // Removes the updates registered with this callback. The caller must call it,
                // because the tracker starts requesting in its constructor.
                client.RemoveLocationUpdates(this);
            }

            public override void OnLocationResult(LocationResult result)
            {
                this.onLocation(AndroidLocationToFenveraLocation(result.LastLocation));
            }
        }

        private class GpsTracker : Tracker, ILocalLocationGpsTracker
        {
            /// <summary>
            /// Distance in metres. OnLocationResult also uses it as an extra filter against the
            /// last forwarded fix, and a value of 0 lets every fix through.
            /// </summary>
            private float _distanceFilter = 10f;
            private const long _fastestintervalInMs = 2500L;
            private long _intervalInMs = 2500L;

            private Android.Locations.Location lastVisibleLocation;

            public GpsTracker(Context context, Action<Model.Location> onLocation) : base(context, onLocation)
            {
                RequestLocationUpdates();
            }

            private void RequestLocationUpdates()
            {
                var request = LocationRequest
                                 .Create()
                                 .SetPriority(LocationRequest.PriorityHighAccuracy)
                                 .SetInterval(_intervalInMs)
                                 .SetFastestInterval(_fastestintervalInMs)
                                 .SetSmallestDisplacement(_distanceFilter);

                // The request is posted to the main thread and not awaited, so the constructor and
                // setters return before registration finishes.
                MainThread.BeginInvokeOnMainThread(async () => await client.RequestLocationUpdatesAsync(request, this, null)); 
            }

            public void SetInterval(long interval)
            {
                // The interval is given in seconds and clamped to at least 2500 ms. For example, 1
                // gives 2500 ms and 10 gives 10000 ms.
                var intervalInMs = interval * 1000L;
                if (intervalInMs < _fastestintervalInMs)
                {
                    _intervalInMs = _fastestintervalInMs;
                }
                else
                {
                    _intervalInMs = intervalInMs;
                }
                RequestLocationUpdates();
            }

            public void SetDistanceFilter(double distance)
            {
                _distanceFilter = (float)distance;
                RequestLocationUpdates();
            }

            public override void OnLocationResult(LocationResult result)
            {
                var leftLocation = result.LastLocation;
                
                // The first fix always passes. After that, a fix passes only when the filter is 0
                // or the fix lies strictly farther than the filter from the last forwarded fix.
                // For example, with a 10 m filter a fix 8 m away is dropped, and the next
                // comparison is still against the older fix.
                if (lastVisibleLocation == null || (_distanceFilter == 0 || leftLocation.DistanceTo(lastVisibleLocation) > _distanceFilter))
                {
                    // With the filter at 0, a fix at exactly the same point as the last forwarded
                    // one has its speed set to 0 before being passed on.
                    if (lastVisibleLocation != null && _distanceFilter == 0 && leftLocation.DistanceTo(lastVisibleLocation) == 0)
                    {
                        leftLocation.Speed = 0;
                        Logger.D("LOCATION", $"Distance to last location: {leftLocation.DistanceTo(lastVisibleLocation)}");
                    }
                    lastVisibleLocation = leftLocation;
                    base.OnLocationResult(result);
                }
            }
        }
        
        private class SignificantChangesTracker : Tracker, ILocalLocationSignificantChangeTracker
        {
            private const long scFastestIntervalMs = 1000L;
            private long scIntervalMs = 30000L;
            private float scMinimumDistance = 100f;
            private int scLocationPriority = LocationRequest.PriorityBalancedPowerAccuracy;

            public SignificantChangesTracker(Context context, Action<Model.Location> onLocation) : base(context, onLocation)
            {
                RequestLocationUpdates();
            }

            private void RequestLocationUpdates()
            {
                // On an emulator, the priority is forced to high accuracy on every request, which
                // overrides any mode set through SetLocationMode.
                if (DeviceInfo.DeviceType == DeviceType.Virtual)
                    scLocationPriority = LocationRequest.PriorityHighAccuracy;

                var request = LocationRequest
                                 .Create()
                                 .SetPriority(scLocationPriority)
                                 .SetInterval(scIntervalMs)
                                 .SetFastestInterval(scFastestIntervalMs)
                                 .SetSmallestDisplacement(scMinimumDistance);

                MainThread.BeginInvokeOnMainThread(async () => await client.RequestLocationUpdatesAsync(request, this, null));        
            }

            public void SetInterval(long interval)
            {
                // Converts seconds to milliseconds via the 1000 ms constant and clamps the result
                // to at least 1000 ms. For example, 0 gives 1000 ms and 45 gives 45000 ms.
                var intervalInMs = interval * scFastestIntervalMs;
                if (intervalInMs < scFastestIntervalMs)
                {
                    scIntervalMs = scFastestIntervalMs;
                }
                else
                {
                    scIntervalMs = intervalInMs;
                }
                RequestLocationUpdates();
            }

            public void SetDistanceFilter(double distance)
            {
                scMinimumDistance = (float)distance;
                RequestLocationUpdates();
            }

            public void SetLocationMode(ZalteLin.Model.Enum.ELocationMode locationMode)
            {
                // Maps the shared enum to a fused-provider priority. Any other value falls back to
                // balanced power accuracy.
                switch (locationMode)
                {
                    case ZalteLin.Model.Enum.ELocationMode.HighAccuracy: this.scLocationPriority = LocationRequest.PriorityHighAccuracy; break;
                    case ZalteLin.Model.Enum.ELocationMode.BalancedPowerAccuracy: this.scLocationPriority = LocationRequest.PriorityBalancedPowerAccuracy; break;
                    case ZalteLin.Model.Enum.ELocationMode.LowPower : this.scLocationPriority = LocationRequest.PriorityLowPower; break;
                    case ZalteLin.Model.Enum.ELocationMode.NoPower : this.scLocationPriority = LocationRequest.PriorityNoPower; break;
                    default : this.scLocationPriority = LocationRequest.PriorityBalancedPowerAccuracy; break;
                }

                RequestLocationUpdates();
            }
        }

        /// <summary>
        /// Each call creates a new tracker with its own client, and that tracker starts requesting
        /// immediately.
        /// </summary>
        public ILocalLocationGpsTracker StartGpsTracker(Action<Model.Location> onLocation)
        {
            return new GpsTracker(context, onLocation);
        }

        public ILocalLocationSignificantChangeTracker StartSignificantChangeTracker(Action<Model.Location> onLocation)
        {
            return new SignificantChangesTracker(context, onLocation);
        }

        private static Model.Location AndroidLocationToFenveraLocation(Android.Locations.Location location)
        {
            // Only coordinates, time, accuracy and speed are copied. Android's Time is
            // milliseconds since the Unix epoch, which gives a UTC offset.
            return new Model.Location()
            {
                Coordinates = new LatLng { Latitude = location.Latitude, Longitude = location.Longitude },
                Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(location.Time),
                Accuracy = location.Accuracy,
                Speed = location.Speed,
            };
        }

        /// <summary>
        /// Returns the provider's cached fix without starting tracking. It returns null when no fix
        /// is cached or when the call throws, and a throw is reported to AppCenter Crashes.
        /// </summary>
        public async System.Threading.Tasks.Task<Model.Location?> GetLastKnownLocation()
        {
            FusedLocationProviderClient fusedLocationProvider = new FusedLocationProviderClient(context);
            try
            {
                var location = await fusedLocationProvider.GetLastLocationAsync();
                if(location != null)
                {
                    return AndroidLocationToFenveraLocation(location);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            return null;
        }

        public IObservable<System.Reactive.Unit> GetLocationUpdatesPaused()
        {
            return Observable.Never<System.Reactive.Unit>();
        }

        public IObservable<VisitType> GetVisitTypeEvents()
        {
            return Observable.Never<VisitType>();
        }

        public IObservable<System.Reactive.Unit> GetRegionLeftEvents()
        {
            return Observable.Never<System.Reactive.Unit>();
        }

        public void MonitorRegion(LatLng coordinate, double radius)
        {
        }

        public void StopMonitoringRegions()
        {
        }
    }
}
