/*
 * Holds the delegate for finished store requests, which is invoked synchronously on the raising
 * thread and skipped when no handler is attached.
 */
using RenbeTro.BaseApi.Abstractions;
using VelreVel.AppBackend.Events.Models;
using System;

namespace VelreVel.AppBackend.Events
{
    public class StoreEvents
    {
        public EventHandler<StoreEventArgs> RequestComplete;
        public void RaiseRequestCompleteEvent(Object sender, StoreEventArgs e)
        {
            RequestComplete?.Invoke(sender, e);
        }
    }
}
