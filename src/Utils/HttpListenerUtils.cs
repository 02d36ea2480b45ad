using App.Dispatch;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading.Tasks;

namespace BelsaRen.Utils
{
    public static class HttpListenerUtils
    {
        private const int ERROR_SHARING_VIOLATION = 32;
        /// <summary>
        /// Set before netsh runs, so a failed registration is not retried in the same process.
        /// </summary>
        private static bool m_hasAddUrlAcl = false;
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(HttpListenerUtils));
        private static readonly string ListenIp = "127.0.0.2";
        /// <summary>
        /// Ordered by preference, because GetAvailablePort returns the first free entry, starting
        /// with 10069.
        /// </summary>
        private static readonly int[] ListenPorts = { 10069, 10068, 10067, 10066, 10065, 10064, 10063, 10062, 10061, 10060 };

        public static async Task<string> GetRenleniaWebRequestUrlAsync()
        {
            try
            {
                AddUrlAclForWin7();

                using (var listener = new HttpListener())
                {
                    var port = GetAvailablePort(ListenPorts);
                    var uriPrefix = string.Format("http://{0}:{1}/", ListenIp, port);
                    listener.Prefixes.Add(uriPrefix);
                    listener.Start();
                    // Only one request is awaited; if the two-second delay wins, control falls
                    // through, the using block closes the listener, and an empty string is
                    // returned.
                    var mainTask = listener.GetContextAsync();
                    var timeoutTask = Task.Delay(2000);
                    var task = await Task.WhenAny(mainTask, timeoutTask);
                    if (task == mainTask)
                    {
                        return (await mainTask).Request.Url.AbsoluteUri;
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.Warn("Get Renlenia Web Request Url error.", e);
            }
            return string.Empty;
        }

        public static void AddUrlAclForWin7()
        {
            try
            {
                // Skipped on Windows 10 or later, when the 4.6.2 check fails, or when the
                // registration has already run; registry exceptions from that check land in the
                // catch below.
                if (OSInfoUtils.IsWin10OrGreater || !DotNetChecker.IsDotNet462OrGreater() || m_hasAddUrlAcl)
                {
                    return;
                }

                m_hasAddUrlAcl = true;

                var user = WindowsIdentity.GetCurrent().Name;
                foreach (var port in ListenPorts)
                {
                    var urlstr = string.Format("http://{0}:{1}/", ListenIp, port);
                    var cmd = "http add urlacl url=" + urlstr + " user=\"" + user + "\"";
                    var startinfo = new ProcessStartInfo
                    {
                        FileName = "netsh",
                        Arguments = cmd,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    using (var p = Process.Start(startinfo))
                    {
                        // The commands run one after another, and their exit codes are not
                        // checked.
                        p.WaitForExit();
                    }
                }

                m_logger.Info("Added Url Acl for Listener.");
            }
            catch (Exception e)
            {
                m_logger.Warn("Add url acl error.", e);
            }
        }

        private static int GetAvailablePort(int[] candidatePorts)
        {
            try
            {
                var properties = IPGlobalProperties.GetIPGlobalProperties();
                var activeTcpListeners = properties.GetActiveTcpListeners();
                var usedPorts =
                    new HashSet<int>(
                        activeTcpListeners.Where(p => p.Address.ToString().StartsWith(ListenIp))
                            .Select(p => p.Port));
                foreach (var candidatePort in candidatePorts)
                {
                    if (!usedPorts.Contains(candidatePort))
                    {
                        return candidatePort;
                    }
                }
                // When all ten ports are taken, code 32 is thrown and rethrown below, so it
                // reaches the caller's catch instead of the fallback.
                throw new HttpListenerException(ERROR_SHARING_VIOLATION, "No available port");
            }
            catch (HttpListenerException)
            {
                throw;
            }
            catch (Exception e)
            {
                m_logger.Warn("Get available port error.", e);
                // Any other failure, such as reading the TCP table, falls back to the first
                // candidate, 10069.
                return candidatePorts[0];
            }
        }
    }
}
