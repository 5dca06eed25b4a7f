// Stand-in for Sentry.Xamarin (not served): it starts the served Sentry SDK, whose envelopes stay on the device (in
// SentryXamarin.Envelopes) instead of going to sentry.io.
using Sentry.Extensibility;
using Sentry.Protocol.Envelopes;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Sentry
{
    public class SentryXamarinOptions : SentryOptions
    {
        public bool AttachScreenshots { get; set; }

        public bool KeepAggregateException { get; set; }

        public bool XamarinFormsIntegration { get; private set; }

        public void AddXamarinFormsIntegration()
        {
            XamarinFormsIntegration = true;
        }
    }

    public static class SentryXamarin
    {
        /// <summary>What the SDK has sent, in order.</summary>
        public static List<Envelope> Envelopes { get; } = new List<Envelope>();

        public static void Init(System.Action<SentryXamarinOptions> configure)
        {
            var options = new SentryXamarinOptions();
            configure(options);
            options.Transport = new DeviceTransport();
            SentrySdk.Init(options);
        }

        private class DeviceTransport : ITransport
        {
            public Task SendEnvelopeAsync(Envelope envelope, CancellationToken cancellationToken = default)
            {
                lock (Envelopes)
                    Envelopes.Add(envelope);
                return Task.CompletedTask;
            }
        }
    }

    /// <summary>Tells the SDK whether the device is online, from Connectivity.</summary>
    public class SentryNetworkStatusListener : INetworkStatusListener
    {
        public bool Online => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public async Task WaitForNetworkOnlineAsync(CancellationToken cancellationToken = default)
        {
            while (!Online)
                await Task.Delay(500, cancellationToken);
        }
    }
}
