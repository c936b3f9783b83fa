/*
 * Adds Truncate, which cuts a string to at most maxLength characters and returns null or empty
 * unchanged.
 */
namespace Assets.Scripts.Extensions
{
    public static class StringExtensions
    {
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
