/*
 * Code-behind for one shopping-list row that turns taps and focus changes into events on the
 * shared MessageBus singleton. Each handler reads the ShoppingListEntry bound to EditEntry and
 * publishes an operation event for it: TextChange on unfocus, ToggleIsComplete or Remove on taps.
 * Focusing the entry, the complete tap and the remove tap also publish a CloseMenuItemEvent, and
 * the two taps publish it before the operation. Each handler catches exceptions and logs them via
 * Track.Exception under a "{this}.Method" label.
 */
using System;
using VelvaRia;
using DravaVo.Features.ShoppingList.ViewModels;
using EventBus;
using Xamarin.Forms;
using VelvaRia.Events;
using VelvaRia.ShoppingList.Models;

namespace DravaVo.Features.ShoppingList.Views
{
    public partial class ShoppingListViewItem : ContentView
    {
        public ShoppingListViewItem()
        {
            // Runs before InitializeComponent, so XAML-named elements such as EditEntry are still
            // null here.
            SubscribeEvents();
            InitializeComponent();
        }

		public void SubscribeEvents()
		{
			var trackMethod = $"{this}.SubscribeEvents";
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}

		public void OnEditEntryUnfocused(object sender, EventArgs e)
		{
			var trackMethod = $"{this}.OnEditEntryUnfocused";

			try
			{
				// model
				ShoppingListEntry entry = EditEntry.BindingContext as ShoppingListEntry;

				// The cast yields null when the entry's BindingContext is not a ShoppingListEntry,
				// and then nothing is saved.
				if (entry == null)
				{
					return;
				}

				// save entry
				MessageBus.Instance.Publish(
					new ShoppingListEntryOperationEvent(
					entry: entry,
					operation: ShoppingListEntryOperation.TextChange,
					main: true));
			}
			catch (Exception ex)
			{
				// Logged rather than rethrown, so a failing publish does not escape the UI event
				// handler.
				Track.Exception(trackMethod, ex);
			}
		}

		public void OnEditEntryFocused(object sender, EventArgs e)
		{
			var trackMethod = $"{this}.OnEditEntryFocused";

			try
			{
				// close menu item
				MessageBus.Instance.Publish(new CloseMenuItemEvent(main: true));
			}
			catch (Exception ex)
			{
				Track.Exception(trackMethod, ex);
			}
		}

		public void OnEditFrameTapped(Object sender, System.EventArgs e)
		{
			var trackMethod = $"{this}.OnEditFrameTapped";

			try
			{
				// Tapping anywhere on the frame puts keyboard focus into the entry so editing can
				// start.
				EditEntry.Focus();
			}
			catch (Exception ex)
			{
				Track.Exception(trackMethod, ex);
			}
		}

		public void OnCompletedFrameTapped(Object sender, System.EventArgs e)
		{
			var trackMethod = $"{this}.OnCompletedFrameTapped";

			try
			{
				// close menu item
				MessageBus.Instance.Publish(new CloseMenuItemEvent(main: true));


				// model
				ShoppingListEntry entry = EditEntry.BindingContext as ShoppingListEntry;

				// The close-menu event above has already gone out even when no entry is bound.
				if (entry == null)
				{
					return;
				}

				// complete entry
				MessageBus.Instance.Publish(
					new ShoppingListEntryOperationEvent(
					entry: entry,
					operation: ShoppingListEntryOperation.ToggleIsComplete,
					main: true));
			}
			catch (Exception ex)
			{
				Track.Exception(trackMethod, ex);
			}
		}

		public void OnRemoveEntryTapped(Object sender, System.EventArgs e)
		{
			var trackMethod = $"{this}.OnRemoveEntryTapped";

			try
			{
				// close menu item
				MessageBus.Instance.Publish(new CloseMenuItemEvent(main: true));

				// model
				ShoppingListEntry entry = EditEntry.BindingContext as ShoppingListEntry;

				if (entry == null)
				{
					return;
				}

				// remove entry
				MessageBus.Instance.Publish(
					new ShoppingListEntryOperationEvent(
						entry: entry,
						operation: ShoppingListEntryOperation.Remove,
						main: true
					)
				);
			}
			catch (Exception ex)
			{
				Track.Exception(trackMethod, ex);
			}
		}
    }
}
