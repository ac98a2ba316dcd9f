/*
 * Text helpers for analytics values: ToUnderscoreCase turns a name such as "UserCancelled" or
 * "ProductUnavailable" into "user_cancelled" or "product_unavailable".
 */
using System.Text;

public static class StringExtensions
{
    public static string ToUnderscoreCase(this string text)
    {
        var result = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (char.IsUpper(c) && i > 0 && (char.IsLower(text[i - 1]) || char.IsDigit(text[i - 1]) || (i + 1 < text.Length && char.IsLower(text[i + 1]) && char.IsUpper(text[i - 1]))))
            {
                result.Append('_');
            }
            result.Append(char.ToLowerInvariant(c));
        }
        return result.ToString();
    }
}
