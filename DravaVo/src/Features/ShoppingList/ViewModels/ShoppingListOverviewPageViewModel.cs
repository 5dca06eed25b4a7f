/*
 * Backs the overview page of shopping lists and carries out list-level requests that arrive over
 * the message bus: creating a list, removing one, and adding a product to a list.
 * ShoppingListCollection starts as the gateway's collection and is replaced whenever a
 * loaded-collection event arrives. Creating a list runs from the create handler or the add-product
 * handler through CreateShoppingList. That method gets a name from EnterShoppingListName, which
 * checks uniqueness with IsShoppingListNameAvailable, and then inserts the new model into the
 * gateway collection. The code treats the collection's last element as not being a user list, so
 * counting, listing and inserting all skip it.
 */
using EventBus;
using EventBus.Interfaces;
using TortaRex;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Resources;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.ShoppingList.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DravaVo.Features.ShoppingList.ViewModels
{
    /// <summary>
    /// Each handler and helper catches its own exceptions and logs them through Track.Exception.
    /// The tag is the instance's string form plus the method name, so a failure inside a bus
    /// callback ends as a log entry and does not propagate to the bus.
    /// </summary>
    public class ShoppingListOverviewPageViewModel : ViewModelBase
    {
        #region Fields

        private ObservableCollection<ShoppingListModel> _shoppingListCollection;
        /// <summary>
        /// Set while a create request is being handled. OnCreateShoppingList returns at once while
        /// it is true, so a second request during the name prompt does not open a second prompt.
        /// </summary>
        private bool _isShoppingListTapped;
        private ISubscription<AddProductToShoppingListEvent> AddProductToShoppingListEventSub;
        private ISubscription<ShoppingListCollectionLoadedEvent> ShoppingListCollectionLoadedSub;
        private ISubscription<RemoveShoppingListEvent> RemoveShoppingListSub;
        private ISubscription<CreateShoppingListEvent> CreateShoppingListSub;

        #endregion

        #region Properties

        public ObservableCollection<ShoppingListModel> ShoppingListCollection
        {
            get { return _shoppingListCollection; }
            set { SetProperty(ref _shoppingListCollection, value); }
        }

        public bool IsShoppingListTapped
        {
            get => _isShoppingListTapped;
            set => SetProperty(ref _isShoppingListTapped, value);
        }

        public bool CreateShoppingListIsRunning { get; set; }

        #endregion

        /// <summary>
        /// The property starts as the gateway's current collection. A later
        /// ShoppingListCollectionLoadedEvent swaps it through OnShoppingListCollectionLoaded.
        /// </summary>
        public ShoppingListOverviewPageViewModel()
        {
            SubscribeEvents();
            ShoppingListCollection = Gateway.Instance.ShoppingList.ShoppingListCollection;
        }

        public void SubscribeEvents()
        {
            string tag = this?.ToString() + ".SubscribeEvents";
            try
            {
                // This subscription is not cleared first, unlike the three below, so every
                // constructed instance keeps receiving collection loads.
                ShoppingListCollectionLoadedSub = MessageBus.Instance.Subscribe<ShoppingListCollectionLoadedEvent>(OnShoppingListCollectionLoaded);

                // These drop every earlier handler for the event type before subscribing. Then
                // only the newest overview instance handles a remove, create or add-product
                // request, and one request is not handled once per created view model.
                MessageBus.Instance.ClearSubscriptions(typeof(RemoveShoppingListEvent));
                RemoveShoppingListSub = MessageBus.Instance.Subscribe<RemoveShoppingListEvent>(OnRemoveShoppingList);

                MessageBus.Instance.ClearSubscriptions(typeof(CreateShoppingListEvent));
                CreateShoppingListSub = MessageBus.Instance.Subscribe<CreateShoppingListEvent>(OnCreateShoppingList);

                MessageBus.Instance.ClearSubscriptions(typeof(AddProductToShoppingListEvent));
                AddProductToShoppingListEventSub = MessageBus.Instance.Subscribe<AddProductToShoppingListEvent>(OnAddProductToShoppingList);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        #region Event Handlers

        public void OnShoppingListCollectionLoaded(ShoppingListCollectionLoadedEvent e)
        {
            string tag = this?.ToString() + ".OnShoppingListCollectionLoaded";

            try
            {

                // Replaces the whole collection reference with the loaded one instead of merging
                // items into the current collection.
                ShoppingListCollection = e.ShoppingListCollection;
            }
            catch (Exception err)
            {
                Track.Exception(tag, err);
            }
        }

        /// <summary>
        /// Pops the current page first, then removes the list from the bound collection and from
        /// the gateway. The list page's delete option publishes this event, so that page is left
        /// before the list disappears.
        /// </summary>
        public async void OnRemoveShoppingList(RemoveShoppingListEvent obj)
        {
            string tag = this?.ToString() + ".OnRemoveShoppingList";
            try
            {
                await Shell.Current.Navigation.PopAsync();
                ShoppingListCollection.Remove(obj.ShoppingList);
                Gateway.Instance.ShoppingList.RemoveShoppingList(obj.ShoppingList);
                Analytics.Instance.OnCustomEvent(CustomEvents.ShoppinglistDeleteList);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        public async void OnCreateShoppingList(CreateShoppingListEvent obj)
        {
            // The tag names OnAddShoppingList, so log entries from this handler appear under that
            // name.
            string tag = this?.ToString() + ".OnAddShoppingList";
            try
            {
                // The flag is set before the name prompt is awaited and cleared after it. Any
                // create request that arrives in between returns here.
                if (IsShoppingListTapped)
                {
                    return;
                }

                IsShoppingListTapped = true;
                await CreateShoppingList();
                CreateShoppingListIsRunning = false;
                // Sent even when the user cancels the prompt, because CreateShoppingList reports a
                // cancel as null and does not throw.
                Analytics.Instance.OnCustomEvent(CustomEvents.ShoppinglistAddList);
                IsShoppingListTapped = false;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Picks a target list for the event's product and appends a new, not-completed entry
        /// titled with the product's title. The target is chosen in this order: a list created now
        /// when none exist; the only list when the request comes from the scanner and names no
        /// list; a list the user picks from an action sheet; or the list named in the event.
        /// </summary>
        public async void OnAddProductToShoppingList(AddProductToShoppingListEvent obj)
        {
            string tag = this?.ToString() + ".OnAddProductToShoppingList";
            try
            {
                ///  Check if ShoppingList is empty and ask, if user wants to create new ShoppingList
                ShoppingListModel          chosenShoppingList = null;
                // With no user list yet, the user is told so and asked to create one. The new
                // list, or null on cancel, becomes the target.
                if (!ShoppingListsExist())
                {
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsShoppingListOverviewPageNoShoppingListAlertTitle"],
                                                          (string)Application.Current.Resources["ViewsShoppingListOverviewPageNoShoppingListAlertMessage"],
                                                          (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    chosenShoppingList = await CreateShoppingList();
                }

                string          chosenShoppingListName = obj.CurrentShoppingListName;
                if (chosenShoppingList == null)
                {
                    // SkipLast(1) leaves out the collection's last element. Example: [Weekly,
                    // Party, last] gives [Weekly, Party], so the user is asked to choose. [Weekly,
                    // last] with a scanner request and no list name picks Weekly without asking.
                    string[] lists = Gateway.Instance.ShoppingList.ShoppingListCollection.Select(x => x.Name).SkipLast(1).ToArray();
                    if (string.IsNullOrEmpty(chosenShoppingListName) && lists.Count() == 1 && obj.IsOnScanner)
                    {
                        chosenShoppingListName = lists[0];
                        chosenShoppingList = Gateway.Instance.ShoppingList.ShoppingListCollection.SingleOrDefault(x => x.Name.Equals(chosenShoppingListName));
                    }
                    else if (string.IsNullOrEmpty(chosenShoppingListName) && lists.Any())
                    {
                        // The action sheet returns the text of the pressed button, so the answer
                        // is matched back to a model by name. SingleOrDefault relies on names
                        // being unique, which the create prompt and the rename prompt on the list
                        // page both enforce.
                        chosenShoppingListName = await Application.Current.MainPage.DisplayActionSheet(
                                                                        (string)Application.Current.Resources["ViewsShoppingListOverviewPageChooseShoppingListPromptTitle"],
                                                                        (string)Application.Current.Resources["ViewsShoppingListOverviewPageChooseShoppingListPromptAnswerCancel"], null, lists);
                        chosenShoppingList = Gateway.Instance.ShoppingList.ShoppingListCollection.SingleOrDefault(x => x.Name.Equals(chosenShoppingListName));
                    }
                }
                // Adds only when a model is known and the chosen name is not the literal
                // "Abbrechen".
                if (!chosenShoppingListName.Equals("Abbrechen") && chosenShoppingList != null)
                {
                    chosenShoppingList.Entries.Add(new ShoppingListEntry(obj.Product.Titel, false));
                    Toast.MakeText((string)Application.Current.Resources["ViewsShoppingListOverviewPageToastProductAddedToListText"], 3);
                }
                else if (!chosenShoppingListName.Equals("Abbrechen")!=false && chosenShoppingList==null)
                {
                    // Reached when the event carried a list name: no prompt ran, so the model is
                    // looked up here by that name.
                    chosenShoppingList = Gateway.Instance.ShoppingList.ShoppingListCollection.SingleOrDefault(x => x.Name.Equals(chosenShoppingListName));
                    chosenShoppingList.Entries.Add(new ShoppingListEntry(obj.Product.Titel, false));
                    Toast.MakeText((string)Application.Current.Resources["ViewsShoppingListOverviewPageToastProductAddedToListText"], 3);
                }
                // Recorded after every handled request, including ones where nothing was added.
                Analytics.Instance.OnCustomEvent(CustomEvents.ShoppinglistAddToList);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// More than one element counts as "lists exist" because the last element is not a user
        /// list. Count 1 gives false and Count 2 gives true. A null collection or any exception
        /// also gives false.
        /// </summary>
        public bool ShoppingListsExist()
        {
            string tag = this?.ToString() + ".ShoppingListsExist";
            try
            {

                return Gateway.Instance.ShoppingList.ShoppingListCollection != null && Gateway.Instance.ShoppingList.ShoppingListCollection.Count > 1;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
                return false;
            }
        }


        /// <summary>
        /// Returns null when the name prompt is cancelled or blank, when the gateway collection is
        /// null, or on an exception. Otherwise it returns the new model, built with two empty entry
        /// collections.
        /// </summary>
        private async Task<ShoppingListModel> CreateShoppingList()
        {
            string tag = this?.ToString() + ".CreateShoppingList";

            try
            {
                string name = await EnterShoppingListName();
                if (string.IsNullOrEmpty(name))
                {
                    return null;
                }
                if (Gateway.Instance.ShoppingList.ShoppingListCollection == null)
                {
                    return null;
                }

                ShoppingListModel listModel = new ShoppingListModel(name, new ObservableCollection<ShoppingListEntry>(), new ObservableCollection<ShoppingListEntry>(), false);
                // Inserting at Count-1 keeps the last element last. Example: with Count 3 the new
                // list goes to index 2 and the former last element moves to index 3. On an empty
                // collection the index is -1, Insert throws, and the catch returns null.
                Gateway.Instance.ShoppingList.ShoppingListCollection.Insert(Gateway.Instance.ShoppingList.ShoppingListCollection.Count-1,listModel);
                return listModel;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
                return null;
            }
        }

        /// <summary>
        /// Repeats the prompt until the user enters an unused name or gives up. Each taken name
        /// shows an alert and then calls this method again, so the result is always a free name or
        /// null.
        /// </summary>
        private async Task<string> EnterShoppingListName()
        {
            string tag = this?.ToString() + ".EnterShoppingListName";

            try
            {
                // The arguments after the buttons are placeholder, maximum length (-1 for no
                // limit), keyboard and initial value. The field therefore opens prefilled with the
                // placeholder resource.
                string shoppingListName = await Application.Current.MainPage.DisplayPromptAsync((string)Application.Current.Resources["ViewsShoppingListOverviewPageCreateListPromptTitle"], 
                                                                                                (string)Application.Current.Resources["ViewsShoppingListOverviewPageCreateListPromptMessage"], 
                                                                                                (string)Application.Current.Resources["ViewsShoppingListOverviewPageCreateListPromptButtonOk"], 
                                                                                                (string)Application.Current.Resources["ViewsShoppingListOverviewPageCreateListPromptButtonCancel"], 
                                                                                                null, 
                                                                                                -1, 
                                                                                                null,
                                                                                                (string)Application.Current.Resources["ViewsShoppingListOverviewPageCreateListPromptPlaceholder"]);

                // Cancel gives null, and whitespace-only input is treated the same way: both
                // return null.
                if (string.IsNullOrWhiteSpace(shoppingListName))
                {
                    return null;
                }

                if (IsShoppingListNameAvailable(shoppingListName))
                {
                    return shoppingListName;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsShoppingListOverviewPageNameAlreadyInUseAlertTitle"], 
                                                                    (string)Application.Current.Resources["ViewsShoppingListOverviewPageNameAlreadyInUseAlertMessage"], 
                                                                    (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    return await EnterShoppingListName();
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
                return null;
            }
        }

        /// <summary>
        /// Compares with string.Equals, which is ordinal and case-sensitive, so "Milk" and "milk"
        /// can both exist. A null collection, or a list with a null name (the Equals call then
        /// throws), reports the name as taken.
        /// </summary>
        private bool IsShoppingListNameAvailable(string name)
        {
            string tag = this?.ToString() + ".IsShoppingListNameAvailable";

            try
            {
                if (Gateway.Instance.ShoppingList.ShoppingListCollection == null)
                {
                    return false;
                }

                foreach (ShoppingListModel list in Gateway.Instance.ShoppingList.ShoppingListCollection)
                {
                    if (list.Name.Equals(name))
                    {
                        return false;
                    }

                }
                return true;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
                return false;
            }
        }

        #endregion Private Methods
    }
}
