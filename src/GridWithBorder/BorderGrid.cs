/*
 * Draws one-pixel black lines at the top edge of each row and the left edge of each column, before
 * the base grid's own rendering runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GridWithBorder
{
    public class BorderGrid : Grid
    {
        protected override void OnRender(DrawingContext dc)
        {
            var pen = new Pen(Brushes.Black, 1);
            pen.Freeze();

            // Lines sit at each row's top, so rows of 20 and 30 give lines at y=0 and y=20, with
            // none below the last row.
            double y = 0;
            foreach (RowDefinition row in RowDefinitions)
            {
                dc.DrawLine(pen, new Point(0, y), new Point(ActualWidth, y));
                y += row.ActualHeight;
            }

            double x = 0;
            foreach (ColumnDefinition column in ColumnDefinitions)
            {
                dc.DrawLine(pen, new Point(x, 0), new Point(x, ActualHeight));
                x += column.ActualWidth;
            }

            base.OnRender(dc);
        }
    }
}
