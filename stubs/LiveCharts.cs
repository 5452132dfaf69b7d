// Stand-in for LiveCharts, LiveCharts.Defaults and LiveCharts.Wpf, which the package registry does
// not serve. The chart is a renderer: CartesianChart plainly draws each series as a polyline over
// the range of its axes, with no animation, tooltips or area fill.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Defaults;

namespace LiveCharts
{
    public interface IChartValues : IList
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }
    }

    public interface ISeries
    {
        string Title { get; }
        IChartValues Values { get; }
    }

    public class SeriesCollection : ObservableCollection<ISeries>
    {
    }

    /// <summary>
    /// This stub has only None and Top. LiveCharts also offers Bottom, Left and Right.
    /// </summary>
    public enum LegendLocation
    {
        None,
        Top
    }
}

namespace LiveCharts.Defaults
{
    public class ObservablePoint
    {
        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Title, Values and StrokeDashArray are drawn; the other members are kept for the callers.
    /// </summary>
    public class LineSeries : ISeries
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
        public double LineSmoothness { get; set; }
        public double AreaLimit { get; set; }
        public Geometry PointGeometry { get; set; }
        public DoubleCollection StrokeDashArray { get; set; }
        public Brush Fill { get; set; }
    }

    /// <summary>
    /// A Freezable, so that bindings on an axis declared inside a chart reach the chart's
    /// DataContext. A MaxValue of NaN leaves the range to the data.
    /// </summary>
    public class Axis : Freezable
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Axis));
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register(nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new Axis();
        }
    }

    public class AxesCollection : FreezableCollection<Axis>
    {
    }

    public class SectionsCollection : Collection<object>
    {
    }

    public class CartesianChart : FrameworkElement
    {
        /// <summary>
        /// Changes inside ChartValues, or to an ObservablePoint, trigger no repaint in this stub,
        /// unlike LiveCharts, which watches its values. Only replacing one of these properties, a
        /// resize, or Update redraws the chart.
        /// </summary>
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(nameof(AxisX), typeof(AxesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register(nameof(AxisY), typeof(AxesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty LegendLocationProperty = DependencyProperty.Register(nameof(LegendLocation), typeof(LegendLocation), typeof(CartesianChart),
            new FrameworkPropertyMetadata(LegendLocation.None, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.OrangeRed, Brushes.SeaGreen, Brushes.DarkOrchid, Brushes.Goldenrod, Brushes.Gray };
        private const double PlotMargin = 40;

        public CartesianChart()
        {
            SetCurrentValue(AxisXProperty, new AxesCollection());
            SetCurrentValue(AxisYProperty, new AxesCollection());
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public AxesCollection AxisX
        {
            get { return (AxesCollection)GetValue(AxisXProperty); }
            set { SetValue(AxisXProperty, value); }
        }

        public AxesCollection AxisY
        {
            get { return (AxesCollection)GetValue(AxisYProperty); }
            set { SetValue(AxisYProperty, value); }
        }

        public LegendLocation LegendLocation
        {
            get { return (LegendLocation)GetValue(LegendLocationProperty); }
            set { SetValue(LegendLocationProperty, value); }
        }

        /// <summary>
        /// The stand-in never animates, so this changes nothing.
        /// </summary>
        public bool DisableAnimations { get; set; }

        /// <summary>
        /// Both arguments are ignored in this stub. It only schedules a repaint.
        /// </summary>
        public void Update(bool restartView, bool force)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (Series == null) return;
            List<ISeries> shown = Series.Where(s => s?.Values != null).ToList();
            // Only ObservablePoint values are plotted in this stub. A ChartValues of plain
            // numbers, which LiveCharts plots against their index, draws nothing here.
            List<ObservablePoint> points = shown.SelectMany(s => s.Values.OfType<ObservablePoint>()).Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y)).ToList();
            if (points.Count == 0 || ActualWidth <= 2 * PlotMargin || ActualHeight <= 2 * PlotMargin) return;

            double minX = Math.Min(0, points.Min(p => p.X));
            // Only the first axis of each collection is read, and only its MaxValue and Title.
            // LiveCharts also lets a series scale against any of several axes.
            double maxX = AxisX?.FirstOrDefault()?.MaxValue ?? double.NaN;
            if (double.IsNaN(maxX)) maxX = points.Max(p => p.X);
            double minY = Math.Min(0, points.Min(p => p.Y));
            double maxY = Math.Max(0, points.Max(p => p.Y));
            if (maxX <= minX) maxX = minX + 1;
            if (maxY <= minY) maxY = minY + 1;

            Rect plot = new Rect(PlotMargin, PlotMargin, ActualWidth - 2 * PlotMargin, ActualHeight - 2 * PlotMargin);
            Func<double, double, Point> map = (x, y) => new Point(plot.Left + (x - minX) / (maxX - minX) * plot.Width, plot.Bottom - (y - minY) / (maxY - minY) * plot.Height);

            Pen axisPen = new Pen(Brushes.Black, 1);
            dc.DrawLine(axisPen, map(minX, 0), map(maxX, 0));
            dc.DrawLine(axisPen, map(minX, minY), map(minX, maxY));
            DrawText(dc, minX.ToString("0.#"), map(minX, 0) + new Vector(0, 2), Brushes.Black);
            DrawText(dc, maxX.ToString("0.#"), map(maxX, 0) + new Vector(-10, 2), Brushes.Black);
            DrawText(dc, maxY.ToString("0"), map(minX, maxY) + new Vector(-PlotMargin + 2, -6), Brushes.Black);
            DrawText(dc, minY.ToString("0"), map(minX, minY) + new Vector(-PlotMargin + 2, -6), Brushes.Black);
            DrawText(dc, AxisX?.FirstOrDefault()?.Title, new Point(plot.Right - 60, plot.Bottom + 20), Brushes.Black);
            DrawText(dc, AxisY?.FirstOrDefault()?.Title, new Point(2, plot.Top - 16), Brushes.Black);

            double legendX = plot.Left;
            for (int i = 0; i < shown.Count && LegendLocation == LegendLocation.Top; i++)
            {
                legendX += DrawText(dc, shown[i].Title, new Point(legendX, 4), Palette[i % Palette.Length]) + 12;
            }

            dc.PushClip(new RectangleGeometry(plot));
            for (int i = 0; i < shown.Count; i++)
            {
                Pen pen = new Pen(Palette[i % Palette.Length], 1.5);
                DoubleCollection dashes = (shown[i] as LineSeries)?.StrokeDashArray;
                if (dashes != null && dashes.Count > 0) pen.DashStyle = new DashStyle(dashes, 0);

                // A NaN point ends the line; the next point starts a new one.
                StreamGeometry line = new StreamGeometry();
                using (StreamGeometryContext context = line.Open())
                {
                    bool newFigure = true;
                    foreach (ObservablePoint point in shown[i].Values.OfType<ObservablePoint>())
                    {
                        if (double.IsNaN(point.X) || double.IsNaN(point.Y))
                        {
                            newFigure = true;
                            continue;
                        }
                        if (newFigure) context.BeginFigure(map(point.X, point.Y), false, false);
                        else context.LineTo(map(point.X, point.Y), true, false);
                        newFigure = false;
                    }
                }
                dc.DrawGeometry(null, pen, line);
            }
            dc.Pop();
        }

        /// <summary>
        /// Draws the text with its top left at the point and returns its width.
        /// </summary>
        private double DrawText(DrawingContext dc, string text, Point topLeft, Brush brush)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            FormattedText formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Verdana"), 11, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(formatted, topLeft);
            return formatted.Width;
        }
    }
}
