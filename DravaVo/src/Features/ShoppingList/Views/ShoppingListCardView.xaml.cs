/*
 * A shopping list card that sizes its frame from the screen width and, when tapped, either
 * publishes a create-list event or opens the tapped list in a new page. Taps are ignored while the
 * parent view model's creation flag is set, and the tap handler sets that flag itself.
 */
using System;
using System.Reflection;
using EventBus;
using DravaVo.Features.ShoppingList.ViewModels;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.ShoppingList.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.ShoppingList.Views
{
    public partial class ShoppingListCardView : ContentView
    {
        public ShoppingListCardView()
        {
            InitializeComponent();

            Initialize();
        }

        private void Initialize()
        {
            var tag = this + "." + MethodBase.GetCurrentMethod().Name;
            
            try
            {
                // Width in pixels divided by density gives device-independent units, so 1080 px at
                // density 3 gives 360 / 2 - 16 = 164.
                ShoppingListCardViewFrame.HeightRequest =
                    DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / 2 - 16;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Being async void, exceptions are caught inside because no caller can await them.
        /// </summary>
        public async void OnShoppingListCardTapped(object sender, EventArgs e)
        {
            var tag = this + "." + nameof(OnShoppingListCardTapped);
            
            try
            {
                if (!(Parent.BindingContext is ShoppingListOverviewPageViewModel viewModel))
                {
                    return;
                }

                if (viewModel.CreateShoppingListIsRunning)
                {
                    return;
                }

                // Set before the model checks, so later taps return early above while it stays
                // set.
                viewModel.CreateShoppingListIsRunning = true;

                if (!(BindingContext is ShoppingListModel shoppingList))
                {
                    return;
                }

                if (shoppingList.IsLastItem)
                {
                    MessageBus.Instance.Publish(new CreateShoppingListEvent(true));
                    return;
                }

                await Shell.Current.Navigation.PushAsync(new ShoppingListPage(shoppingList));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
