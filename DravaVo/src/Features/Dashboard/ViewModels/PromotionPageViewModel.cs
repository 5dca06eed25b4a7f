using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DravaVo.Base.Hybrid;
using DravaVo.Base.ViewModels;
using DravaVo.Features.Dashboard.Hybrid;
using Real.MELBENO;
using VelreVel.AppBackend.Model;
using VelvaRia;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DravaVo.Features.Dashboard.ViewModels
{
    /// <summary>
    /// View model of the promotion page (route PromotionPage?FeedItemId=..): the web game behind a DiscountRedeemable
    /// ad (its Link), opened with the signed-in customer's access token. The intro frame covers the web view until
    /// the game's page has loaded.
    /// </summary>
    public class PromotionPageViewModel : ViewModelBase, IQueryAttributable
    {
        private readonly PromotionScriptManager _scriptManager = new PromotionScriptManager();

        private string _feedItemId;
        public string FeedItemId
        {
            get { return _feedItemId; }
            set { SetProperty(ref _feedItemId, value); }
        }

        private string _webViewURL;
        public string WebViewURL
        {
            get { return _webViewURL; }
            set { SetProperty(ref _webViewURL, value); }
        }

        private bool _isIntroVisible = true;
        public bool IsIntroVisible
        {
            get { return _isIntroVisible; }
            set { SetProperty(ref _isIntroVisible, value); }
        }

        private bool _isPlayoutVisible;
        public bool IsPlayoutVisible
        {
            get { return _isPlayoutVisible; }
            set { SetProperty(ref _isPlayoutVisible, value); }
        }

        /// <summary>
        /// Get-only: the view's ScriptManager binding (OneWayToSource) cannot replace it.
        /// </summary>
        public IScriptManager ScriptManager => _scriptManager;

        /// <summary>
        /// Handed over by the web view (OneWayToSource) to run JavaScript on the game's page.
        /// </summary>
        public Func<string, Task<string>> EvaluateJavascript
        {
            get { return _scriptManager.EvaluateJavaScript; }
            set { _scriptManager.EvaluateJavaScript = value; }
        }

        public void ApplyQueryAttributes(IDictionary<string, string> query)
        {
            if (query != null && query.TryGetValue("FeedItemId", out var feedItemId))
            {
                FeedItemId = feedItemId;
            }
        }

        public async void OnPageAppearing(EventArgs args)
        {
            string tag = $"{this}.OnPageAppearing";
            try
            {
                IsPlayoutVisible = false;
                IsIntroVisible = true;
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["AppShellOfflineAlertTitle"],
                        (string)Application.Current.Resources["AppShellOfflineAlertMessage"],
                        (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    return;
                }

                var ads = (Gateway.Instance.CurrentOfferAdvertisements?.Items ?? new List<AdvertisementModel>())
                    .Concat(Gateway.Instance.CurrentPaybackAdvertisements?.Items ?? new List<AdvertisementModel>());
                var promotion = ads.FirstOrDefault(a => a.Id == FeedItemId && a.FeedItemType == FeedItemType.DiscountRedeemable);
                if (promotion == null || string.IsNullOrEmpty(promotion.Link))
                {
                    Track.Warning(tag, $"No promotion for feed item {FeedItemId}");
                    return;
                }
                _scriptManager.GameUrl = promotion.Link;
                WebViewURL = $"{promotion.Link}?token={Uri.EscapeDataString(UserManager.Instance.Token?.AccessToken ?? "")}";
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public void OnPageDisappearing(EventArgs args)
        {
            IsPlayoutVisible = false;
            _scriptManager.Dispose();
        }

        /// <summary>
        /// The game shows once its own page has loaded; a failed load or another page keeps the intro.
        /// </summary>
        public void OnNavigated(WebNavigatedEventArgs e)
        {
            string tag = $"{this}.OnNavigated";
            try
            {
                _scriptManager.CurrentUrl = e.Url;
                IsPlayoutVisible = e.Result == WebNavigationResult.Success && _scriptManager.IsGamePage;
                IsIntroVisible = !IsPlayoutVisible;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
