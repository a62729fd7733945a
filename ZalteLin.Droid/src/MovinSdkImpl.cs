/*
 * Adapts the Movin Android SDK to the app's platform-neutral interfaces. Wrapper classes hold SDK
 * maps, entities, beacons and the scanner, and convert coordinates with the two LatLng extension
 * classes. SDK callbacks arrive on Java listener objects. SuccessListener turns an asynchronous
 * success or exception result into a Task through a TaskCompletionSource.
 * MovinBeaconScannerListener filters and wraps ranged beacons, then raises a .NET event that the
 * scanner wrapper relays between Start and Stop.
 */
using System;
using System.Threading.Tasks;
using Com.Movin.Maps;
using Com.Movin.Scanner;
using Com.Movin.Sdk;
using ZalteLin.Common;
using ZalteLin.Model;
using ZalteLin.State;
using IMovinMap = ZalteLin.State.IMovinMap;
using System.Collections.Generic;
using ZalteLin.Droid;
using Com.Movin.Geojson;
using Java.Lang;
using Java.Interop;
using static Android.OS.Build;
using Microsoft.AppCenter.Analytics;
using System.Linq;
using System.Collections;
using Android.Runtime;

namespace ZalteLin.Droid
{
    /// <summary>
    /// Each property reads from the wrapped entity on every access, and Points builds a new list
    /// each time.
    /// </summary>
    class MovinEntityWrapper : IMovinEntity
    {
        public MovinEntity Entity
        {
            get;
            private set;
        }

        public string Id => ((MovinDataObject)Entity).Id;

        public string Name => ((MovinDataObject)Entity).Name;

        public string BaseType => Entity.SubType.BaseType;

        /// <summary>
        /// The cast throws if the entity is not a MovinFeatureObject; each intersect point becomes
        /// a new LatLng.
        /// </summary>
        public IList<LatLng> Points => ((MovinFeatureObject)Entity).Geometry.PointsForIntersect.Select(geoLatLng => geoLatLng.ToLatLng()).ToList();

        public LatLng Center => ((MovinFeatureObject)Entity).Geometry.BoundingBox.Origin.ToLatLng();

        public MovinEntityWrapper(MovinEntity entity)
        {
            Entity = entity;
        }
    }

    class MovinMapWrapper : IMovinMap
    {
        public MovinMap Map
        {
            get;
            private set;
        }

        public string Id => ((MovinDataObject)Map).Id;

        public MovinMapWrapper(MovinMap map)
        {
            Map = map;
        }

        public double DistanceTo(LatLng latLng)
        {
            // The using declaration disposes the temporary Java-backed GeoLatLng once the distance
            // has been computed.
            using var geoLatLng = latLng.ToGeoLatLng();
            // The distance is measured from the origin of the map's bounding box.
            return ((GeoShape)((MovinFeatureObject)Map).Geometry.BoundingBox.Origin).DistanceToPoint(geoLatLng);
        }

        public Task<bool> DownloadMapData()
        {
            // Bridges the callback-based download to a Task. An exception faults the task with a
            // MovinException carrying the exception's text; otherwise the task completes with the
            // reported success flag. The TrySet calls do not throw if the SDK calls back more than
            // once.
            var tcs = new TaskCompletionSource<bool>();
            Map.DownloadMapData(new SuccessListener()
            {
                OnResultCallback = (success, exception) =>
                {
                    if (exception != null)
                    {
                        tcs.TrySetException(new MovinException(exception.ToString()));
                        return;
                    }

                    tcs.TrySetResult(success);
                }
            });
            return tcs.Task;
        }

        public async Task<IList<IMovinEntity>> EntitiesInShape(LatLng position, double floor)
        {
            // The download result is not checked here, so a false result still queries entities;
            // only an exception ends the call early.
            await DownloadMapData();

            // Returns the entities whose shapes contain the position on the given floor, each
            // wrapped for the shared interface.
            return Map.GetEntitiesInShape(new GeoLatLng(position.Latitude, position.Longitude), floor)
                .Select(entity => new MovinEntityWrapper(entity))
                .ToList<IMovinEntity>();
        }

        public async Task<IList<IMovinEntity>> Entities()
        {
            // Unlike EntitiesInShape, a false download result returns an empty list instead of
            // reading Map.Entities.
            if (await DownloadMapData())
            {
            return Map.Entities
                .Select(entity => new MovinEntityWrapper(entity))
                .ToList<IMovinEntity>();
            }
            else
            {
                return new List<IMovinEntity>();
            }
        }
    }

    /// <summary>
    /// The beacon is wrapped once at construction, so Beacon returns the same wrapper on every
    /// read, while Distance reads the SDK object live.
    /// </summary>
    class MovinRangedBeaconWrapper : IMovinRangedBeacon
    {
        public MovinRangedBeacon RangedBeacon
        {
            get; private set;
        }

        public double Distance => RangedBeacon.Distance;

        public IMovinBeacon Beacon { get; }

        public MovinRangedBeaconWrapper(MovinRangedBeacon beacon)
        {
            RangedBeacon = beacon;
            Beacon = new MovinBeaconWrapper(beacon.Beacon);
        }
    }

    class MovinBeaconWrapper : IMovinBeacon
    {
        public MovinBeacon Beacon
        {
            get; private set;
        }

        public string BeaconCode => Beacon.BeaconCode;

        public int Floor => (int)Beacon.Position.Floor;

        public LatLng Coordinates => Beacon.Position.Position.ToLatLng();

        public MovinBeaconWrapper(MovinBeacon beacon)
        {
            Beacon = beacon;
        }
    }

    /// <summary>
    /// Start subscribes to the listener before starting the scanner, and Stop unsubscribes after
    /// stopping. Ranged beacons therefore reach RangeBeacons only between the two calls. Each Start
    /// adds another subscription, so Start and Stop are meant to be called in pairs.
    /// </summary>
    class MovinBeaconScannerWrapper : IMovinBeaconScanner
    {
        private MovinBeaconScanner Scanner;
        private MovinBeaconScannerListener ScannerListener;
        public event EventHandler<IList<IMovinRangedBeacon>> RangeBeacons;

        public MovinBeaconScannerWrapper(MovinBeaconScanner scanner, MovinBeaconScannerListener scannerListener)
        {
            Scanner = scanner;
            ScannerListener = scannerListener;
        }

        public Task<bool> AddMap(IMovinMap map)
        {
            var tcs = new TaskCompletionSource<bool>();

            // The interface is cast back to MovinMapWrapper, so only maps wrapped by
            // MovinMapWrapper are accepted; any other IMovinMap throws InvalidCastException.
            Scanner.AddMap((MovinMap)((MovinMapWrapper)map).Map, new SuccessListener()
            {
                OnResultCallback = (success, exception) =>
                {
                    if (exception != null)
                    {
                        tcs.TrySetException(new MovinException(exception.ToString()));
                        return;
                    }

                    tcs.TrySetResult(success);
                }
            });
            return tcs.Task;
        }

        public void RemoveMap(IMovinMap map)
        {
            Scanner.RemoveMap(((MovinMapWrapper)map).Map);
        }

        public void Start()
        {
            ScannerListener.RangeBeacons += EventCallback;
            Scanner.Start((IMovinBeaconScannerListener)ScannerListener);
            // A scanner that is not running right after Start is only logged and sent as an
            // analytics event; the caller is not told.
            if(!Scanner.Started()){
                ZalteLin.Common.Logger.D("MOVIN", "SCANNER DID NOT START SUCCESFULLY !!!");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Movin scanner did not start succesfully");
            }
        }

        public void Stop()
        {  
            Scanner.Stop((IMovinBeaconScannerListener)ScannerListener);
            ScannerListener.RangeBeacons -= EventCallback;
            // A scanner that is still running after Stop is likewise only logged and tracked, and
            // nothing is thrown.
            if(Scanner.Started()){
                ZalteLin.Common.Logger.D("MOVIN", "SCANNER DID NOT STOP SUCCESFULLY !!!");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Movin scanner did not stop succesfully");
            }
        }

        /// <summary>
        /// Re-raises the event with the original sender, which is the listener object rather than
        /// this wrapper.
        /// </summary>
        public void EventCallback(object sender, IList<IMovinRangedBeacon> beacons)
        {
            RangeBeacons?.Invoke(sender, beacons);
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so the SDK can call it through the Java bridge, and turns its
    /// callbacks into a .NET event.
    /// </summary>
    public class MovinBeaconScannerListener : global::Java.Lang.Object, IMovinBeaconScannerListener
    {
        public event EventHandler<IList<IMovinRangedBeacon>> RangeBeacons;

        /// <summary>
        /// Changes to the nearest beacon are ignored; only DidRangeBeacons raises RangeBeacons.
        /// </summary>
        public void DidChangeNearestBeacon(MovinBeaconScanner scanner, MovinRangedBeacon beacon)
        {
            
        }

        public void DidRangeBeacons(MovinBeaconScanner scanner, IList<MovinRangedBeacon> beacons)
        {
            // Drops ranged entries that have no beacon and wraps the rest. An empty or fully
            // filtered input still raises the event, with an empty list.
            List<IMovinRangedBeacon> wrappedBeacons = beacons
                .Where(beacon => IsValidNearestBeacon(scanner, beacon))
                .Select(beacon => new MovinRangedBeaconWrapper(beacon))
                .ToList<IMovinRangedBeacon>();

            RangeBeacons?.Invoke(this, wrappedBeacons);
        }

        public bool IsValidNearestBeacon(MovinBeaconScanner scanner, MovinRangedBeacon beacon)
        {
            return beacon.Beacon != null;
        }
    }

    class MovinSDKCallback : global::Java.Lang.Object, IMovinSDKCallback
    {
        /// <summary>
        /// Receives the SDK's initialization result and passes the flag and exception on unchanged;
        /// with no handler set, the result is dropped.
        /// </summary>
        public Action<bool, Java.Lang.Exception> OnInitialized { get; set; }

        public void Initialized(bool p0, Java.Lang.Exception p1)
        {
            OnInitialized?.Invoke(p0, p1);
        }
    }

    class SuccessListener : global::Java.Lang.Object, ISuccessListener
    {
        public Action<bool, Java.Lang.Exception> OnResultCallback { get; set; }

        public void OnResult(bool p0, Java.Lang.Exception p1)
        {
            OnResultCallback?.Invoke(p0, p1);
        }
    }

    public static class LatLngEx
    {
        /// <summary>
        /// Each call creates a new Java-backed GeoLatLng; DistanceTo disposes its copy through a
        /// using declaration.
        /// </summary>
        public static GeoLatLng ToGeoLatLng(this LatLng latLng)
        {
            return new GeoLatLng(latLng.Latitude, latLng.Longitude);
        }
    }

    public static class GeoLatLngEx
    {
        public static LatLng ToLatLng(this GeoLatLng geoLatLng)
        {
            return new LatLng
            {
                Latitude = geoLatLng.Lat,
                Longitude = geoLatLng.Lng
            };
        }
    }
}
