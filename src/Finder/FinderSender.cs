/*
 * Posts analytics events one at a time as JSON to Config.FinderEndpoint on a background task. Each
 * attempt wraps the event in a new FinderMessage with the cached distinct user id and the cached
 * header, writes it as the request body, and maps the HTTP status to success, failure or retry.
 * Only a 429 reply leads to a resend, after a one-second delay. Other failures and exceptions are
 * logged and the event is dropped. The distinct id and header are computed on first use and kept
 * in static fields, so Config.WebCampaign and IsRunInDemo must be set before the first send.
 */
using BelsaRen.Common;
using BelsaRen.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    public static class FinderSender
    {
        private const string HTTP_METHOD = "POST";
        private const string CONTENT_TYPE = "application/json";
        private const string HEADER_NAME = "X-MCS-AppKey";
        private const string HEADER_VALUE = "YOUR_APP_KEY";
        private const string SM_BIOS_QUERY = "Win32_ComputerSystemProduct";
        private const string SM_BIOS_PROPERTY = "UUID";
        /// <summary>
        /// resendCount starts at 0, and a resend happens while it is below 3. One event is
        /// therefore posted at most four times.
        /// </summary>
        private const int MAX_RESEND_COUNT = 3;
        private const int RESEND_DELAY_MILLISECONDS = 1000;
        private static readonly ILog LOG = LogManager.GetLogger(typeof(FinderSender));

        /// <summary>
        /// An empty string means "not found yet". A lookup that ends empty is repeated on the next
        /// call instead of being cached.
        /// </summary>
        private static string _cachedSmBiosUuid = string.Empty;
        private static string _cachedDistinctId = string.Empty;

        /// <summary>
        /// Built once by GetHeader, so the IP and AppId it carries stay fixed for the rest of the
        /// process.
        /// </summary>
        private static FinderHeader _header;

        /// <summary>
        /// Returns at once, so the caller never sees the outcome. resendCount is the retry counter
        /// passed by the recursive resend, and outside callers leave it at 0.
        /// </summary>
        public static void SendEventAsync(FinderEvent finderEvent, int resendCount = 0)
        {
            Task.Run(async () =>
            {
                try
                {
                    // A new message is built on each attempt around the same event object, so a
                    // resend carries the same time_stamp.
                    var finderMessage = new FinderMessage()
                    {
                        User = new FinderUser(GetDistinctId()),
                        Header = GetHeader(),
                        Events = new List<FinderEvent>(1) { finderEvent }
                    };
                    // Returns true only for a 200 reply whose body says success. shouldResend is
                    // true only for a 429 reply.
                    var success = SendFinderMessage(finderMessage, out var shouldResend);
                    if (!success)
                    {
                        if (shouldResend && resendCount < MAX_RESEND_COUNT)
                        {
                            await Task.Delay(RESEND_DELAY_MILLISECONDS);
                            // Schedules a fresh task instead of looping, and the current task ends
                            // after this call.
                            SendEventAsync(finderEvent, resendCount + 1);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches failures from id lookup, header building, serialization and the
                    // request itself. None of these failures trigger a resend.
                    LOG.Warn("Send event failed. EventName: " + finderEvent?.EventName, e);
                }
            });
        }

        /// <summary>
        /// Throws when there is no HTTP response (transport errors), when the response is null, or
        /// when the status is unlisted. It relies on the catch in SendEventAsync.
        /// </summary>
        private static bool SendFinderMessage(FinderMessage finderMessage, out bool shouldResend)
        {
            shouldResend = false;

            // WebRequest.Create picks the request type from the URI scheme, so a non-HTTP endpoint
            // makes the as-cast yield null.
            HttpWebRequest request = WebRequest.Create(Config.FinderEndpoint) as HttpWebRequest;
            if (request == null)
            {
                throw new InvalidOperationException("WebRequest is not an HttpWebRequest.");
            }

            HttpWebResponse response;
            // Serialized before the try block so the text is still available for the log lines in
            // the switch.
            var jsonMessage = JsonConvert.SerializeObject(finderMessage);
            try
            {
                request.Method = HTTP_METHOD;
                request.ContentType = CONTENT_TYPE;
                request.Headers.Add(HEADER_NAME, HEADER_VALUE);
                using (Stream requestStream = request.GetRequestStream())
                {
                    // Disposing the writer flushes it and closes the request stream. This
                    // completes the body before GetResponse is called.
                    using (var writer = new StreamWriter(requestStream))
                    {
                        writer.Write(jsonMessage);
                    }
                    response = request.GetResponse() as HttpWebResponse;
                }
            }
            catch (WebException e)
            {
                // HttpWebRequest raises WebException for 4xx and 5xx statuses with the reply
                // attached. That reply is routed into the switch. Failures with no reply, such as
                // timeouts, are rethrown.
                if (e.Response is HttpWebResponse errorResponse)
                {
                    response = errorResponse;
                }
                else
                {
                    throw;
                }
            }

            if (response == null)
            {
                throw new Exception("Server response is null");
            }

            int status = (int)response.StatusCode;
            switch (status)
            {
                case 200:
                    LOG.Info("Send event request success." + Environment.NewLine + "MessageToSend: " + jsonMessage);
                    return ProcessResponse(response);
                case 400:
                    LOG.Info("Send event failed: bad request." + Environment.NewLine + "MessageToSend: " + jsonMessage);
                    return false;
                case 413:
                    LOG.Info($"Too many events in one message. Process events one by one. EventsCount: {finderMessage.Events.Count}");
                    return false;
                case 429:
                    // This is the only status that asks SendEventAsync to resend.
                    shouldResend = true;
                    LOG.Info("Request has been rejected due to over frequency.");
                    return false;
                case 503:
                    LOG.Info($"Server is busy. Stop accespting messages...");
                    return false;
                default:
                    // Any other status, for example 500, throws. SendEventAsync then logs it and
                    // drops the event.
                    throw new Exception($"Receive unknown status: {status}");
            }
        }

        /// <summary>
        /// Reads the whole body and returns false for an empty or unparsable reply, or for a
        /// missing or different message. For example, {"message":"Success","sc":1} returns true.
        /// </summary>
        private static bool ProcessResponse(WebResponse webResponse)
        {
            using (var webStream = webResponse.GetResponseStream())
            {
                using (var reader = new StreamReader(webStream))
                {
                    var finderResponse = JsonConvert.DeserializeObject<FinderResponse>(reader.ReadToEnd());
                    return finderResponse?.Message?.Equals("success", StringComparison.OrdinalIgnoreCase) ?? false;
                }
            }
        }

        /// <summary>
        /// Built lazily on the first send. The IP lookup happens only at that point.
        /// </summary>
        private static FinderHeader GetHeader()
        {
            if (_header == null)
            {
                _header = new FinderHeader(Config.AppVersion, GetCurrentIP());
            }
            return _header;
        }

        /// <summary>
        /// Returns the first IPv4 address that DNS resolves for the local machine name. It returns
        /// an empty string when none is found or the lookup throws, and that empty value is then
        /// stored in the header.
        /// </summary>
        private static string GetCurrentIP()
        {
            try
            {
                var hostEntry = Dns.GetHostEntry(Environment.MachineName);
                foreach (var ip in hostEntry.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork) // IPv4
                    {
                        return ip.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Warn("Get IP failed", e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Tries sources in order: the cached value, then the campaign ID, then the SMBIOS UUID,
        /// then the value from GetRandomGUID. The first non-empty result is cached for the process.
        /// An empty result from GetRandomGUID leaves the cache empty, so the next call tries again.
        /// </summary>
        private static string GetDistinctId()
        {
            // 这里之所以要优先使用 SMBios UUID / SID，是因为每次运行程序(软件卸载+重新安装) ClientId(GUID) 都会变化
            // 从而导致无法准确判断安装用户数
            if (!string.IsNullOrEmpty(_cachedDistinctId))
            {
                return _cachedDistinctId;
            }

            // 获取渠道推广过来的 ID。这个 ID 是点击安装包的时候, 包中携带的 ID
            var webCampaignId = Config.WebCampaign?.ID;
            if (!string.IsNullOrEmpty(webCampaignId))
            {
                _cachedDistinctId = webCampaignId;
                return _cachedDistinctId;
            }

            var smBiosUuid = GetSmBiosUuid();
            if (!string.IsNullOrEmpty(smBiosUuid))
            {
                _cachedDistinctId = smBiosUuid;
                return smBiosUuid;
            }

            // 如果获取 SID 失败, 就尝试使用随机 GUID
            _cachedDistinctId = GetRandomGUID();

            return _cachedDistinctId;
        }

        /// <summary>
        /// Asks WMI for the Win32_ComputerSystemProduct instances and returns the first non-empty
        /// UUID, caching it. Any exception is logged at Info level and yields an empty string.
        /// </summary>
        public static string GetSmBiosUuid()
        {
            try
            {
                if (!string.IsNullOrEmpty(_cachedSmBiosUuid))
                {
                    return _cachedSmBiosUuid;
                }

                using (var searcher = new ManagementClass(SM_BIOS_QUERY))
                {
                    using (var instances = searcher.GetInstances())
                    {
                        foreach (ManagementObject instance in instances)
                        {
                            // Disposes each instance, including the one being returned from inside
                            // the loop.
                            using (instance)
                            {
                                // The pattern test skips instances whose UUID is null or not a
                                // string.
                                if (instance[SM_BIOS_PROPERTY] is string uuid)
                                {
                                    if (!string.IsNullOrEmpty(uuid))
                                    {
                                        _cachedSmBiosUuid = uuid;
                                        return _cachedSmBiosUuid;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Info("Get SmBios UUID failed", e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the id stored through RegistryUtils when one exists. Otherwise it generates an
        /// uppercase GUID and stores it, so the same id is reused in later runs while the stored
        /// value remains.
        /// </summary>
        private static string GetRandomGUID()
        {
            try
            {
                var id = RegistryUtils.GetUserUniqueId();
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString().ToUpper();
                    // If storing throws, the catch below returns an empty string, and the freshly
                    // generated GUID is discarded.
                    RegistryUtils.SetUserUniqueId(id);
                }

                return id;
            }
            catch (Exception e)
            {
                LOG.Warn("GetRandomGUID failed", e);
            }

            return string.Empty;
        }
    }
}
