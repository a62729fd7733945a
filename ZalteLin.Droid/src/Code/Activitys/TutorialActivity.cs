/*
 * Shows a paged tutorial of five images in an ImageSwitcher. Back and Next buttons move one page,
 * and a row of pip buttons, one per image, jump straight to a page. currentImage is the shared
 * index: each handler greys the old pip, changes the index and the image, then tints the new pip.
 * Moving forward slides left and moving back slides right. Pressing Next on the last image opens
 * the main screen and closes the tutorial.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Java.Lang;
using System;
using Android.Graphics;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(Icon = "@drawable/Applogo", Label = "Smart",
#pragma warning disable CS0612 // Type or member is obsolete
             ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
#pragma warning restore CS0612 // Type or member is obsolete
    public class TutorialActivity : Activity, ViewSwitcher.IViewFactory
    {
        /// <summary>
        /// The order here is page order. The pip count and the last-page test in NextButton_Click
        /// both follow this array's length.
        /// </summary>
        private static readonly int[] imageResources = new[] { Resource.Drawable.Tutorial1, Resource.Drawable.Tutorial2,
                Resource.Drawable.Tutorial3, Resource.Drawable.Tutorial4, Resource.Drawable.Tutorial5
        };

        /// <summary>
        /// Tint for the pip of the current page; the other pips are light grey.
        /// </summary>
        private Color selectedPipColour = Color.ParseColor("#2D486A");

        /// <summary>
        /// Index into imageResources of the page on screen. The handlers keep it between 0 and
        /// Length - 1.
        /// </summary>
        private int currentImage = 0;
        private Button[] pageTickerButtons;

        private ImageButton prevButton, nextButton;
        private ImageSwitcher imageSwitcher;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();

            SetContentView(Resource.Layout.Tutorial1Layout);

            imageSwitcher = FindViewById<ImageSwitcher>(Resource.Id.imageSwitcher);
            // The factory is set before the first SetImageResource, so the switcher has views to
            // show the image in.
            imageSwitcher.SetFactory(this);
            imageSwitcher.SetInAnimation(this, Resource.Animation.slide_in_left);
            imageSwitcher.SetOutAnimation(this, Resource.Animation.slide_out_left);
            imageSwitcher.SetImageResource(imageResources[0]);

            nextButton = FindViewById<ImageButton>(Resource.Id.nextButton);
            nextButton.Click += NextButton_Click;

            prevButton = FindViewById<ImageButton>(Resource.Id.prevButton);
            // Hidden on page 0, since there is no earlier page.
            prevButton.Visibility = ViewStates.Gone;
            prevButton.Click += PrevButton_Click;

            pageTickerButtons = new Button[imageResources.Length];
            var pageTickerLayout = FindViewById<LinearLayout>(Resource.Id.pageTickerHolder);

            for (int i = 0; i < pageTickerButtons.Length; i++)
            {
                // Copies i so each pip's click handler keeps its own index. A C# for loop shares
                // one i across all iterations, so without the copy every handler would see its
                // final value.
                var j = i;
                var pip = new Button(this);
                pip.SetBackgroundResource(Resource.Drawable.CustomRoundedRectangle);

                // Each pip is 25 by 25 pixels with weight 1 and a 20-pixel margin on each side.
                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(25, 25, 1);
                layoutParams.SetMargins(20, 20, 20, 20);

                pip.LayoutParameters = layoutParams;
                pip.Background.SetTint(Color.LightGray);
                pip.Click += delegate
                {
                    PipClicked(j);
                };

                pageTickerButtons[i] = pip;
                pageTickerLayout.AddView(pip);
            }
            // Page 0 is shown first, so its pip starts selected.
            pageTickerButtons[0].Background.SetTintList(null);
            pageTickerButtons[0].Background.SetTint(selectedPipColour);
        }

        private void PrevButton_Click(object sender, EventArgs e)
        {
            imageSwitcher.SetInAnimation(this, Resource.Animation.slide_in_right);
            imageSwitcher.SetOutAnimation(this, Resource.Animation.slide_out_right);

            pageTickerButtons[currentImage].Background.SetTintList(null);
            pageTickerButtons[currentImage].Background.SetTint(Color.LightGray);

            // The pre-decrement moves the index before it is used. Back is only visible when
            // currentImage is above 0, so the index never goes below 0. For example, pressing Back
            // on page 1 shows page 0 and hides Back.
            imageSwitcher.SetImageResource(imageResources[--currentImage]);
            if (currentImage == 0)
            {
                prevButton.Visibility = ViewStates.Gone;
            }

            pageTickerButtons[currentImage].Background.SetTintList(null);
            pageTickerButtons[currentImage].Background.SetTint(selectedPipColour);
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            // With five images, currentImage 4 is the last page, so 4 + 1 == 5 leaves the tutorial
            // instead of moving on.
            if (currentImage + 1 == imageResources.Length)
            {
                StartActivity(typeof(MainScreenActivity));
                Finish();
            }
            else
            {
                pageTickerButtons[currentImage].Background.SetTintList(null);
                pageTickerButtons[currentImage].Background.SetTint(Color.LightGray);

                imageSwitcher.SetInAnimation(this, Resource.Animation.slide_in_left);
                imageSwitcher.SetOutAnimation(this, Resource.Animation.slide_out_left);

                // Any page reached by a forward step is past page 0, so Back is shown.
                prevButton.Visibility = ViewStates.Visible;

                imageSwitcher.SetImageResource(imageResources[++currentImage]);

                pageTickerButtons[currentImage].Background.SetTintList(null);
                pageTickerButtons[currentImage].Background.SetTint(selectedPipColour);
            }
        }
        
        private void PipClicked(int i)
        {
            // Tapping the current page's pip does nothing, so no animation plays.
            if (i == currentImage)
                return;

            pageTickerButtons[currentImage].Background.SetTintList(null);
            pageTickerButtons[currentImage].Background.SetTint(Color.LightGray);

            // A jump forward slides like Next, and a jump back slides like Back.
            if (i > currentImage)
            {
                imageSwitcher.SetInAnimation(this, Resource.Animation.slide_in_left);
                imageSwitcher.SetOutAnimation(this, Resource.Animation.slide_out_left);
            }
            else
            {
                imageSwitcher.SetInAnimation(this, Resource.Animation.slide_in_right);
                imageSwitcher.SetOutAnimation(this, Resource.Animation.slide_out_right);
            }

            // Back is shown on every page but the first, as the Back and Next buttons leave it.
            currentImage = i;
            prevButton.Visibility = currentImage == 0 ? ViewStates.Gone : ViewStates.Visible;

            imageSwitcher.SetImageResource(imageResources[currentImage]);

            pageTickerButtons[currentImage].Background.SetTintList(null);
            pageTickerButtons[currentImage].Background.SetTint(selectedPipColour);
        }

        /// <summary>
        /// The switcher calls this for each of its child views. Each view fills the switcher and
        /// scales the image to fit inside it, keeping its proportions.
        /// </summary>
        public View MakeView()
        {
            ImageView view = new ImageView(this);
            view.SetScaleType(ImageView.ScaleType.FitCenter);
            view.LayoutParameters = new ImageSwitcher.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            return view;
        }
    }
}
