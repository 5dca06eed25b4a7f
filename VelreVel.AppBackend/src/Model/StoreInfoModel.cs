using System;

namespace VelreVel.AppBackend.Model
{
    /// <summary>
    /// The backend's state of a store: closed, or without offers from AdsCutOffDate on.
    /// </summary>
    public class StoreInfoModel
    {
        public string StoreId { get; set; }
        public bool IsClosed { get; set; }
        public bool IsNotAdvertising { get; set; }
        public DateTime? AdsCutOffDate { get; set; }
    }
}
