using System.Globalization;
using System.Linq;
using System.Text;

namespace POS.Common
{
    public static class Extensions
    {
        /// <summary>
        /// Folds the text to lower case without accents, so that a search ignores both.
        /// </summary>
        public static string ToASCII(this string text)
        {
            if (text == null) return null;

            var letters = text.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
            return new string(letters.ToArray()).Normalize(NormalizationForm.FormC).ToLowerInvariant();
        }
    }
}
