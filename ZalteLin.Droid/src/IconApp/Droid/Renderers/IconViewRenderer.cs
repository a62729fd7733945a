/*
 * Shows an IconView as an Android ImageView whose drawable comes from the element's Source and is
 * tinted with its Foreground colour. OnElementChanged creates the native control on first
 * attachment and draws the icon, and OnElementPropertyChanged redraws it whenever Source or
 * Foreground changes. Each tinted drawable is built once per source and colour, stored in this
 * renderer's cache, and reused on later changes back to the same pair.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using IconApp.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(IconView), typeof(IconViewRenderer))]
namespace IconApp.Droid.Renderers
{
    public class IconViewRenderer : ViewRenderer<IconView, Android.Widget.ImageView>
    {
        bool _isDisposed;

        public IconViewRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call a no-op and also stops UpdateBitmap from
            // touching the control after disposal.
            if (_isDisposed)
            {
                //dont double dispose
                return;
            }
            _isDisposed = true;

            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<IconView> e)
        {
            base.OnElementChanged(e);

            // The ImageView is only created when no element was attached before, so a renderer
            // moved to a new element keeps its existing control.
            if (e.OldElement == null)
            {
                SetNativeControl(new Android.Widget.ImageView(Context));
            }
            UpdateBitmap(e.OldElement);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Source and Foreground lead to the same rebuild because the cached drawable depends
            // on both values.
            if (e.PropertyName == IconView.SourceProperty.PropertyName)
            {
                UpdateBitmap();
            }
            else if (e.PropertyName == IconView.ForegroundProperty.PropertyName)
            {
                UpdateBitmap();
            }
        }

        /// <summary>
        /// Kept by each renderer, since a drawable instance shows in one view only (its bounds and
        /// callback are that view's). It is keyed by source name and then by colour, so each tinted
        /// drawable is built once per view.
        /// </summary>
        private readonly Dictionary<string, Dictionary<Color, Drawable>> _drawableCache =
                                 new Dictionary<string, Dictionary<Color, Drawable>>();

        /// <summary>
        /// Looks up the drawable by source name and then by colour, and builds and caches it only
        /// on a miss. After setting the image, it tells Forms that the native size changed so
        /// layout is measured again for the new drawable.
        /// </summary>
        void UpdateBitmap(IconView previous = null)
        {
            // With a blank source or after disposal nothing happens, and the control keeps
            // whatever image it showed before.
            if (!_isDisposed && !string.IsNullOrWhiteSpace(Element.Source))
            {
                Drawable drawable = _drawableCache.GetValueOrDefault(Element.Source)?.GetValueOrDefault(Element.Foreground);
                if (drawable == null)
                {
                    // Drawables loaded from the same resource share their constant state; Mutate
                    // gives this one its own state so the tint does not spread to other users of
                    // that resource.
                    drawable = ResourceManager.GetDrawable(Context, Element.Source).Mutate();
                    // The lighting filter computes each colour channel as source × colour / 255 +
                    // colour, clamped to 255. With a channel value of 128, a black pixel becomes
                    // 128 and a white pixel becomes 255.
                    drawable.SetColorFilter(new Android.Graphics.LightingColorFilter(Element.Foreground.ToAndroid(), Element.Foreground.ToAndroid()));
                    // The lighting filter leaves the alpha channel unchanged, so the colour's
                    // alpha is applied through the drawable's Alpha instead.
                    drawable.Alpha = Element.Foreground.ToAndroid().A;
                    if (!_drawableCache.ContainsKey(Element.Source))
                    {
                        _drawableCache[Element.Source] = new Dictionary<Color, Drawable>();
                    }
                    _drawableCache[Element.Source][Element.Foreground] = drawable;
                }

                Control.SetImageDrawable(drawable);
                ((IVisualElementController)Element).NativeSizeChanged();
            }
        }
    }
}
