/*
 * Registered with the Xamarin.Forms DependencyService as the Android IPaybackApp, it opens the app
 * that handles the pbmobil scheme through a deep link, or a store listing when no handler exists.
 * NavigateToApp asks isPaybackAppInstalled which target to use and starts the activity from the
 * application context.
 */
using Real.PAYBACK.Integration.UI.Services;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Xamarin.Forms;
using Android.App;
using System;

[assembly: Dependency(typeof(Real.PAYBACK.Integration.UI.Droid.Services.PaybackAppRenderer))]

namespace Real.PAYBACK.Integration.UI.Droid.Services
{
    public class PaybackAppRenderer : IPaybackApp
    {
        public PaybackAppRenderer()
        {
        }
        string getBackLink()
        {
            // Joined in order: the selectcard link, a percent-encoded backlink, then the excid
            // parameter.
            string propurl = "pbmobil://selectcard?partnerShortName=YOUR_PARTNER_SHORT_NAME";
            string backlink = @"&backlink=http%3A%2F%2Fwww.shop.example%2Fwebservices%2Fdeeplink%2F%3Fuid%3D102%26SteuerParameter%3D20010%26Parameters%3D%27%5B%5D%27";
            string excid = @"&excid=YOUR_EXCID";

            return propurl + backlink + excid;
        }
        public void NavigateToApp()
        {
            Intent intent = new Intent(Intent.ActionView);
            if (isPaybackAppInstalled())
            {

                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                intent.SetData(Android.Net.Uri.Parse(getBackLink()));

            }
            else
            {
                // NewTask is set in both branches because the activity is started from the
                // application context rather than from an Activity.
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetData(Android.Net.Uri.Parse("market://details?id=de.payback.client.android"));

            }
            Android.App.Application.Context.StartActivity(intent);
        }


        public bool isPaybackAppInstalled()
        {

            Intent intent = new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse("pbmobil://"));
            // Any installed activity that accepts a pbmobil view intent counts, so only a count of
            // zero means no handler.
            int count = Android.App.Application.Context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Count;

            return count > 0;
        }
    }
}
