namespace StringUtils
{
    public static class StringExtensions
    {
        /// <summary>string.Format with the format string first: "{0}:{1}".Fuse(host, port).</summary>
        public static string Fuse(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
