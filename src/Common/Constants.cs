namespace BelsaRen.Common
{
    public static class Constants
    {
        public const string Platform = "windows";
    }
}
