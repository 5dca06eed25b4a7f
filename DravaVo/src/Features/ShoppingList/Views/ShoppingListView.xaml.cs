/*
 * Code-behind for a scrollable shopping-list view that turns input in the new-item entry into bus
 * events. Focusing the entry, or tapping the stack layout on Android, publishes a close-menu
 * event. Leaving the entry with text publishes a create event. Each handler logs its exceptions
 * through Track instead of letting them propagate.
 */
using System;
using EventBus;
using DravaVo;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.ShoppingList.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.ShoppingList.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShoppingListView : ScrollView

	{
		public ShoppingListView ()

		{
			InitializeComponent ();
			// Must follow InitializeComponent, which sets ShoppingListViewStackLayout from the
			// XAML.
			Initialize ();
		}

		TapGestureRecognizer stackLayoutTapped;

		public void Initialize ()

		{
			string method_tag = this + $".Initialize";
			try
			{
                // Only Android gets the layout tap recognizer, so on other platforms layout taps
                // publish nothing.
                if (Device.RuntimePlatform == "Android")
                {
                    this.stackLayoutTapped = new TapGestureRecognizer();
                    this.stackLayoutTapped.Tapped += OnShoppingListViewStackLayoutTapped;
                    this.ShoppingListViewStackLayout.GestureRecognizers.Add(stackLayoutTapped);
                }

			}
			catch (Exception e)
			{
				Track.Exception (method_tag, e);
			}
		}

		public void OnNewItemGridTapped (Object sender, EventArgs e)

		{
			string method_tag = this + $".OnNewItemFrameTapped";
			try
			{
				this.NewItemEntry.Focus();
			}
			catch (Exception exception)
			{
				Track.Exception(method_tag, exception);
			}
		}

		public void OneNewItemEntryFocused(Object sender, EventArgs e)
		{
			string method_tag = this + $".OneNewItemEntryFocused";
			try
			{
				MessageBus.Instance.Publish(new CloseMenuItemEvent(true));
			}
			catch (Exception exception)
			{
				Track.Exception(method_tag, exception);
			}
		}

		public void OnNewItemEntryUnfocused(Object sender, EventArgs e)
		{
			string method_tag = this + $".OnNewItemEntryUnfocused";
			try
			{
				
				Entry entry = sender as Entry;
				// Empty or whitespace-only text creates no item.
				if (String.IsNullOrWhiteSpace(entry.Text)) return;

				MessageBus.Instance.Publish(new ShoppingListEntryOperationEvent(new ShoppingListEntry(entry.Text, false), ShoppingListEntryOperation.Create, true));
				// Clearing after publishing stops the next unfocus from creating the same item
				// again.
				entry.Text = "";
			}
			catch (Exception exception)
			{
				Track.Exception(method_tag, exception);
			}
		}

		void OnShoppingListViewStackLayoutTapped(Object sender, EventArgs e)
        {
			MessageBus.Instance.Publish(new CloseMenuItemEvent(true));
		}

		public void OnNewItemEntryCompleted(Object sender, EventArgs e)

		{
			string method_tag = this + $".OnNewItemEntryCompleted";
			try
			{

				Entry entry = sender as Entry;
				if (entry == null) return;
				// Completion only refocuses the entry; items are created solely in the unfocus
				// handler.
				entry.Focus();

			}
			catch (Exception exception)
			{
				Track.Exception(method_tag, exception);
			}
		}


	}
}
