/*
 * Sends the app's persistence calls through one shared instance to two stores. SecureDrive
 * receives identity tokens, social login data, the user and the current location. LocalDrive
 * receives the store, catalog, offer categories, offers, shopping lists, geofences and three text
 * flags. The save, load and delete wrappers each forward to a single drive call, return nothing
 * and hand any exception to Track. The tracking, OneSignal and Radar flags are written as "true"
 * or "false" under fixed keys and read back with a case-insensitive match, and these flag methods
 * let exceptions reach the caller.
 */
using VelvaRia.Identity.Models;
using VelvaRia.ShoppingList.Models;
using VelvaRia.StoreInfo.Models;
using VelvaRia.Storage.Models;
using VelvaRia.WeeklyOffers.Models;
using System;
using System.Collections.Generic;
using VelreVel.AppBackend.Model;
using Real.MELBENO.Schemas.Generated;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using Category = VelvaRia.WeeklyOffers.Models.Category;

namespace VelvaRia.Storage
{
    /// <summary>
    /// Process-wide facade over SecureDrive, for login data, user and location, and LocalDrive, for
    /// store, offers, lists, geofences and flags. Most members catch and log errors, so a failed
    /// save or delete is silent to the caller.
    /// </summary>
    public sealed class StorageService
    {
        /// <summary>
        /// Used only to guard the creation of _instance in the Instance getter.
        /// </summary>
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Private and assigned only inside the lock in Instance and never reset, so the first
        /// object created is the one every later caller gets.
        /// </summary>
        private static StorageService _instance = null;
        /// <summary>
        /// Creation is guarded by a lock, so concurrent first access yields a single instance.
        /// Every read takes the lock.
        /// </summary>
        public static StorageService Instance
        {
            get
            {
                lock (syncRoot)
                {
                    // The null check sits inside the lock, so a second thread that was waiting
                    // sees the object the first thread created and does not build another.
                    if (_instance == null)
                    {
                        _instance = new StorageService();
                    }
                }
                // Reading after the lock is released still gives the created object, because
                // nothing assigns _instance again.
                return _instance;
            }
        }

        /// <summary>
        /// Stays null until the SecureDrive property is first read or assigned.
        /// </summary>
        SecureDrive _secureDrive;
        /// <summary>
        /// Created lazily on first use. Assigning replaces the drive for all later calls through
        /// this service.
        /// </summary>
        public SecureDrive SecureDrive
        {
            get
            {
                if (_secureDrive == null) { _secureDrive = new SecureDrive(); }
                return _secureDrive;
            }
            set
            {
                // The assigned value always wins, even null. A null assignment leaves the field
                // null, so the next read builds a fresh SecureDrive.
                if (_secureDrive == null) { _secureDrive = new SecureDrive(); }
                _secureDrive = value;
            }
        }
        /// <summary>
        /// Same lazy pattern as _secureDrive. Unlike Instance, neither drive property takes a lock.
        /// </summary>
        LocalDrive _localDrive;
        public LocalDrive LocalDrive
        {
            get
            {
                if (_localDrive == null) { _localDrive = new LocalDrive(); }
                return _localDrive;
            }
            set
            {
                // As with SecureDrive, assigning null means the next read creates a new
                // LocalDrive.
                if (_localDrive == null) { _localDrive = new LocalDrive(); }
                _localDrive = value;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get an object. No drive is created here; each
        /// appears on first property access.
        /// </summary>
        private StorageService()
        {
        }

        public void Start()
        {
            // The class does not override ToString, so the default gives the full type name and
            // the tag becomes "VelvaRia.Storage.StorageService.Start". The other wrappers build
            // their tags the same way.
            var _tag = $"{this}.Start";
            try
            {
                // Secure storage starts before local storage. If SecureDrive.Start throws,
                // LocalDrive.Start is skipped for this call.
                SecureDrive.Start();
                LocalDrive.Start();
            }
            catch (Exception ex)
            {
                // The exception is only logged. Start returns normally whether or not both drives
                // came up.
                Track.Exception(_tag, ex);
            }
        }

        /// <summary>
        /// Wipes and re-initialises only the secure store. Everything kept in LocalDrive survives.
        /// </summary>
        public void Restart()
        {
            var _tag = $"{this}.Restart";
            try
            {
                // Delete runs before Start, so the secure store comes back empty. If Delete
                // throws, Start is not reached and the secure drive is left as Delete left it.
                SecureDrive.Delete();
                SecureDrive.Start();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void SaveIdentityTokens(AccessData access)
        {
            var _tag = $"{this}.SaveIdentityTokens";
            try
            {
                // Tokens go to the secure store. Restart wipes them, and DeleteIdentity removes
                // them.
                SecureDrive.SaveIdentity(access: access);
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void DeleteIdentity()
        {
            var _tag = $"{this}.DeleteIdentity";
            try
            {
                // Social data and the user are removed by their own methods, DeleteSocial and
                // DeleteUser, not by this call.
                SecureDrive.DeleteIdentity();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void SaveSocialData(SocialLoginProviderData social)
        {
            var _tag = $"{this}.SaveSocialData";
            try
            {
                // Social login data is kept apart from the tokens, so it can be deleted on its
                // own.
                SecureDrive.SaveSocial(social: social);
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void DeleteSocial()
        {
            var _tag = $"{this}.DeleteSocial";
            try
            {
                SecureDrive.DeleteSocial();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void SaveMyStore(Store currentStore)
        {
            var _tag = $"{this}.SaveMyStore";
            try
            {
                // The chosen store goes to LocalDrive, so it survives Restart.
                LocalDrive.SaveMyStore(currentStore);
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void SaveCurrentCatalog(Catalog currentCatalog)
        {
            var _tag = $"{this}.SaveCurrentCatalog";
            try
            {
                // The catalog also lives in LocalDrive. DeleteCurrentCatalog clears it without
                // touching offers or categories.
                LocalDrive.SaveCurrentCatalog(currentCatalog);
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        /// <summary>
        /// Returns nothing. The load result is handled inside LocalDrive, and the same applies to
        /// the other Get*Collection and GetAll* methods below.
        /// </summary>
        public void GetCurrentCatalog()
        {
            var _tag = $"{this}.GetCurrentCatalog";
            try
            {
                LocalDrive.LoadCurrentCatalog();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void DeleteCurrentCatalog()
        {
            var _tag = $"{this}.DeleteCurrentCatalog";
            try
            {
                LocalDrive.DeleteCurrentCatalog();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void SaveAllOffersCategories(List<Category> allCategories)
        {
            var _tag = $"{this}.SaveAllOffersCategories";
            try
            {
                // The list is handed to LocalDrive unchanged. Categories, offers and the catalog
                // are saved and deleted independently of one another.
                LocalDrive.SaveAllOffersCategories(allCategories);
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void GetAllOffersCategories()
        {
            var _tag = $"{this}.GetAllOffersCategories";
            try
            {
                LocalDrive.LoadAllOffersCategories();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void DeleteAllOffersCategories()
        {
            var _tag = $"{this}.DeleteAllOffersCategories";
            try
            {
                LocalDrive.DeleteAllOffersCategories();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void SaveAllOffers(List<Product> allOffers)
        {
            var _tag = $"{this}.SaveAllOffers";
            try
            {
                // Offers have their own save, load and delete, separate from their categories.
                LocalDrive.SaveAllOffers(allOffers);
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void GetAllOffers()
        {
            var _tag = $"{this}.GetAllOffers";
            try
            {
                LocalDrive.LoadAllOffers();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void DeleteAllOffers()
        {
            var _tag = $"{this}.DeleteAllOffers";
            try
            {
                LocalDrive.DeleteAllOffers();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void GetShoppingListCollection()
        {
            var _tag = $"{this}.GetShoppingListCollection";
            try
            {
                // Loads the saved shopping lists inside LocalDrive. The caller receives nothing
                // from this method.
                LocalDrive.LoadShoppingListCollection();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void SaveShoppingListCollection(ObservableCollection<ShoppingListModel> shoppingListCollection)
        {
            var _tag = $"{this}.SaveShoppingListCollection";
            try
            {
                // The whole observable collection is passed on as one value.
                LocalDrive.SaveShoppingListCollection(shoppingListCollection);
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void DeleteShoppingListCollection()
        {
            var _tag = $"{this}.DeleteShoppingListCollection";
            try
            {
                LocalDrive.DeleteShoppingListCollection();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void SaveFaceId(bool isFaceIdEnabled)
        {
        }

        public void SaveUser(User user)
        {
            var _tag = $"{this}.SaveUser";
            try
            {
                // The user record goes to the secure store, next to the tokens, and is wiped by
                // Restart.
                SecureDrive.SaveUser(user);
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void DeleteUser()
        {
            var _tag = $"{this}.DeleteUser";
            try
            {
                SecureDrive.DeleteUser();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void GetGeofenceListCollection()
        {
            var _tag = $"{this}.GetGeofenceListCollection";

            try
            {
                // The wrapper name and the drive method name differ here. Geofences load through
                // LoadGeofences.
                LocalDrive.LoadGeofences();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void SaveGeofenceListCollection(List<GeofenceRegion> geofenceRegions)
        {
            var _tag = $"{this}.SaveGeofenceListCollection";

            try
            {
                // Saved under the LocalDrive "current geofences" calls.
                // DeleteGeofenceListCollection removes them through the matching delete.
                LocalDrive.SaveCurrentGeofences(geofenceRegions);
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void DeleteGeofenceListCollection()
        {
            var _tag = $"{this}.DeleteGeofenceListCollection";

            try
            {
                LocalDrive.DeleteCurrentGeofences();
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        public void SaveCurrentLocation(Location geolocation)
        {
            var _tag = $"{this}.SaveCurrentLocation";

            try
            {
                // Unlike geofences, the location goes to SecureDrive, so Restart removes it while
                // the geofences stay.
                SecureDrive.SaveCurrentLocation(geolocation);
            }
            catch (Exception ex)
            {
                Track.Exception(_tag, ex);
            }
        }

        /// <summary>
        /// A missing or empty entry means false. Only the text "true", in any letter case, means
        /// true.
        /// </summary>
        public bool GetTrackingState()
        {
            // The key is shared with SetTrackingState and ResetTrackingState. An exception from
            // LoadGeneralItem is not caught here and reaches the caller.
            var data = LocalDrive.LoadGeneralItem("app_tracking_checked");

            if (String.IsNullOrEmpty(data)) { return false; }
            // ToLower uses the current culture, so "TRUE" and "True" give true. Nothing is
            // trimmed, so " true" with a leading space, or "1", gives false.
            if (data.ToLower().Equals("true")) { return true; }

            return false;
        }

        /// <summary>
        /// Stored as the literal "true" or "false" so that GetTrackingState can read it back.
        /// Unlike the wrappers above, these flag methods do not catch exceptions.
        /// </summary>
        public void SetTrackingState(bool state)
        {
            // The empty start value is always replaced by one of the two branches below.
            string data = "";

            if (state)
            {
                data = "true";
            }
            else
            {
                data = "false";
            }

            // Writes "false" instead of deleting the entry. After SetTrackingState(false) an entry
            // exists, while ResetTrackingState removes it, and GetTrackingState returns false in
            // both cases.
            LocalDrive.SaveGeneralItem("app_tracking_checked", data);
        }

        /// <summary>
        /// Removes the entry, so GetTrackingState returns false until the flag is set again.
        /// </summary>
        public void ResetTrackingState()
        {
            // Exceptions from DeleteGeneralItem are not caught and reach the caller.
            LocalDrive.DeleteGeneralItem("app_tracking_checked");
        }

        /// <summary>
        /// Follows the same storage rule as the tracking flag, under its own key.
        /// </summary>
        public bool GetOneSignalConsent()
        {
            // Its own key, so changing this flag leaves the tracking and Radar flags untouched.
            var data = LocalDrive.LoadGeneralItem("onesignal_consent");

            if (String.IsNullOrEmpty(data)) { return false; }
            if (data.ToLower().Equals("true")) { return true; }

            return false;
        }

        public void SetOneSignalConsent(bool state)
        {
            string data = "";

            if (state)
            {
                data = "true";
            }
            else
            {
                data = "false";
            }

            // Stored as "true" or "false", which GetOneSignalConsent reads back through its
            // case-insensitive match.
            LocalDrive.SaveGeneralItem("onesignal_consent", data);
        }

        public void ResetOneSignalConsent()
        {
            // With the entry gone, GetOneSignalConsent returns false until SetOneSignalConsent
            // runs again.
            LocalDrive.DeleteGeneralItem("onesignal_consent");
        }

        /// <summary>
        /// Follows the same storage rule as the tracking flag, under its own key.
        /// </summary>
        public bool GetRadarConsent()
        {
            // Same reading rule, under the radar_consent key. A value other than "true", ignoring
            // case, counts as not given.
            var data = LocalDrive.LoadGeneralItem("radar_consent");

            if (String.IsNullOrEmpty(data)) { return false; }
            if (data.ToLower().Equals("true")) { return true; }

            return false;
        }

        public void SetRadarConsent(bool state)
        {
            string data = "";

            if (state)
            {
                data = "true";
            }
            else
            {
                data = "false";
            }

            // Writes the literal text that GetRadarConsent checks for. Errors reach the caller.
            LocalDrive.SaveGeneralItem("radar_consent", data);
        }

        public void ResetRadarConsent()
        {
            // Clears only the Radar entry. The other two flags keep their stored values.
            LocalDrive.DeleteGeneralItem("radar_consent");
        }
    }
}
