/*
 * Renders RootPage as a plain VisualElementRenderer. When an element is attached, it takes the
 * views from the element's GetHeader and GetFooter methods, inserts them among the page's internal
 * children and keeps references to both.
 */
using ZalteLin.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using Context = Android.Content.Context;
using AText = Android.Text;
using AWidget = Android.Widget;
using ATextView = Android.Widget.TextView;
using Xamarin.Forms.Internals;
using Android.Text.Style;
using Android.Graphics;
using ARelativeLayout = Android.Widget.RelativeLayout;
using Android.Views;
using Android.Widget;

namespace ZalteLin.Droid
{
    /// <summary>
    /// This renderer adds the header and the footer element of the RootPage to its children
    /// </summary>
    public class RootPageRenderer : VisualElementRenderer<RootPage>
    {
        public RootPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RootPage> e)
        {
            base.OnElementChanged(e);

            var view = e.NewElement;
            HeaderElement = view.GetHeader();
            FooterElement = view.GetFooter();


            ((IPageController)view).InternalChildren.Insert(HeaderIndex, HeaderElement);
            ((IPageController)view).InternalChildren.Insert(FooterIndex, FooterElement);
        }

        readonly int HeaderIndex;

        Xamarin.Forms.View HeaderElement;
        Xamarin.Forms.View FooterElement;

        readonly int FooterIndex = 1;
    }
}
