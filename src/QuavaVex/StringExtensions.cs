/*
 * Extension forms of the string null-or-empty checks, callable as value.IsNullOrEmpty() even on a
 * null value.
 */
namespace QuavaVex
{
    internal static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
