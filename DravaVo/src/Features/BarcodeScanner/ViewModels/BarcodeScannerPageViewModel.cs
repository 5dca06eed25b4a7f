/*
 * View model for a modal barcode scanning page. A scan triggers a product search through Gateway,
 * and the answer comes back later as a BarcodeSearchResultReceivedEvent on the message bus. The
 * constructor subscribes to that event before any scan can happen. The scan command starts at most
 * one search per page session. The result handler turns the answer into display text, asks the
 * user whether to add it to the shopping list named by ShoppingListName, records analytics and
 * closes the page, which also removes the subscription.
 */
using EventBus;
using EventBus.Interfaces;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Resources;
using VelvaRia;
using VelvaRia.BarcodeSearch.Models;
using VelvaRia.Events;
using VelvaRia.WeeklyOffers.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;

namespace DravaVo.Features.BarcodeScanner.ViewModels
{
    public partial class BarcodeScannerPageViewModel : ViewModelBase
    {
        public BarcodeScannerPageViewModel()
        {
            SubscribeEvents();
            SetupCommands();
            IsScanning = true;
            ShoppingListName = "";
        }
        #region EventBus
        /// <summary>
        /// Kept so UnSubscribeEvents can remove exactly this handler from the bus.
        /// </summary>
        public ISubscription<BarcodeSearchResultReceivedEvent> BarcodeSearchResultReceivedEventSub;
        public void SubscribeEvents()
        {
            // The view model's ToString plus the method name forms a tag that identifies the
            // source in Track.Exception reports; the same pattern repeats in every method.
            string FN = this?.ToString() + ".SubscribeEvents";
            try
            {
                BarcodeSearchResultReceivedEventSub = MessageBus.Instance.Subscribe<BarcodeSearchResultReceivedEvent>(OnBarcodeSearchResultReceived);
            }
            catch (Exception ex)
            {
                Track.Exception(FN, ex);
            }
        }
        public void UnSubscribeEvents()
        {
            string FN = this?.ToString() + ".UnSubscribeEvents";
            try
            {
                MessageBus.Instance.UnSubscribe(BarcodeSearchResultReceivedEventSub);
            }
            catch (Exception ex)
            {
                Track.Exception(FN, ex);
            }
        }

        #endregion

        #region Commands
        public void SetupCommands()
        {
            string FN = this?.ToString() + ".SetupCommands";
            try
            {
                OnBarcodeScannedCommand = new Command(OnBarcodeScannedCommandAction);
            }

            catch (Exception ex)
            {
                Track.Exception(FN, ex);
            }
        }
        public ICommand OnBarcodeScannedCommand { get; private set; }
        /// <summary>
        /// Runs for every scan the page reports, but only the first scan reaches the search,
        /// because IsScanning is true only until this method has run once.
        /// </summary>
        private void OnBarcodeScannedCommandAction()
        {
            string FN = this?.ToString() + ".OnBarcodeScanned";
            try
            {

                // The loading dialog is shown on the UI thread and stays until
                // OnBarcodeSearchResultReceived hides it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadingDialog.ShowDialog();
                });

                // Result.Text is the scanned code held in the Result property, and it is what gets
                // searched.
                if (IsScanning)
                    Gateway.Instance.BarcodeSearch.SearchBarcodeProduct(Result.Text);
                IsScanning = false;
            }
            catch (Exception ex)
            {
                Track.Exception(FN, ex);
            }
        }
        public void ClosePage()
        {
            string FN = this?.ToString() + ".ClosePage";
            try
            {
                // Unsubscribing before popping the page means a later search result no longer
                // reaches this view model.
                UnSubscribeEvents();
                TortaRex.Analytics.Instance.OnNavigateTo("GoBack", null);
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Track.Exception(FN, ex);
            }
        }

        #endregion
        public void SetHeaderBackgroundColor()
        {
            string FN = this?.ToString();
            try
            {
                // A store whose MarktIndicator contains "Markthalle" gets the OffCanvasColor
                // resource, and any other store gets PrimaryColor. If a key is missing or is not a
                // Color, the cast throws, the exception is tracked and HeaderBackgroundColor keeps
                // its old value.
                if (Gateway.Instance.MyStore.MarktIndicator.Contains("Markthalle"))
                {
                    HeaderBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["OffCanvasColor"];
                }
                else
                {
                    HeaderBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                }
            }
            catch (Exception ex)
            {
                Track.Exception(FN + ".SetHeaderBackgroundColor", ex);
            }
        }
        private bool _isScanning;
        public bool IsScanning
        {
            get { return _isScanning; }
            set { SetProperty(ref _isScanning, value); }
        }
        private string _shoppingListName;
        public string ShoppingListName
        {
            get { return _shoppingListName; }
            set { SetProperty(ref _shoppingListName, value); }
        }
        private Result _result;
        public Result Result
        {
            get { return _result; }
            set { SetProperty(ref _result, value); }
        }

        public string Barcode { get; set; }
        private Color _headerBackgroundColor;
        public Color HeaderBackgroundColor
        {
            get { return _headerBackgroundColor; }
            set { SetProperty(ref _headerBackgroundColor, value); }
        }

        /// <summary>
        /// The product text is computed on the calling thread, and all dialogs are marshalled to
        /// the main thread.
        /// </summary>
        public async void OnBarcodeSearchResultReceived(BarcodeSearchResultReceivedEvent obj)
        {
            string productName;
            string FN = this?.ToString() + ".OnBarcodeSearchResultReceived";
            try
            {
                productName = CheckBarcodeSearchResult(obj);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    LoadingDialog.HideDialog();
                    // A null result (when the check threw) and an empty result (an unknown result
                    // type) both lead to the "no product found" path.
                    if (string.IsNullOrWhiteSpace(productName))
                    {
                        await App.Current.MainPage.DisplayAlert((string)App.Current.Resources["ViewsBarcodeScannerPageNoProductFoundAlertText"], "", (string)App.Current.Resources["ViewsBaseDefaultOkButtonText"]);

                        // Track Event!
                        TortaRex.Analytics.Instance.OnCustomEvent(CustomEvents.BarcodeScannerScanFail, null);
                    }
                    else
                    {
                        // DisplayAlert returns true only when the shopping list answer (the accept
                        // button) is chosen. Cancel skips the add but still records the scan as a
                        // success.
                        if (await App.Current.MainPage.DisplayAlert(productName, "", (string)App.Current.Resources["ViewsBarcodeScannerPageProductPromptAnswerShoppinglist"], (string)App.Current.Resources["ViewsBarcodeScannerPageProductPromptAnswerCancel"]))
                        {
                            // The product is built from an Angebote whose Titel is the whole
                            // display text, so an AaaS hit carries its price line into the list
                            // entry.
                            MessageBus.Instance.Publish(new AddProductToShoppingListEvent(new Product(new QualaLia.Schemas.Offers.Angebote { Titel = productName }), ShoppingListName, true, true));

                            // Track Event!
                            TortaRex.Analytics.Instance.OnCustomEvent(CustomEvents.ShoppinglistAddToList, null);
                        }

                        Dictionary<string, string> ResultPropertyCollection = new Dictionary<string, string>
                        {
                            { CustomEventProperties.BarcodeScannerResult, productName },
                        };
                        // Track Event!
                        TortaRex.Analytics.Instance.OnCustomEvent(CustomEvents.BarcodeScannerScanSuccess, ResultPropertyCollection);
                    }
                    // Runs after whichever alert was shown has been dismissed, so the page closes
                    // in both the found and not-found cases.
                    ClosePage();
                });
            }
            catch (Exception ex)
            {
                Track.Exception(FN, ex);
            }
        }

        /// <summary>
        /// Chooses the text by the runtime type of Item2 in the event's result tuple. For an AaaS
        /// result the first product is used, and its price has its decimal point turned into a
        /// comma. For example, Titel "Milch" and Preis "1.19" give "Milch\r\nPreis: € 1,19". A GTIN
        /// result gives its Name, and any other type gives "".
        /// </summary>
        private string CheckBarcodeSearchResult(BarcodeSearchResultReceivedEvent obj)
        {
            string FN = this?.ToString() + ".CheckBarcodeSearchResult";
            try
            {
                if (obj.Result.Item2 is AaaSResultJSON)
                {
                    var aaaSProducts = (obj.Result.Item2 as AaaSResultJSON).Products;
                    var aaaSProduct = aaaSProducts?.FirstOrDefault();
                    // With no products, aaaSProduct is null and this line throws, which ends in
                    // the catch below.
                    var priceText = aaaSProduct.Preis.Replace('.', ',');
                    return $"{aaaSProduct.Titel}\r\nPreis: € {priceText}";
                }
                if (obj.Result.Item2 is GTINResultJSON)
                {
                    return (obj.Result.Item2 as GTINResultJSON)?.Name;
                }
                return "";
            }
            catch (Exception ex)
            {
                Track.Exception(FN, ex);
                // A null return is treated by the caller the same way as "no product found".
                return null;
            }
        }
    }
}
