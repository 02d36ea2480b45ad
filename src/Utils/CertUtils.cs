using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace BelsaRen.Utils
{
    public static class CertUtils
    {
        private const string CodeSigningCAResource = "BelsaRen.Resources.CodeSigningCA.cer";
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(CertUtils));

        public static void CheckAndInstallCodeSigningCA()
        {
            try
            {
                X509Certificate2 cert;
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(CodeSigningCAResource))
                {
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        cert = new X509Certificate2(memory.ToArray());
                    }
                }

                using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadOnly);
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count > 0)
                    {
                        return;
                    }
                    store.Close();
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(cert);
                    m_logger.Info("Installed code signing CA " + cert.Subject);
                }
            }
            catch (Exception e)
            {
                m_logger.Warn("Install code signing CA failed.", e);
            }
        }
    }
}
