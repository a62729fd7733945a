/*
 * Shows the Google Play subscription plans, marks the ones this account already owns, lets the
 * user buy one and reports purchases to the app server so the stored subscription expiry can be
 * updated. OnCreate shows a loading screen and runs UpdateItemList on a worker thread. That method
 * fetches the products, the active purchases and the user's email, then posts UpdateLayout to the
 * main thread to build the plan list. The refresh button runs UpdateCurrentSubscription instead,
 * and a plan's buy button runs PurchaseItem. Both re-send or record purchases on the server and
 * then rebuild the layout. The product and purchase lists are static, so they are shared by every
 * instance of the activity and survive it; UI changes from worker threads are posted through a
 * Handler on the main looper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Controllers.CaregiverControllers;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(Icon = "@drawable/Applogo", Label = "Smart", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SubscriptionActivity : Activity
    {
        /// <summary>
        /// Read by the Continue button, OnBackPressed and UpdateLayout. Because it is static,
        /// whatever value it holds also applies to the next instance of this activity.
        /// </summary>
        public static Type redirectType
        {
            get;
            set;
        }
        /// <summary>
        /// Null until UpdateItemList stores a product list; UpdateLayout iterates it, so it must be
        /// set before UpdateLayout runs.
        /// </summary>
        static List<InAppBillingProduct> currecntAvalableSubscriptions = null;
        /// <summary>
        /// Holds the purchases returned by GetPurchases plus any made in PurchaseItem.
        /// UpdateCurrentSubscription refetches only when it is null or empty, so a non-empty list
        /// from an earlier instance is reused as is.
        /// </summary>
        static List<InAppBillingPurchase> currentPurchases = null;
        Toast notifcationTost;
        RelativeLayout loadingScreen;
        Button refreshButton;
        /// <summary>
        /// Compared with each purchase's Payload to tell whether a subscription belongs to this
        /// account, since PurchaseItem sends the email as the purchase payload.
        /// </summary>
        string usersEmail = null;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            // Registers this activity with CrossCurrentActivity before any billing call, so
            // plugins that look up the current activity find this one.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            // A single Toast is reused, so a new message replaces the text on screen instead of
            // queuing another toast.
            notifcationTost = Toast.MakeText(this, "", ToastLength.Long);
            SetContentView(Resource.Layout.AddSubscription);
            refreshButton = FindViewById<Button>(Resource.Id.subscriptionActivityRefreshButton);
            
            refreshButton.Click += RefreshButton_Click;
            loadingScreen = FindViewById<RelativeLayout>(Resource.Id.subscriptionActivityLoadingScreen);
            FindViewById<Button>(Resource.Id.subscriptionActivityContinue).Click += ContinuButton_Click;
            // Called directly because OnCreate runs on the UI thread; the network work in
            // UpdateItemList runs off that thread and posts its UI changes back.
            ShowLoadingScreen();
            Task.Run(UpdateItemList);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Passes the result to the billing implementation so a purchase flow started by
            // PurchaseItem can complete.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }
        public override void OnBackPressed()
        {
            // Redirects only while the stored expiry lies in the future and a target is set.
            // Clearing redirectType stops a later instance from redirecting again; in every case
            // this activity finishes.
            if (AuthenticationStore.SubscriptionTime > DateTime.UtcNow && redirectType != null)
            {
                StartActivity(redirectType);
                redirectType = null;
            }
            Finish();
        }

        private void ContinuButton_Click(object sender, EventArgs e)
        {
            // The Continue button is only made visible by UpdateLayout when the subscription is
            // active and redirectType is non-null.
            StartActivity(redirectType);
            Finish();
        }

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            ShowLoadingScreen();
            Task.Run(UpdateCurrentSubscription);
        }

        private void UpdateLayout()
        {
            
            var subscriptionContainer = FindViewById<LinearLayout>(Resource.Id.subscriptionActivityContainer);
            // The container is rebuilt from scratch on each call, so repeated calls after a
            // refresh or a purchase do not duplicate the rows.
            subscriptionContainer.RemoveAllViews();
            // The heading shows the next renewal date when the expiry is in the future; otherwise
            // it shows the free-trial welcome text.
            if (AuthenticationStore.SubscriptionTime > DateTime.UtcNow)
            {
                var topTextView = new TextView(this, null, Resource.Style.TitlePageTextView)
                {
                    Gravity = GravityFlags.Center
                };
                topTextView.SetTextAppearance(Resource.Style.SMARTLabelTextAlignCenter);
                topTextView.Text = "Next Renewal is " + AuthenticationStore.SubscriptionTime.ToShortDateString();
                subscriptionContainer.AddView(topTextView);

            } else
            {
                var topTextView = new TextView(this, null, Resource.Style.TitlePageTextView)
                {
                    Gravity = GravityFlags.Center
                };
                topTextView.SetTextAppearance(Resource.Style.SMARTLabelTextAlignCenter);
                topTextView.SetLines(3);
                topTextView.Text = "Welcome to SMART and your free 14 day trial. \n To access the free trial you will first have to choose one of our subscription plans \n (this can be canceled at any time via Google Play Store) ";
                subscriptionContainer.AddView(topTextView);
            }
            // Both layout-parameter objects are shared by every view created in the loop below.
            var innerPdding = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            innerPdding.SetMargins(15, 15, 15, 15);
            var buttonPdding = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            buttonPdding.SetMargins(15, 15, 15, 15);
            
            // Each product adds three views to the container: its name, its description and an
            // action button.
            foreach (var subscription in currecntAvalableSubscriptions)
            {
                
                var subscriptionNameTextView = new TextView(this, null, Resource.Style.TitlePageTextView)
                {
                    Gravity = GravityFlags.Center,
                    LayoutParameters = innerPdding

                };
                subscriptionNameTextView.SetTextAppearance(Resource.Style.SMARTBoldLabelTextAlignCenter);
                subscriptionNameTextView.Text = subscription.Name;
                var subscriptionDecriptionTextView = new TextView(this, null, Resource.Style.TitlePageTextView)
                {
                    Gravity = GravityFlags.Center,
                    LayoutParameters = innerPdding

                };
                subscriptionDecriptionTextView.SetTextAppearance(Resource.Style.SMARTLabelTextAlignCenter);
                subscriptionDecriptionTextView.Text = subscription.Description;
                var button = new Button(this, null, Resource.Style.ForwardButton)
                {
                    LayoutParameters = buttonPdding
                };
                button.SetPadding(25, 25, 25, 25);
                button.SetBackgroundResource(Resource.Drawable.SMARTButtonBlue);
                button.Gravity = GravityFlags.CenterHorizontal;
                // An owned product gets no click handler, so it cannot be bought again. Its label
                // depends on whether the stored purchase payload equals this user's email.
                if (currentPurchases.Any(e => e.ProductId == subscription.ProductId))
                {
                    if (currentPurchases.Find(e => e.ProductId == subscription.ProductId).Payload == usersEmail)
                    {
                        button.Text = "Your current subscription";
                    }
                    else
                    {
                        button.Text = "Subscribed on another account";
                    }
                }
                else
                {
                    // Shows the introductory price when the product has one, otherwise the regular
                    // localized price.
                    button.Text = "Buy " + (subscription.HasIntroductoryPrice ? subscription.LocalizedIntroductoryPrice : subscription.LocalizedPrice);
                    // A foreach variable is a fresh variable on each iteration, so each button's
                    // handler buys its own product.
                    button.Click += async (object sender, EventArgs e) =>
                    {
                        ShowLoadingScreen();
                        await PurchaseItem(subscription.ProductId);
                    };
                }

                subscriptionContainer.AddView(subscriptionNameTextView);
                subscriptionContainer.AddView(subscriptionDecriptionTextView);
                subscriptionContainer.AddView(button);
            }
            HideLoadingScreen();
            if(AuthenticationStore.SubscriptionTime > DateTime.UtcNow && redirectType != null)
            {
                FindViewById<Button>(Resource.Id.subscriptionActivityContinue).Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Posts to the main looper, so worker threads can call it; it reuses the single toast.
        /// </summary>
        private void ShowToast(string message)
        {
            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    notifcationTost.SetText(message);
                    notifcationTost.Show();
                });
            }
        }
        /// <summary>
        /// Maps a product ID to a subscription length by substring, checked in order. For example,
        /// "06_month_standard" contains "06" and gives 186 days. An ID containing both "01" and
        /// "12" would match "01" first and give 31 days, and an ID with none of the four codes
        /// gives 1 day.
        /// </summary>
        private TimeSpan GetTimespanFromType(string subscriptionType)
        {
            if (subscriptionType.Contains("01")) return TimeSpan.FromDays(31);
            if (subscriptionType.Contains("03")) return TimeSpan.FromDays(93);
            if (subscriptionType.Contains("06")) return TimeSpan.FromDays(186);
            if (subscriptionType.Contains("12")) return TimeSpan.FromDays(365);
            return TimeSpan.FromDays(1);
        }
        private void HideLoadingScreen()
        {
            // Posted to the main looper so worker threads can call it. ShowLoadingScreen is not
            // posted, so it must be called on the UI thread.
            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    loadingScreen.Visibility = ViewStates.Gone;
                    refreshButton.Visibility = ViewStates.Visible;
                });
            }
        }
        private void ShowLoadingScreen()
        {
            loadingScreen.Visibility = ViewStates.Visible;
            refreshButton.Visibility = ViewStates.Invisible;
        }
        /// <summary>
        /// Refetches purchases only if none are cached, then fetches the email only if it is
        /// unknown. It then sends to the server the first purchase whose payload matches the email.
        /// </summary>
        private async Task UpdateCurrentSubscription()
        {
            if (currentPurchases == null || currentPurchases.Count == 0)
            {
                currentPurchases = new List<InAppBillingPurchase>();
                var currentSubs = await GetPurchases();
                if(currentSubs != null)
                {
                    currentPurchases.AddRange(currentSubs);
                }
                
            }
            if (usersEmail == null || usersEmail.Length == 0)
            {
                usersEmail = await DatabaseController.FetchNonTypedData("api/Account/GetEmail", null, AuthenticationStore.instance);
            }

            // The loop stops after the first matching purchase whose post returns non-null, even
            // if the reply fails to parse; a null reply moves on to the next matching purchase.
            foreach(var purchase in currentPurchases)
            {
                if(purchase.Payload == usersEmail)
                {
                    var postResult = await DatabaseController.PostEntry<AccountUserSubscription>(new AccountUserSubscription()
                    {
                        platform = 2,
                        PurchaseId = purchase.Id,
                        PurchaseToken = purchase.PurchaseToken,
                        renuewing = purchase.AutoRenewing,
                        Type = purchase.ProductId
                    },AuthenticationStore.instance);
                    if (postResult != null)
                    {
                        // The server reply is a date wrapped in quotes; the quotes are stripped so
                        // DateTime.TryParse can read it.
                        postResult = postResult.Replace("\"", "");


                        if (!DateTime.TryParse(postResult, out DateTime t)) break;
                        AuthenticationStore.SubscriptionTime = t;
                        ShowToast("Subscription Updated");
                    break; }
                }
            }
            
            HideLoadingScreen();
            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    UpdateLayout();
                });
            }
        }

        /// <summary>
        /// Loads the products, the purchases and the email, then rebuilds the layout on the main
        /// thread.
        /// </summary>
        private async Task UpdateItemList()
        {
            var items = await GetInAppBillingProducts();
            // Without products there is nothing to show, so the activity shows a toast and
            // finishes on the UI thread.
            if(items == null)
            {
                using (var handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() =>
                    {
                        notifcationTost.SetText("Unable to connect to googlePlay, please check your internet connection");
                        notifcationTost.Show();
                        Finish();
                    });
                }
                return;
            }
            currecntAvalableSubscriptions = items;
            var purchases = await GetPurchases();
            if (purchases == null)
            {
                // On a failed purchase fetch, the cached list is kept, or an empty one is created,
                // so UpdateLayout can still iterate it.
                ShowToast("Unable to get current subscriptions, Please try again by pressing the get purchases button");
                HideLoadingScreen();
                if (currentPurchases == null)
                {
                    currentPurchases = new List<InAppBillingPurchase>();
                }
            }
            else
            {
                if(currentPurchases == null)
                {
                    currentPurchases = new List<InAppBillingPurchase>();
                }
                else
                {
                    // On success the cached list's contents are replaced rather than appended to.
                    currentPurchases.Clear();
                }
                currentPurchases.AddRange(purchases);
           
            }
            usersEmail = await DatabaseController.FetchNonTypedData("api/Account/GetEmail", null, AuthenticationStore.instance);
            
            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    UpdateLayout();
                });
            }
        }
        /// <summary>
        /// Buys one subscription, records it locally and on the server, then rebuilds the layout.
        /// The early returns for no connection or a null purchase hide the loading screen but skip
        /// the rebuild. The finally block still runs on those returns.
        /// </summary>
        private async Task PurchaseItem(string skuString)
        {
            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();

                if (!connected)
                {
                    //we are offline or can't connect, don't try to purchase
                    ShowToast("Failed to connect to play store. Please check internet connection");
                    HideLoadingScreen();
                    await CrossInAppBilling.Current.DisconnectAsync();
                    return;
                }
                var usersEmail = await DatabaseController.FetchNonTypedData("api/Account/GetEmail", null, AuthenticationStore.instance);
                // Passing the email as payload is what later lets UpdateLayout and
                // UpdateCurrentSubscription match purchases to this account.
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(skuString, ItemType.Subscription, usersEmail);

                //possibility that a null came through.
                if (purchase == null)
                {
                    ShowToast("Purchase Unsuccessful");
                    HideLoadingScreen();
                    await CrossInAppBilling.Current.DisconnectAsync();
                    return;
                    //did not purchase
                }
                else
                {
                    // The purchase is added before the server post, so the rebuilt layout marks it
                    // as owned even if the server cannot be reached.
                    currentPurchases.Add(purchase);
                    //purchased!
                    var accountUpdateResult = await DatabaseController.PostEntry<AccountUserSubscription>(new AccountUserSubscription()
                    {
                        platform = 2,
                        PurchaseId = purchase.Id,
                        PurchaseToken = purchase.PurchaseToken,
                        renuewing = purchase.AutoRenewing,
                        Type = redirectType == typeof(StartUpWizardActivity) ? purchase.ProductId+ " trial" :purchase.ProductId
                    }, AuthenticationStore.instance);
                    if (accountUpdateResult != null)
                    {
                        accountUpdateResult = accountUpdateResult.Replace("\"", "");
                        if (DateTime.TryParse(accountUpdateResult, out DateTime t))
                        {
                            AuthenticationStore.SubscriptionTime = t;
                        }
                        else
                        {
                            // If the server replies but the reply is not a date, the expiry is
                            // estimated. For example, a "03_month_standard_test" purchase gets its
                            // transaction date plus 93 days. When the reply is null, the expiry is
                            // left unchanged and the user is asked to refresh.
                            AuthenticationStore.SubscriptionTime = purchase.TransactionDateUtc + GetTimespanFromType(purchase.ProductId);
                        }
                    }
                    else
                    {
                        ShowToast("Unable to connect to SMART server, If purchase succeeded press the refresh button");
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Errors are reported to App Center Crashes and the user is shown a toast; the
                // layout is still rebuilt afterwards.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                ShowToast("An Error Occurred While trying to purchase this item. Please try Again");
            }
            finally
            {
                //Disconnect, it is okay if we never connected
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    UpdateLayout();
                });
            }
        }
        /// <summary>
        /// Returns the product info for the four fixed subscription IDs, null on a failed
        /// connection or an exception, and possibly an empty list if the store returns none.
        /// </summary>
        private async Task<List<InAppBillingProduct>> GetInAppBillingProducts()
        {
            var currentProducts = new List<InAppBillingProduct>();

            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();

                if (!connected)
                {
                    //we are offline or can't connect, don't try to purchase
                    ShowToast("Failed to connect to play store. Please check internet connection");
                    HideLoadingScreen();
                    await CrossInAppBilling.Current.DisconnectAsync();
                    return null;
                }
                currentProducts.AddRange(await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.Subscription, new string[] { "01_month_standard_test", "03_month_standard_test", "06_month_standard", "12_month_standard" }));
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                ShowToast("An Error Occurred While trying to get subscription plans. Please try Again");
                currentProducts = null;
            }
            finally
            {
                //Disconnect, it is okay if we never connected
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            return currentProducts;

        }
        /// <summary>
        /// Returns the subscriptions that count as active, null on a failed connection or an
        /// exception, and possibly an empty list.
        /// </summary>
        private async Task<List<InAppBillingPurchase>> GetPurchases()
        {
            var activeSubscriptions = new List<InAppBillingPurchase>();
            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();

                if (!connected)
                {
                    //we are offline or can't connect, don't try to purchase
                    ShowToast("Failed to connect to play store. Please check internet connection");
                    HideLoadingScreen();
                    await CrossInAppBilling.Current.DisconnectAsync();
                    return null;
                }
                
                var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
                foreach(var subscription in purchases)
                {
                    // A purchase is kept if it auto-renews, if its state has any of the Deferred,
                    // FreeTrial, Purchasing or Restored flags set, or if its state equals
                    // Purchased.
                    if(subscription.AutoRenewing || (subscription.State & (PurchaseState.Deferred | PurchaseState.FreeTrial | PurchaseState.Purchasing | PurchaseState.Restored)) != 0 || subscription.State == PurchaseState.Purchased)
                    {
                        activeSubscriptions.Add(subscription);
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                ShowToast("An Error Occurred While trying to purchase this item. Please try Again");
                activeSubscriptions = null;
            }
            finally
            {
                //Disconnect, it is okay if we never connected
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            return activeSubscriptions;
        }
       
    }
}
