using System.Windows.Media;

namespace NorraTo.Wpf.Extensions
{
    /// <summary>
    /// Преобразование цвета группы (RGB в int) в строку "#RRGGBB" и в кисть.
    /// </summary>
    public static class ColorExtensions
    {
        public static string ToHexColor(this int color)
        {
            // The top byte is masked off, so only RGB remains: 0x12FF8000 gives "#FF8000".
            return "#" + (color & 0xFFFFFF).ToString("X6");
        }

        public static string ToHexColor(this int? color)
        {
            // A null color gives a null string.
            return color?.ToHexColor();
        }

        public static SolidColorBrush ToBrush(this string hexColor)
        {
            // A null or empty string gives a null brush; text ColorConverter cannot parse throws.
            return string.IsNullOrEmpty(hexColor)
                ? null
                : new SolidColorBrush((Color)ColorConverter.ConvertFromString(hexColor));
        }
    }
}
