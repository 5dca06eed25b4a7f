using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Tests.AndroidHost
{
    public class HeadlessFormsTests
    {
        private class Model : BindableObject
        {
            public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Model));

            public string Text
            {
                get => (string)GetValue(TextProperty);
                set => SetValue(TextProperty, value);
            }
        }

        private class HostActivity : FormsAppCompatActivity
        {
            private readonly Page _page;

            public HostActivity(Page page)
            {
                _page = page;
            }

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // Forms.Init needs the activity, so it follows base.OnCreate and comes before
                // LoadApplication.
                Forms.Init(this, savedInstanceState);
                LoadApplication(new Xamarin.Forms.Application { MainPage = _page });
            }
        }

        [Fact]
        public async Task BoundPageTicksAndAlertsOnTheMainThreadUntilTheHostAnswers()
        {
            var model = new Model { Text = "start" };
            var label = new Label();
            label.SetBinding(Label.TextProperty, nameof(Model.Text));
            var page = new ContentPage { Content = label, BindingContext = model };
            Task<bool> answer = null;
            try
            {
                // Posting to the main looper makes the activity creation and the timer start on
                // the main thread.
                new Handler(Looper.MainLooper).Post(() =>
                {
                    // OnCreate is run directly on this instance, without the system starting an
                    // activity.
                    new Instrumentation().CallActivityOnCreate(new HostActivity(page), null);
                    Device.StartTimer(TimeSpan.FromMilliseconds(10), () =>
                    {
                        // The label records whether the timer callback ran off the main thread;
                        // the test expects "ticked".
                        model.Text = Device.IsInvokeRequired ? "off the main thread" : "ticked";
                        answer = page.DisplayAlert("Store", "Change the store?", "Yes", "No");
                        // Returning false stops the timer after one tick.
                        return false;
                    });
                });

                Assert.True(Wait.For(() => PopupManager.Open.Any(p => p.Title == "Store")));
                Assert.Equal("ticked", label.Text);
                // The alert stays pending until the popup is answered.
                Assert.False(answer.IsCompleted);
                PopupManager.Open.Single(p => p.Title == "Store").Answer("Yes");
                Assert.True(Wait.For(() => answer.IsCompleted));
                Assert.True(await answer);
            }
            finally
            {
                // These are cleared in finally, so later tests don't keep main-thread settings
                // left by this host.
                StandIn.MainThreadDispatcher = null;
                StandIn.IsMainThread = null;
            }
        }
    }
}
