/*
 * Keeps identity-related data in Xamarin.Essentials SecureStorage as JSON strings under the keys
 * "access", "user", "social" and "location". Start runs LoadData without awaiting it. LoadData
 * reads the access data and then the social login data and announces each on the message bus, so
 * those events may arrive after Start returns. The user is read only through LoadUser, which also
 * copies it into Gateway.Instance.Identity. Get methods return null for a missing key or a failed
 * read or parse, Save methods return false on failure, and caught exceptions are logged through
 * Track.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Real.MELBENO.Schemas.Generated;
using VelreVel.AppBackend.Model;
using Xamarin.Essentials;
using VelvaRia.Identity.Models;

namespace VelvaRia.Storage.Models
{
    public class SecureDrive
    {
        public bool HasStore { get; set; }

        #region Public Methods

        public SecureDrive()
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
                // SecureStorage.GetAsync is awaited inside LoadData, so Start can return before
                // the load events are published. Exceptions thrown after that point are handled in
                // LoadData, not in this catch.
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
                Track.Info(tag, "Loading Data from secure storage");

                // Identity loads before social. Each Load method catches its own exceptions, so a
                // failed access read does not stop the social load.
                await LoadIdentity();
                await LoadSocial();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #region AccessToken

        /// <summary>
        /// Ladeversuch der Identität.
        /// </summary>
        private async Task<bool> LoadIdentity()
        {
            var tag = $"{this}.LoadIdentity";
            try
            {
                var access = await GetIdentity();
                // Published even when access is null, so subscribers receive a null AccessData
                // when nothing is stored.
                EventBus.MessageBus.Instance.Publish(new Events.IdentityLoadedEvent("", access));

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Auslesen der Identität.
        /// </summary>
        /// <returns>AccessData</returns>
        public async Task<AccessData> GetIdentity()
        {
            var tag = $"{this}.GetIdentity";
            try
            {
                // GetAsync yields null for an absent key. Absent or empty values and any exception
                // from the platform store or from parsing all end in null.
                var jsonStringAccess = await SecureStorage.GetAsync("access");
                if (!string.IsNullOrEmpty(jsonStringAccess))
                {
                    return JsonConvert.DeserializeObject<AccessData>(jsonStringAccess);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Speichert den AccessToken auf den Datenträger.
        /// </summary>
        /// <param name="access">Der zu speichernde AccessToken.</param>
        /// <returns></returns>
        public async Task<bool> SaveIdentity(AccessData access)
        {
            var tag = $"{this}.SaveIdentity";
            try
            {
                // Awaiting SetAsync means true is returned only after the platform store has
                // accepted the value. A null access is stored as the text "null", which
                // GetIdentity reads back as null.
                var jsonStringAccess = JsonConvert.SerializeObject(access);
                await SecureStorage.SetAsync("access", jsonStringAccess);

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Löscht den AccessToken.
        /// </summary>
        public void DeleteIdentity()
        {
            var tag = $"{this}.DeleteIdentity";
            try
            {
                // Only the stored entry is removed; no in-memory value is cleared and no event is
                // published.
                SecureStorage.Remove("access");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #endregion

        #region User

        /// <summary>
        /// Reads the 'user' key, returning null when it is absent, empty or unparsable; only
        /// LoadUser calls it.
        /// </summary>
        private async Task<User> GetUser()
        {
            var tag = $"{this}.GetUser";
            try
            {
                var userJsonString = await SecureStorage.GetAsync("user");
                if (!string.IsNullOrEmpty(userJsonString))
                {
                    return JsonConvert.DeserializeObject<User>(userJsonString);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Ladeversuch des Users.
        /// </summary>
        public async Task<bool> LoadUser()
        {
            var tag = $"{this}.LoadUser";
            try
            {
                var user = await GetUser();
                // The assignment happens even for null, which clears any user held in memory when
                // nothing is stored. The two events follow only for a stored user.
                Gateway.Instance.Identity.User = user;

                if (user != null)
                {
                    EventBus.MessageBus.Instance.Publish(new Events.UserStateChangedEvent(user, true, true));
                    EventBus.MessageBus.Instance.Publish(new Events.DataReceivedEvent("", user, true));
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
        /// Speichert den User auf den Datenträger.
        /// </summary>
        /// <param name="user">Der zu speichernde User.</param>
        /// <returns></returns>
        public async Task<bool> SaveUser(User user)
        {
            var tag = $"{this}.SaveUser";
            try
            {
                // Gateway is set before the null check, so SaveUser(null) clears the in-memory
                // user while a later LoadUser restores the stored one.
                Gateway.Instance.Identity.User = user;

                //Wenn der User null ist, dann wollen wir auch nicht den alten weg schreiben
                if (user == null)
                {
                    return true;
                }

                var userJsonString = JsonConvert.SerializeObject(user);
                await SecureStorage.SetAsync("user", userJsonString);

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Löscht den User.
        /// </summary>
        public void DeleteUser()
        {
            var tag = $"{this}.DeleteUser";
            try
            {
                // Clears memory and storage together, unlike SaveUser(null), which keeps the
                // stored entry.
                Gateway.Instance.Identity.User = null;
                SecureStorage.Remove("user");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #endregion

        #region Social

        /// <summary>
        /// Ladeversuch der des Social.
        /// </summary>
        private async Task<bool> LoadSocial()
        {
            var tag = $"{this}.LoadSocial";
            try
            {
                var social = await GetSocial();
                // Published even when social is null, the same as the identity event.
                EventBus.MessageBus.Instance.Publish(new Events.SocialLoadedEvent("", social, false));

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Auslesen des Social.
        /// </summary>
        /// <returns>SocialLoginProviderData</returns>
        public async Task<SocialLoginProviderData> GetSocial()
        {
            var tag = $"{this}.GetSocial";
            try
            {
                var jsonStringSocial = await SecureStorage.GetAsync("social");
                if (!string.IsNullOrEmpty(jsonStringSocial))
                {
                    return JsonConvert.DeserializeObject<SocialLoginProviderData>(jsonStringSocial);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Speichert den Social auf den Datenträger.
        /// </summary>
        /// <param name="social">Der zu speichernde Social.</param>
        /// <returns></returns>
        public async Task<bool> SaveSocial(SocialLoginProviderData social)
        {
            var tag = $"{this}.SaveSocial";
            try
            {
                // A null social is stored as the text "null", which GetSocial reads back as null.
                var jsonStringSocial = JsonConvert.SerializeObject(social);
                await SecureStorage.SetAsync("social", jsonStringSocial);

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Löscht den Social.
        /// </summary>
        public void DeleteSocial()
        {
            var tag = $"{this}.DeleteSocial";
            try
            {
                SecureStorage.Remove("social");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #endregion

        #region Other

        /// <summary>
        /// Speichert den aktuellen Standort auf den Datenträger.
        /// </summary>
        /// <param name="location">Der zu speichernde aktuelle Standort.</param>
        /// <returns></returns>
        public async Task<bool> SaveCurrentLocation(Location location)
        {
            var tag = $"{this}.SaveCurrentLocation";
            try
            {
                // The Location is stored as Newtonsoft JSON of its public properties, and
                // GetLocation deserializes it from that text.
                var jsonStringLocation = JsonConvert.SerializeObject(location);
                await SecureStorage.SetAsync("location", jsonStringLocation);

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }

        /// <summary>
        /// Auslesen des aktuellen Standorts.
        /// </summary>
        /// <returns>Xamarin.Essentials.Location</returns>
        public async Task<Location> GetLocation()
        {
            var tag = $"{this}.GetLocation";
            try
            {
                var jsonStringLocation = await SecureStorage.GetAsync("location");
                if (!string.IsNullOrEmpty(jsonStringLocation))
                {
                    // Returns null for an absent, empty or unparsable entry, as the other Get
                    // methods do.
                    return JsonConvert.DeserializeObject<Location>(jsonStringLocation);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Löscht die gespeicherten Werte
        /// </summary>
        public bool Delete()
        {
            var tag = $"{this}.Delete";
            try
            {
                // Removes all four keys used by this class. Gateway.Instance.Identity.User and
                // HasStore are left as they are. SecureStorage.Remove is synchronous, so the keys
                // are gone by the time true is returned.
                SecureStorage.Remove("access");
                SecureStorage.Remove("user");
                SecureStorage.Remove("social");
                SecureStorage.Remove("location");

                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }


        #endregion

        #endregion
    }
}
