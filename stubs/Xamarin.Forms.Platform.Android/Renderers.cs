// Stands in for the renderer bases of Xamarin.Forms.Platform.Android that the app's renderers
// derive from: a renderer is a native view group that shows one Forms element.
using System;
using Android.Content;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }

		public TElement NewElement { get; }
	}

	public class VisualElementRenderer<TElement> : ViewGroup where TElement : VisualElement
	{
		public VisualElementRenderer(Context context) : base(context)
		{
		}

		public TElement Element { get; private set; }

		public void SetElement(TElement element)
		{
			var oldElement = Element;
			Element = element;
			OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
		}
	}
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	/// <summary>Shows a carousel's pages in a pager the user swipes.</summary>
	public class CarouselPageRenderer : VisualElementRenderer<CarouselPage>
	{
		public CarouselPageRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<CarouselPage> e)
		{
			if (e.NewElement != null && ChildCount == 0)
			{
				AddView(new FormsViewPager(Context));
			}
		}
	}

	internal class FormsViewPager : AndroidX.ViewPager.Widget.ViewPager
	{
		public FormsViewPager(Context context) : base(context)
		{
		}

		/// <summary>Whether a swipe turns the page.</summary>
		public bool EnableGesture { get; set; } = true;
	}
}

namespace Xamarin.Forms.Platform.Android.FastRenderers
{
	public class LabelRenderer : global::Android.Widget.TextView
	{
		public LabelRenderer(Context context) : base(context)
		{
		}

		[Obsolete("This constructor is obsolete as of version 2.5. Please use LabelRenderer(Context) instead.")]
		public LabelRenderer() : base(Forms.Context)
		{
		}
	}
}
