/*
 * Carries two delegates for user API outcomes, one for requests and one for operations. Each is
 * raised synchronously on the caller's thread and skipped when no handler is attached.
 */
using VelreVel.AppBackend.Events.Models;
using System;

namespace VelreVel.AppBackend.Events
{
    public class AppUserApiEvents
    {
        public EventHandler<AppUserEventArgs> RequestComplete;
        public EventHandler<AppUserEventArgs> OperationComplete;

        public void RaiseRequestCompleteEvent(Object sender, AppUserEventArgs e)
        {
            RequestComplete?.Invoke(sender, e);
        }
        public void RaiseOperationCompleteEvent(Object sender, AppUserEventArgs e)
        {
            OperationComplete?.Invoke(sender, e);
        }
    }
}
