/*
 * Shows a Movin venue map over a Google map. A new element adds a MovinSupportMapFragment in a
 * fragment transaction. Once that is committed, the fragment's view becomes the native control and
 * its GoogleMap is fetched asynchronously, and only then does the base renderer get the element
 * change. UpdateMovinMap and UpdateMovinFloor push the element's map id and floor into the
 * fragment. They run again when the map is ready, when those properties change, and when Movin
 * later becomes initialized. The isDisposed flag stops pending callbacks after disposal.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Com.Movin.Movinsdk_googlemaps;
using Com.Movin.Sdk;
using Android.Content;
using Android.Gms.Maps;
using AndroidX.Fragment.App;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps.Android;
using Xamarin.Forms.Platform.Android;
using ZalteLin.Common;
using ZalteLin.State;
using Map = Xamarin.Forms.GoogleMaps.Map;
using MovinMap = ZalteLin.State.Movin;

namespace ZalteLin.Droid
{
	/// <summary>
	/// Renders an FenveraMap by hosting a MovinSupportMapFragment and wrapping its GoogleMap, so
	/// venue maps and floors can be layered on the street map.
	/// </summary>
	public class FenveraMapRenderer : MapRenderer
	{
		public MovinMap Movin { get; set; }

		/// <summary>
		/// Null until GetMapAsync delivers the map, which is why the base OnElementChanged call
		/// waits until then.
		/// </summary>
		protected override GoogleMap NativeMap => _googleMap;
		private MovinSupportMapFragment _fragment;
		private GoogleMap _googleMap;
		private bool isDisposed;

		private readonly CompositeDisposable disposables = new CompositeDisposable();

		public FenveraMapRenderer(Context context) : base(context)
		{
			Movin = DI.Get<MovinMap>();
			if (Device.RuntimePlatform == "iOS" && DeviceInfo.Version.Major < 13)
			{
				// iOS 12 or lower doesn't support Movin
			}
			else
			{
				// Skip(1) drops the first value, so only later changes reach the handler.
				Movin.IsInitialized
					.Skip(1)
					.Subscribe(isInitialized =>
					{
						if (isInitialized)
						{
							UpdateMovinMap();
							UpdateMovinFloor();
						}
					}).DisposeWith(disposables);
			}
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
		{
			if (e.OldElement != null)
			{
				Uninitialize();
			}

			if (e.NewElement != null)
			{
				_fragment = new MovinSupportMapFragment();
				Context.GetFragmentManager()
					.BeginTransaction()
					.Add(_fragment, $"map_movin_{new Random().Next()}")
					.RunOnCommit(new Java.Lang.Runnable(async () =>
					{
						if (isDisposed)
						{
							return;
						}

						// now that the fragment has been created, we can replace this.
						SetNativeControl(_fragment.View);

						_googleMap = await _fragment.GetMapAsync(map =>
						{
							_googleMap = map;
							map.MapType = 1;

							// The renderer may have been disposed while waiting for the map.
							if (!isDisposed)
							{
								base.OnElementChanged(e);
							}
						});

						UpdateMovinMap();
						UpdateMovinFloor();
					}))
					.CommitAllowingStateLoss();
			}
			else
			{
				base.OnElementChanged(e);
			}
		}

		protected override void OnMapReady(GoogleMap nativeMap, Map map)
		{
			base.OnMapReady(nativeMap, map);
			SetNativeControl(_fragment.View);
			UpdateMovinMap();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == FenveraMap.MovinMapIdProperty.PropertyName)
			{
				UpdateMovinMap();
			}
			else if (e.PropertyName == FenveraMap.MovinFloorProperty.PropertyName)
			{
				UpdateMovinFloor();
			}
		}

		private void UpdateMovinMap()
		{
			if (MovinSDK.IsInitialized && _fragment != null)
			{
				string movinMapId = (Element as FenveraMap)?.MovinMapId;

				// A null id clears the venue map; a non-null id is applied only once the GoogleMap
				// exists and Movin reports initialized, otherwise a later call applies it.
				if (movinMapId == null)
				{
					_fragment.MovinMap = null;
				}
				else if (_googleMap != null && Movin.CurrentIsInitialized)
				{
					_fragment.MovinMap = MovinSDK.GetMap(movinMapId);
				}
			}
		}

		private void UpdateMovinFloor()
		{
			if (Element is FenveraMap map && _fragment != null)
			{
				_fragment.Floor = map.MovinFloor;
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			isDisposed = true;

			// The Movin subscription is disposed too, so no callback updates a dead fragment.
			Uninitialize();
			disposables.Dispose();
		}

		private void Uninitialize()
		{
			// Used both when the element is replaced and on disposal; it drops both references, so
			// the Update methods then find no fragment.
			if (_fragment != null)
			{
				Context.GetFragmentManager()
					.BeginTransaction()
					.Remove(_fragment)
					.CommitAllowingStateLoss();

				_fragment = null;
			}

			_googleMap = null;
		}
	}
}
