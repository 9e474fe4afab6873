using System.Text;

namespace Zensatec.Provider
{
    public static class CommentProviderExtensions
    {
        /// <summary>
        /// Removes the control characters that XML does not allow (all below 0x20 but tab, line
        /// feed and carriage return), so that downloaded comment files load.
        /// </summary>
        public static string ReplaceLowOrderAsciiCharacters(this ICommentProvider provider, string input)
        {
            var builder = new StringBuilder(input.Length);
            foreach (var c in input)
            {
                if (c >= 0x20 || c == '\t' || c == '\n' || c == '\r')
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}
