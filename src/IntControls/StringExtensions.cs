// String helpers of the interface controls.
namespace IntControls
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Upper-cases the first character; with tlLowerrest the rest is lower-cased, otherwise it
        /// stays as it is. A null or empty text comes back unchanged.
        /// </summary>
        internal static string Capitalize(this string tcText, bool tlLowerrest)
        {
            if (string.IsNullOrEmpty(tcText))
            {
                return tcText;
            }
            string lcRest = tcText.Substring(1);
            return char.ToUpper(tcText[0]) + (tlLowerrest ? lcRest.ToLower() : lcRest);
        }
    }
}
