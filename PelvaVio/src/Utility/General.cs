using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace PelvaVio.Utility
{
    public static class General
    {
        /// <summary>
        /// Called first at start-up, before any URL is read. It changes nothing: no URL the program
        /// reads depends on a setting made here.
        /// </summary>
        public static void AllowUrlQueryOperator()
        {
        }

        /// <summary>
        /// The size, in device-independent pixels, of the text set in one line in the given font.
        /// </summary>
        public static Size MeasureText(string Text, FontFamily Family, FontStyle Style, FontWeight Weight, FontStretch Stretch, double EmSize)
        {
            var formatted = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(Family, Style, Weight, Stretch), EmSize, Brushes.Black, 1.0);
            return new Size(formatted.Width, formatted.Height);
        }
    }
}
