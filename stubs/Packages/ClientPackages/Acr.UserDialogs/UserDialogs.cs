// Stand-in for Acr.UserDialogs (not served): action sheets are shown through Xamarin.Forms' DisplayActionSheet, which
// the host shows and answers like any other; toasts are Android's toasts, which the host shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string itemIcon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = itemIcon;
        }

        public string Text { get; set; }

        public Action Action { get; set; }

        public string ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();

        public ActionSheetOption Cancel { get; set; }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>The sheets are Xamarin.Forms' own here, so the activity needs no keeping.</summary>
        public static void Init(Android.App.Activity activity)
        {
        }

        /// <summary>Shows the sheet; the action of the option chosen runs where the answer is given.</summary>
        public void ActionSheet(ActionSheetConfig config)
        {
            ActionSheetAsync(config.Title, config.Cancel?.Text, null, null, config.Options.Select(o => o.Text).ToArray()).ContinueWith(t =>
            {
                var chosen = config.Options.FirstOrDefault(o => o.Text == t.Result) ?? (t.Result == config.Cancel?.Text ? config.Cancel : null);
                chosen?.Action?.Invoke();
            }, TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>Shows the toast; it goes away by itself.</summary>
        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            var length = dismissTimer > TimeSpan.FromSeconds(2) ? Android.Widget.ToastLength.Long : Android.Widget.ToastLength.Short;
            Android.Widget.Toast.MakeText(Android.App.Application.Context, title, length).Show();
            return Disposable.Empty;
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            return Application.Current.MainPage.DisplayActionSheet(title, cancel, destructive, buttons);
        }
    }
}
