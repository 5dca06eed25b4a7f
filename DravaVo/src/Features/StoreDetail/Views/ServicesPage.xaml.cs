/*
 * Shows a modal page with a title, a title image and one centred label for each service string.
 * When the page's Height changes on iOS, the frame's bottom margin is set to the negative of the
 * bottom safe-area inset. Tapping the X records a "GoBack" analytics event and closes the modal.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;

using TortaRex;


using VelvaRia;
using DravaVo.Base.Views;

namespace DravaVo.Features.StoreDetail.Views
{

    public partial class ServicesPage : BaseContentPage
    {

        public ServicesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML elements exist before they are
        /// filled; each string in the list becomes one label, in list order.
        /// </summary>
        public ServicesPage(String title, String titleImage, List<String> list) : this()
        {
            TitleImageff.Source = titleImage;
            TitleLabel.Text = title;

            foreach(var service in list)
            {
                Label newService = new Label();
                newService.Text = service;
                newService.FontSize = 12;
                // Colour and font are bound as dynamic resources by key, so the labels follow
                // later changes to those resource entries.
                newService.SetDynamicResource(Label.TextColorProperty, "GrayDarkestColor");
                newService.SetDynamicResource(Label.FontFamilyProperty, "ProRegular");
                newService.HorizontalTextAlignment = TextAlignment.Center;
                ServicesStackLayout.Children.Add(newService);
            }
        }

        public void OnServicesFramePropertyChanged(Object sender, EventArgs e)
        {
            var TAG = $"{this}.OnCategoryFramePropertyChanged";

            try
            {
                var changedEvent = e as System.ComponentModel.PropertyChangedEventArgs;
                // Events that do not carry a property name are ignored.
                if (changedEvent == null) return;

                if (changedEvent.PropertyName.Equals("Height"))
                {
                    // When the inset is empty, the margin keeps its current value.
                    if (!Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>()).IsEmpty)
                    {
                        // For example, a bottom inset of 34 gives a bottom margin of -34.
                        SetSafeAreaInsetBottomOnIOS(-Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>()).Bottom);
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        public void SetSafeAreaInsetBottomOnIOS(double bottom)
        {
            var TAG = $"{this}.SetSafeAreaInsetBottomOnIOS";

            try
            {
                // The margin change is queued on the main thread, because layout properties are
                // set from the UI thread.
                Device.BeginInvokeOnMainThread(() => {

                    ServicesFrame.Margin = new Thickness(ServicesFrame.Margin.Left, ServicesFrame.Margin.Top, ServicesFrame.Margin.Right, bottom);
                });
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        public void OnXTapped(object sender, EventArgs e)
        {
            Analytics.Instance.OnNavigateTo("GoBack");
            Shell.Current.Navigation.PopModalAsync();
        }
    }
}
