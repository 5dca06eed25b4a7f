/*
 * Event data for a feed request covering a bkz and a date range, with constructors for returned
 * items, for a status and message, or for no values at all.
 */
using VelreVel.AppBackend.Model;
using System;
using System.Collections.Generic;

namespace VelreVel.AppBackend.Events.Models
{
    public class FeedEventArgs
    : EventArgs
    {
        public string Bkz { get; set; }
        public DateTime DateStart { get; set; }
        public DateTime DateEnd { get; set; }
        public DateTime RequestedAt { get; set; }
        public List<FeedItem> Items { get; set; }

        public bool IsSuccess { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Every property keeps its default: null Bkz, Items and Message, DateTime.MinValue dates
        /// and IsSuccess false.
        /// </summary>
        public FeedEventArgs()
            : base()
        {

        }

        public FeedEventArgs(string bkz, DateTime dateStart, DateTime dateEnd, DateTime requestedAt, List<FeedItem> items)
        {
            Bkz = bkz;
            DateStart = dateStart;
            DateEnd = dateEnd;
            RequestedAt = requestedAt;
            Items = items;
            IsSuccess = true;
            Message = "OK";
        }

        /// <summary>
        /// Items is null on this path, unlike the ad and store args, which use an empty list, so
        /// handlers must null-check it.
        /// </summary>
        public FeedEventArgs(string bkz, DateTime dateStart, DateTime dateEnd, DateTime requestedAt, bool success, string message)
        {
            Bkz = bkz;
            DateStart = dateStart;
            DateEnd = dateEnd;
            RequestedAt = requestedAt;
            Items = null;
            IsSuccess = success;
            Message = message;
        }
    }
}
