/*
 * Draws a vertical tick bar: each value from Minimum to Maximum gets a short gray tick and a text
 * label, bottom to top, beside a left axis line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// http://wpftutorial.net/CT_TickBar.html
    /// </summary>
    public class CustomTickBar : System.Windows.Controls.Primitives.TickBar
    {
        protected override void OnRender(DrawingContext dc)
        {
            double range = Maximum - Minimum;
            FormattedText ft = null;
            double y = this.ActualHeight - 3;
            
            // Rounding to 10 decimals keeps repeated additions from drifting, so x can equal
            // Maximum exactly.
            for (double x = Minimum; x <= Maximum; x = System.Math.Round(x + TickFrequency, 10))
            {
                ft = new FormattedText(
                    x.ToString(),
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface("Verdana"),
                    8,
                    Brushes.Black);

                // Inner ticks step up evenly from the bottom; e.g. height 103, range 10 and
                // frequency 2 give steps of 100/5 = 20, starting from y=100.
                if (Maximum != x && Minimum != x)
                    y -= (this.ActualHeight - 3) / (range / TickFrequency);

                // Maximum is pinned at y=3, whatever the accumulated steps.
                if (Maximum == x)
                    y = 3;                

                dc.DrawLine(new Pen(Brushes.Gray, 1), new Point(0, y), new Point(5, y));
                dc.DrawText(ft, new Point(10, y - 5));                
            }

            dc.DrawLine(new Pen(Brushes.Gray, 1), new Point(0, 3), new Point(0, this.ActualHeight - 3));

        }
    }
}
