/*
 * Persists app data in Xamarin.Essentials Preferences as JSON strings under fixed keys and mirrors
 * much of it into Gateway.Instance. For a key, a Get method reads and deserializes the stored
 * string. A Load method copies the result into Gateway and, for offers, geofences and the store,
 * announces it on the message bus. A Save method writes the serialized value, usually after
 * updating Gateway, and a Delete method removes the key and in most cases clears Gateway too.
 * Methods catch exceptions, log them through Track and return null or false instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelreVel.AppBackend.Model;
using VelvaRia.ShoppingList.Models;
using VelvaRia.StoreInfo.Models;
using VelvaRia.WeeklyOffers.Models;
using Xamarin.Essentials;
using Category = VelvaRia.WeeklyOffers.Models.Category;

namespace VelvaRia.Storage.Models
{
    public class LocalDrive
    {
        #region Public Methods

        public LocalDrive()
        {
        }

        /// <summary>
        /// Startet unsere Speichermethode.
        /// </summary>
        public void Start()
        {
            var tag = $"{this}.Start";
            try
            {
                // LoadData is not awaited. Because GetMyStore contains no await, the chain runs
                // synchronously and MyStoreLoadedEvent is published before Start returns.
                LoadData();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Läd alle daten.
        /// </summary>
        private async Task LoadData()
        {
            var tag = $"{this}.LoadData";
            try
            {
                Track.Info(tag, "Loading Data from local storage");
                // Only the store is loaded at startup; offers, geofences and shopping lists load
                // only when their Load methods are called.
                await LoadMyStore();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Ladeversuch aller aktuellen Produktkategorien.
        /// </summary>
        public async Task<bool> LoadAllOffers()
        {
            var tag = $"{this}.LoadAllOffers";
            try
            {
                // A missing key gives null, so Gateway.Instance.AllOffersProducts becomes null and
                // AllOffersLoadedEvent is still published with null. True is returned in that case
                // as well.
                var offers = await GetAllOffers();
                Gateway.Instance.AllOffersProducts = offers;
                EventBus.MessageBus.Instance.Publish(new Events.AllOffersLoadedEvent(offers));

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                // False comes only from exceptions outside GetAllOffers' own catch, such as from
                // the Gateway assignment or Publish.
                return false;
            }
        }

        /// <summary>
        /// Auslesen der aktuellen Produktkategorien.
        /// </summary>
        /// <returns>AllOffers</returns>
        private async Task<List<Product>> GetAllOffers()
        {
            var tag = $"{this}.GetAllOffers";
            try
            {
                // Preferences.Get with a null default returns null for an absent key, and
                // IsNullOrEmpty routes absent and empty values to the final return null. Malformed
                // JSON makes DeserializeObject throw; the exception is logged and the method also
                // ends in null.
                var jsonStringAllOffers = Preferences.Get("allOffers", null);
                if (!string.IsNullOrEmpty(jsonStringAllOffers))
                {
                    return JsonConvert.DeserializeObject<List<Product>>(jsonStringAllOffers);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Speichert die aktuellen Produktkategorien auf den Datenträger.
        /// </summary>
        /// <param name="allOffers">Die aktuellen Produktkategorien.</param>
        /// <returns></returns>
        public async Task<bool> SaveAllOffers(List<Product> allOffers)
        {
            var tag = $"{this}.SaveAllOffers";
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Löscht alle aktuellen Produktkategorien.
        /// </summary>
        public void DeleteAllOffers()
        {
            var tag = $"{this}.DeleteAllOffers";
            try
            {
                // Gateway is cleared before the key is removed. If Remove throws, memory is
                // already empty while the stored value remains.
                Gateway.Instance.AllOffersProducts = null;
                Preferences.Remove("allOffers");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Ladeversuch aller aktuellen Produktkategorien.
        /// </summary>
        public async Task<bool> LoadAllOffersCategories()
        {
            var tag = $"{this}.LoadAllOffersCategories";
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Auslesen der aktuellen Produktkategorien.
        /// </summary>
        /// <returns>Categories</returns>
        private async Task<List<Category>> GetAllOffersCategories()
        {
            var tag = $"{this}.GetAllOffersCategories";
            try
            {
                var jsonStringAllCategories = Preferences.Get("allCategories", null);
                if (!string.IsNullOrEmpty(jsonStringAllCategories))
                {
                    return JsonConvert.DeserializeObject<List<Category>>(jsonStringAllCategories);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Speichert die aktuellen Produktkategorien auf den Datenträger.
        /// </summary>
        /// <param name="allCategories">Die aktuellen Produktkategorien.</param>
        /// <returns></returns>
        public async Task<bool> SaveAllOffersCategories(List<Category> allCategories)
        {
            var tag = $"{this}.SaveCurrentCatalog";
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Löscht alle aktuellen Produktkategorien.
        /// </summary>
        public void DeleteAllOffersCategories()
        {
            var tag = $"{this}.DeleteAllCategories";
            try
            {
                // Same order as DeleteAllOffers, applied to the category list and its
                // 'allCategories' key.
                Gateway.Instance.AllOffersCategories = null;
                Preferences.Remove("allCategories");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Ladeversuch des aktuellen Katalogs.
        /// </summary>
        public async Task<bool> LoadCurrentCatalog()
        {
            var tag = $"{this}.LoadCurrentCatalog";
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Auslesen des aktuellen Katalogs.
        /// </summary>
        /// <returns>Catalog</returns>
        private async Task<Catalog> GetCurrentCatalog()
        {
            var tag = $"{this}.GetCurrentCatalog";
            try
            {
                var jsonStringCatalog = Preferences.Get("currentCatalog", null);
                if (!string.IsNullOrEmpty(jsonStringCatalog))
                {
                    return JsonConvert.DeserializeObject<Catalog>(jsonStringCatalog);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Speichert den aktuellen Katalog auf den Datenträger.
        /// </summary>
        /// <param name="currentCatalog">Der aktuelle Katalog.</param>
        /// <returns></returns>
        public async Task<bool> SaveCurrentCatalog(Catalog currentCatalog)
        {
            var tag = $"{this}.SaveCurrentCatalog";
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Löscht den aktuellen Katalog.
        /// </summary>
        public void DeleteCurrentCatalog()
        {
            var tag = $"{this}.DeleteCurrentCatalog";
            try
            {
                // Same order as DeleteAllOffers, applied to the catalog and its 'currentCatalog'
                // key.
                Gateway.Instance.CurrentCatalog = null;
                Preferences.Remove("currentCatalog");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Ladeversuch der Geofenceliste.
        /// </summary>
        public async Task<bool> LoadGeofences()
        {
            var tag = $"{this}.LoadGeofences";
            try
            {
                // Unlike LoadShoppingListCollection, a null result is still written to
                // Gateway.Instance.CurrentGeofenceRegions and published, so a missing key clears
                // any regions held in memory.
                var geofenceList = await GetCurrentGeofences();
                Gateway.Instance.CurrentGeofenceRegions = geofenceList;
                EventBus.MessageBus.Instance.Publish(new Events.CurrentGeofenceListLoadedEvent(geofenceList));

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Auslesen der aktuellen Geofenceliste.
        /// </summary>
        /// <returns>Die Geofenceliste.</returns>
        public async Task<List<GeofenceRegion>> GetCurrentGeofences()
        {
            // Public, so callers can read the stored regions without changing Gateway or
            // publishing an event.
            var tag = $"{this}.GetCurrentGeofences";
            try
            {
                var jsonStringGeofenceList = Preferences.Get("currentGeofences", null);
                if (!string.IsNullOrEmpty(jsonStringGeofenceList))
                {
                    return JsonConvert.DeserializeObject<List<GeofenceRegion>>(jsonStringGeofenceList);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Speichert die aktuelle Geofenceliste auf den Datenträger.
        /// </summary>
        /// <param name="currentGeofenceList">Die aktuelle Geofenceliste.</param>
        /// <returns></returns>
        public async Task<bool> SaveCurrentGeofences(List<GeofenceRegion> currentGeofenceList)
        {
            var tag = $"{this}.SaveCurrentGeofences";
            try
            {
                // Gateway is updated first. If serialization or Preferences.Set throws, memory
                // holds the new list, storage keeps the old one and false is returned. Passing
                // null stores the JSON text "null", which GetCurrentGeofences reads back as null.
                Gateway.Instance.CurrentGeofenceRegions = currentGeofenceList;
                var jsonStringGeofenceList = JsonConvert.SerializeObject(currentGeofenceList);
                Preferences.Set("currentGeofences", jsonStringGeofenceList);

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Löscht die aktuelle Geofenceliste.
        /// </summary>
        public void DeleteCurrentGeofences()
        {
            var tag = $"{this}.DeleteCurrentGeofences";
            try
            {
                Gateway.Instance.CurrentGeofenceRegions = null;
                Preferences.Remove("currentGeofences");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Ladeversuch des aktuellen Stores.
        /// </summary>
        private async Task<bool> LoadMyStore()
        {
            var tag = $"{this}.LoadMyStore";
            try
            {
                // A null store from an absent or unreadable key is assigned and published just
                // like a real one.
                var currentStore = await GetMyStore();
                Gateway.Instance.MyStore = currentStore;
                EventBus.MessageBus.Instance.Publish(new Events.MyStoreLoadedEvent(currentStore));

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Auslesen des aktuellen Stores.
        /// </summary>
        /// <returns>Store</returns>
        private async Task<Store> GetMyStore()
        {
            var tag = $"{this}.GetMyStore";
            try
            {
                var jsonStringCurrentStore = Preferences.Get("currentStore", null);
                if (!string.IsNullOrEmpty(jsonStringCurrentStore))
                {
                    return JsonConvert.DeserializeObject<Store>(jsonStringCurrentStore);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Speichert den aktuellen Store auf den Datenträger.
        /// </summary>
        /// <param name="currentStore">Der aktuelle Store.</param>
        /// <returns></returns>
        public async Task<bool> SaveMyStore(Store currentStore)
        {
            var tag = $"{this}.SaveMyStore";
            try
            {
                // Same order as SaveCurrentGeofences: Gateway.Instance.MyStore first, then the
                // JSON under 'currentStore'. A null store is written as the text "null".
                Gateway.Instance.MyStore = currentStore;
                var jsonStringStore = JsonConvert.SerializeObject(currentStore);
                Preferences.Set("currentStore", jsonStringStore);

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Löscht den aktuellen Store.
        /// </summary>
        public void DeleteMyStore()
        {
            var tag = $"{this}.DeleteMyStore";
            try
            {
                // Only the stored key is removed. Gateway.Instance.MyStore keeps its current value
                // until the next load or save.
                Preferences.Remove("currentStore");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Ladeversuch der Shopping List.
        /// </summary>
        public async Task<bool> LoadShoppingListCollection()
        {
            var tag = $"{this}.LoadShoppingListCollection";
            try
            {
                // No event is published here, and true is returned even when nothing was stored. A
                // null result leaves the collection already held in Gateway untouched.
                var shoppingListCollection = await GetShoppingListCollection();
                if (shoppingListCollection != null)
                {
                    //Setzen auf ShoppingListCollection auf Gateway wegen Schleifenverweigerung durch ShoppinglistCollectionLoadedEvent
                    Gateway.Instance.ShoppingList.ShoppingListCollection = shoppingListCollection;
                }

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Auslesen der ShoppingList.
        /// </summary>
        private async Task<ObservableCollection<ShoppingListModel>?> GetShoppingListCollection()
        {
            var tag = $"{this}.GetShoppingListCollection";
            try
            {
                var jsonStringShoppingListCollection = Preferences.Get("shoppingListCollection", null);
                if (!string.IsNullOrEmpty(jsonStringShoppingListCollection))
                {
                    // Deserializing creates a new ObservableCollection, so CollectionChanged
                    // handlers on the previous collection do not carry over to it.
                    return JsonConvert.DeserializeObject<ObservableCollection<ShoppingListModel>>(jsonStringShoppingListCollection);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Speichert die aktuelle ShoppingList.
        /// </summary>
        public async Task<bool> SaveShoppingListCollection(ObservableCollection<ShoppingListModel> shoppingListCollection)
        {
            var tag = $"{this}.SaveShoppingListCollection";
            try
            {
                // Unlike most Save methods, Gateway is not updated here. A null argument stores
                // the text "null", which reads back as null, so LoadShoppingListCollection then
                // keeps the in-memory lists.
                var jsonStringShoppingList = JsonConvert.SerializeObject(shoppingListCollection);
                Preferences.Set("shoppingListCollection", jsonStringShoppingList);

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Löscht alle aktuellen Einkaufslisten.
        /// </summary>
        public void DeleteShoppingListCollection()
        {
            var tag = $"{this}.DeleteShoppingListCollection";
            try
            {
                // Sets the Gateway collection itself to null rather than emptying it, so readers
                // of ShoppingListCollection afterwards get null.
                Gateway.Instance.ShoppingList.ShoppingListCollection = null;
                Preferences.Remove("shoppingListCollection");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Ladeversuch eines General Item.
        /// </summary>
        /// <param name="itemId">Die ID des General Items.</param>
        public string LoadGeneralItem(string itemId)
        {
            var tag = $"{this}.LoadGeneralItem";
            try
            {
                // Returns the raw stored string with no JSON handling. An absent key yields null,
                // and so does any exception.
                return Preferences.Get(itemId, null);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return null;
            }
        }

        /// <summary>
        /// Speichert den einen General Item auf den Datenträger.
        /// </summary>
        /// <param name="itemId">Die ID des General Items.</param>
        /// <param name="value">Das General Item was gespeichert werden soll.</param>
        public bool SaveGeneralItem(string itemId, string value)
        {
            var tag = $"{this}.SaveGeneralItem";
            try
            {
                // Uses the same default Preferences store as the typed data. An itemId equal to a
                // fixed key such as 'currentStore' therefore overwrites that entry.
                Preferences.Set(itemId, value);

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Löscht ein General Item.
        /// </summary>
        /// <param name="itemId">Die ID des General Items</param>
        public void DeleteGeneralItem(string itemId)
        {
            var tag = $"{this}.DeleteGeneralItem";
            try
            {
                Preferences.Remove(itemId);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Löscht die gespeicherten Werte
        /// </summary>
        public bool Delete()
        {
            var tag = $"{this}.Delete";
            try
            {
                // Removes six fixed keys. 'allOffers' and other keys written through
                // SaveGeneralItem stay, and no Gateway value is cleared.
                Preferences.Remove("currentGeofences");
                Preferences.Remove("currentCatalog");
                Preferences.Remove("currentStore");
                Preferences.Remove("allCategories");
                Preferences.Remove("shoppingListCollection");
                Preferences.Remove("faceId");

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }


        #endregion
    }
}
