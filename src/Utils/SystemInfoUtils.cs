namespace BelsaRen.Utils
{
    public static class SystemInfoUtils
    {
        public static string GetOsVersion()
        {
            return OSInfoUtils.OSVersion.ToString();
        }
    }
}
