using BelsaRen.Utils;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace BelsaRen.Tests
{
    public class CertUtilsTests
    {
        [Fact]
        public void InstallsTheCodeSigningCAWhenTheStoreLacksIt()
        {
            CertUtils.CheckAndInstallCodeSigningCA();
            CertUtils.CheckAndInstallCodeSigningCA();

            using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                var installed = store.Certificates.Find(X509FindType.FindBySubjectName, "Renlenia Code Signing CA", false);
                store.RemoveRange(installed);
                Assert.Single(installed);
            }
        }
    }
}
