// Stand-in for SharpRaven, Sentry's .NET client, which NuGet does not serve here: only the members that this
// program calls. Capture posts the event as JSON to the store endpoint of the Sentry server that the DSN names.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using SharpRaven.Data;

namespace SharpRaven.Data
{
    public class SentryEvent
    {
        public SentryEvent(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}

namespace SharpRaven
{
    public class RavenClient
    {
        private readonly Uri _storeUri;
        private readonly string _publicKey;

        /// <summary>
        /// dsn: scheme://PUBLIC_KEY@host[:port]/PROJECT_ID; the factories are not used.
        /// </summary>
        public RavenClient(string dsn, object jsonPacketFactory, object sentryRequestFactory, object sentryUserFactory)
        {
            var uri = new Uri(dsn);
            _publicKey = uri.UserInfo.Split(':')[0];
            _storeUri = new UriBuilder(uri.Scheme, uri.Host, uri.Port, "/api/" + uri.AbsolutePath.Trim('/') + "/store/").Uri;
        }

        /// <summary>
        /// Sends the event and returns its id, or null when it could not be sent.
        /// </summary>
        public string Capture(SentryEvent sentryEvent)
        {
            var eventId = Guid.NewGuid().ToString("N");
            var packet = new Dictionary<string, string>
            {
                { "event_id", eventId },
                { "message", sentryEvent.Message },
                { "timestamp", DateTime.UtcNow.ToString("s") },
                { "level", "error" },
                { "platform", "csharp" }
            };
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Headers["X-Sentry-Auth"] = "Sentry sentry_version=7, sentry_client=SharpRaven-stub, sentry_key=" + _publicKey;
                    client.UploadString(_storeUri, JsonConvert.SerializeObject(packet));
                }
                return eventId;
            }
            catch (WebException e)
            {
                Console.Error.WriteLine("[SharpRaven] Capture failed: " + e.Message);
                return null;
            }
        }
    }
}
