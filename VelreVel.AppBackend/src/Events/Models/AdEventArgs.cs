/*
 * Event data for an ad request identified by bkz and position, with one constructor for returned
 * items and one for a status and message.
 */
using VelreVel.AppBackend.Model;
using System;
using System.Collections.Generic;

namespace VelreVel.AppBackend.Events.Models
{
    public class AdEventArgs
    : EventArgs
    {
        public string Bkz { get; set; }
        public string Position { get; set; }
        public List<AdvertisementModel> Items { get; set; }

        public bool IsSuccess { get; set; }
        public string Message { get; set; }

        public AdEventArgs(string bkz, string position, List<AdvertisementModel> items)
        {
            Bkz = bkz;
            Position = position;
            Items = items;
            IsSuccess = true;
            Message = "OK";
        }

        /// <summary>
        /// Items becomes an empty list here, so handlers can enumerate it without a null check.
        /// </summary>
        public AdEventArgs(string bkz, string position, bool success, string message)
        {
            Bkz = bkz;
            Position = position;
            Items = new List<AdvertisementModel>();
            IsSuccess = success;
            Message = message;
        }
    }
}
