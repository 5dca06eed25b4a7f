/*
 * Event data for store information by bkz. The success constructor sets IsSucess true with Message
 * "OK", and the other takes an explicit status and message.
 */
using VelreVel.AppBackend.Model;
using System;
using System.Collections.Generic;

namespace VelreVel.AppBackend.Events.Models
{
    public class StoreEventArgs
    : EventArgs
    {
        public string Bkz { get; set; }
        public List<StoreInfoModel> Items { get; set; }
        public bool IsSucess { get; set; }
        public string Message { get; set; }

        public StoreEventArgs(string bkz, List<StoreInfoModel> items)
        {
            Bkz = bkz;
            Items = items;
            IsSucess = true;
            Message = "OK";
        }

        /// <summary>
        /// Items becomes an empty list, so handlers can enumerate it without a null check.
        /// </summary>
        public StoreEventArgs(string bkz, bool success, string message)
        {
            Bkz = bkz;
            Items = new List<StoreInfoModel>();
            IsSucess = success;
            Message = message;
        }
    }
}
