/*
 * Tests whether a packed integer colour equals one of four fixed values.
 */
namespace Records
{
    internal class ColorRules
    {
        private static bool IsHighlightColor(int rgb)
        {
            return rgb == 16761035 || rgb == 13421823 || rgb == 13434879 || rgb == 16751103;
        }
    }
}
