/*
 * Holds a static hub of delegate channels that lets code in this assembly notify the app and
 * itself without direct references. Listeners attach handlers to a channel field. Raisers call the
 * matching Raise method with an ObjectEventArgs whose Content carries the payload. Because the
 * fields are static, every subscriber in the process shares one handler list per channel. A
 * handler attached after a raise does not receive it, so subscribing must come first.
 */
using System;

namespace Real.PAYBACK.Integration.Events
{
    /// <summary>
    /// Payload wrapper for all hub events; Content is untyped, so handlers cast it to the type the
    /// raiser sends.
    /// </summary>
    public class ObjectEventArgs : EventArgs
    {
        /// <summary>
        /// Settable after construction, and the same args instance goes to every handler in the
        /// list, so a change made by one handler is seen by the handlers after it.
        /// </summary>
        public object Content { get; set; }

        /// <summary>
        /// Defaults to null, so handlers must cope with a null Content when a raiser sends no
        /// payload.
        /// </summary>
        public ObjectEventArgs(object content = null)
        {
            Content = content;
        }
    }

    /// <summary>
    /// Holds no instance state; the delegate fields live as long as the process and keep each
    /// subscribed handler's target object reachable until it is removed.
    /// </summary>
    public static class PaybackEvents
    {
        /// <summary>
        /// Public fields rather than events: any caller can assign and overwrite all subscribers
        /// with "=", not only add with "+=".
        /// </summary>
        public static EventHandler<ObjectEventArgs>? PaybackBalanceReceived;
        /// <summary>
        /// Each field starts as null; "+=" on null creates the delegate, and "-=" of the last
        /// handler sets it back to null.
        /// </summary>
        public static EventHandler<ObjectEventArgs>? PaybackTokenExpired;
        public static EventHandler<ObjectEventArgs>? PaybackAccountStructureReceived;
        public static EventHandler<ObjectEventArgs>? PaybackAccountStructureFail;
        public static EventHandler<ObjectEventArgs>? PaybackShowError;
        public static EventHandler<ObjectEventArgs>? PaybackCloseView;
        public static EventHandler<ObjectEventArgs>? GoToPaybackOAuth;
        public static EventHandler<ObjectEventArgs>? PaybackTeaserReceived;
        public static EventHandler<ObjectEventArgs>? PaybackAccountConsentsStateReceived;

        /// <summary>
        /// Internal channels used inside this assembly and not exposed to the app.
        /// </summary>
        internal static EventHandler<ObjectEventArgs>? PaybackTokenStatusReceived;
        internal static EventHandler<ObjectEventArgs>? PaybackTokenStatusFail;
        internal static EventHandler<ObjectEventArgs>? PaybackDisconnectSuccess;
        internal static EventHandler<ObjectEventArgs>? PaybackAccountBalanceReceived;
        internal static EventHandler<ObjectEventArgs>? PaybackAccountBalanceFail;
        internal static EventHandler<ObjectEventArgs>? PaybackDeleteCacheSuccess;
        internal static EventHandler<ObjectEventArgs>? PaybackDeleteCacheFail;
        internal static EventHandler<ObjectEventArgs>? PaybackUnauthorized;

        /// <summary>
        /// The null-conditional Invoke makes raising with no subscribers a no-op; one throwing
        /// handler stops the handlers after it.
        /// </summary>
        public static void RaisePaybackBalanceReceived(object sender, ObjectEventArgs e) => PaybackBalanceReceived?.Invoke(sender, e);
        /// <summary>
        /// Handlers run synchronously on the raiser's thread in the order they were added, and the
        /// call returns only after all of them finish.
        /// </summary>
        public static void RaisePaybackTokenExpired(object sender, ObjectEventArgs e) => PaybackTokenExpired?.Invoke(sender, e);
        public static void RaisePaybackAccountStructureReceived(object sender, ObjectEventArgs e) => PaybackAccountStructureReceived?.Invoke(sender, e);
        public static void RaisePaybackAccountStructureFail(object sender, ObjectEventArgs e) => PaybackAccountStructureFail?.Invoke(sender, e);
        public static void RaisePaybackShowError(object sender, ObjectEventArgs e) => PaybackShowError?.Invoke(sender, e);
        public static void RaisePaybackCloseView(object sender, ObjectEventArgs e) => PaybackCloseView?.Invoke(sender, e);
        public static void RaiseGoToPaybackOAuth(object sender, ObjectEventArgs e) => GoToPaybackOAuth?.Invoke(sender, e);
        public static void RaisePaybackTeaserReceived(object sender, ObjectEventArgs e) => PaybackTeaserReceived?.Invoke(sender, e);
        public static void RaisePaybackAccountConsentsStateReceived(object sender, ObjectEventArgs e) => PaybackAccountConsentsStateReceived?.Invoke(sender, e);

        /// <summary>
        /// The "?." reads the field once, so a handler removed on another thread between the check
        /// and the call cannot cause a null reference here.
        /// </summary>
        internal static void RaisePaybackTokenStatusReceived(object sender, ObjectEventArgs e) => PaybackTokenStatusReceived?.Invoke(sender, e);
        internal static void RaisePaybackTokenStatusFail(object sender, ObjectEventArgs e) => PaybackTokenStatusFail?.Invoke(sender, e);
        internal static void RaisePaybackDisconnectSuccess(object sender, ObjectEventArgs e) => PaybackDisconnectSuccess?.Invoke(sender, e);
        internal static void RaisePaybackAccountBalanceReceived(object sender, ObjectEventArgs e) => PaybackAccountBalanceReceived?.Invoke(sender, e);
        internal static void RaisePaybackAccountBalanceFail(object sender, ObjectEventArgs e) => PaybackAccountBalanceFail?.Invoke(sender, e);
        internal static void RaisePaybackDeleteCacheSuccess(object sender, ObjectEventArgs e) => PaybackDeleteCacheSuccess?.Invoke(sender, e);
        internal static void RaisePaybackDeleteCacheFail(object sender, ObjectEventArgs e) => PaybackDeleteCacheFail?.Invoke(sender, e);
        /// <summary>
        /// The sender is passed through unchanged and may be any object the raiser chooses,
        /// including null.
        /// </summary>
        internal static void RaisePaybackUnauthorized(object sender, ObjectEventArgs e) => PaybackUnauthorized?.Invoke(sender, e);
    }
}
