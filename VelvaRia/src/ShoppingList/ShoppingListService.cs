using System;
using System.Collections.ObjectModel;
using VelvaRia.ShoppingList.Models;

namespace VelvaRia.ShoppingList
{
    /// <summary>
    /// Holds the shopping lists and saves them through Gateway storage whenever the collection or
    /// an entry list changes.
    /// </summary>
    public class ShoppingListService
    {
        #region Private

        /// <summary>
        /// Abboniert Event für das Laden einer Einkaufsliste.
        /// </summary>
        private EventBus.Interfaces.ISubscription<Events.ShoppingListCollectionLoadedEvent> ShoppingListCollectionLoadedSub;

        #endregion

        #region Public

        /// <summary>
        /// ShoppingListCollection.
        /// </summary>
        public ObservableCollection<ShoppingListModel> ShoppingListCollection { get; set; }

        #endregion

        /// <summary>
        /// Initialisiert die ShoppingList Service.
        /// </summary>
        public ShoppingListService()
        {
            ShoppingListCollection = new ObservableCollection<ShoppingListModel>();

            // Starts with two default lists, the second with an empty name and true as its last
            // argument; LoadShoppingListCollection treats a count of two or fewer as still holding
            // only these defaults.
            ShoppingListCollection.Add(new ShoppingListModel("Meine Einkaufsliste", new ObservableCollection<ShoppingListEntry>(), new ObservableCollection<ShoppingListEntry>(), false));
            ShoppingListCollection.Add(new ShoppingListModel("", new ObservableCollection<ShoppingListEntry>(), new ObservableCollection<ShoppingListEntry>(), true));

            // Only additions and removals of whole lists trigger a save here; entry changes are
            // hooked up in OnShoppingListCollectionLoaded.
            ShoppingListCollection.CollectionChanged += SaveShoppingListCollection;

        }

        /// <summary>
        /// Startet unsere ShoppingList Service.
        /// </summary>
        public void Start()
        {
            var tag = $"{this}.Start";
            try
            {
                SubscribeEvents();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Abboniert Events.
        /// </summary>
        public void SubscribeEvents()
        {
            var tag = $"{this}.SubscribeEvents";
            try
            {
                ShoppingListCollectionLoadedSub = EventBus.MessageBus.Instance.Subscribe<Events.ShoppingListCollectionLoadedEvent>(OnShoppingListCollectionLoaded);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Lädt die Einkaufsliste.
        /// </summary>
        public void LoadShoppingListCollection()
        {
            var tag = $"{this}.LoadShoppingListCollection";
            try
            {
                if (ShoppingListCollection.Count <= 2)
                {
                    // The storage sets the stored lists, where there are any, on
                    // Gateway.Instance.ShoppingList itself.
                    Gateway.Instance.Storage.GetShoppingListCollection();
                }
                // Publishes the Gateway collection, which may be a different instance from
                // this.ShoppingListCollection.
                EventBus.MessageBus.Instance.Publish(new Events.ShoppingListCollectionLoadedEvent(Gateway.Instance.ShoppingList.ShoppingListCollection));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Speichert die Einkaufsliste.
        /// </summary>
        public void SaveShoppingListCollection(object sender, EventArgs e)
        {
            var tag = $"{this}.SaveShoppingListCollection";
            try
            {
                // The async save is not awaited; write failures are logged in storage and never
                // reach this catch.
                Gateway.Instance.Storage.SaveShoppingListCollection(ShoppingListCollection);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Löscht eine Einkaufsliste.
        /// </summary>
        public void RemoveShoppingList(ShoppingListModel shoppingList)
        {
            var tag = $"{this}.RemoveShoppingList";
            try
            {
                ShoppingListCollection.Remove(shoppingList);

                // Saves explicitly even though Remove already raised CollectionChanged, so a
                // removal triggers two writes.
                SaveShoppingListCollection(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// ShoppingListCollection wurde geladen.
        /// </summary>
        /// <param name="e">Das Ereignisargument.</param>
        public void OnShoppingListCollectionLoaded(Events.ShoppingListCollectionLoadedEvent e)
        {
            var tag = $"{this}.OnShoppingListCollectionLoaded";
            try
            {
                if (e?.ShoppingListCollection == null)
                {
                    return;
                }

                foreach (var shoppingList in e.ShoppingListCollection)
                {
                    // Handlers are added each time the event arrives, so repeated loads of the
                    // same collection stack handlers and save several times per change.
                    shoppingList.Entries.CollectionChanged += SaveShoppingListCollection;
                    shoppingList.CompletedEntries.CollectionChanged += SaveShoppingListCollection;
                }

                e.ShoppingListCollection.CollectionChanged += SaveShoppingListCollection;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
