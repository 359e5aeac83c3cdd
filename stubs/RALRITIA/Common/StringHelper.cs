// Stand-in for RALRITIA.Common.StringHelper (the vendor's library is not available).
namespace RALRITIA.Common
{
    public static class StringHelper
    {
        /// <summary>Same as string.IsNullOrWhiteSpace; a null receiver gives true.</summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
