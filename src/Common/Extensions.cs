/*
 * Formats a byte count by dividing by 1024 until it is below 1024 or reaches PB, so 1536 gives
 * "1.5 KB".
 */
namespace BelsaRen.Common
{
    public static class Extensions
    {
        public static string ToShortFormatSize(this double size)
        {
            string[] sz = { "B", "KB", "MB", "GB", "TB", "PB" };
            int i = 0;
            while (size >= 1024 && i < sz.Length - 1)
            {
                size /= 1024;
                i++;
            }
            return size.ToString("0.#") + " " + sz[i];
        }
    }
}
