// Stands in for the GYUIL control library's SprocketControl, which can't be had.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace GYUIL
{
    /// <summary>
    /// A ring of ticks in TickColor that turns while the control is shown.
    /// </summary>
    public class SprocketControl : Control
    {
        private const int TickCount = 12;

        public static readonly DependencyProperty TickColorProperty = DependencyProperty.Register(
            "TickColor", typeof(Color), typeof(SprocketControl),
            new FrameworkPropertyMetadata(Colors.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private int step;

        public Color TickColor
        {
            get { return (Color)GetValue(TickColorProperty); }
            set { SetValue(TickColorProperty, value); }
        }

        public SprocketControl()
        {
            timer.Tick += (s, e) =>
            {
                step = (step + 1) % TickCount;
                InvalidateVisual();
            };
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                    timer.Start();
                else
                    timer.Stop();
            };
        }

        protected override void OnRender(DrawingContext dc)
        {
            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            if (radius <= 0)
                return;
            Color c = TickColor;
            for (int i = 0; i < TickCount; i++)
            {
                // The tick at the current step is solid and the ones behind it fade, so the ring
                // seems to turn.
                int age = (step - i + TickCount) % TickCount;
                var brush = new SolidColorBrush(Color.FromArgb((byte)(255 - age * 255 / TickCount), c.R, c.G, c.B));
                var pen = new Pen(brush, radius / 6) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                double angle = 2 * Math.PI * i / TickCount;
                double cos = Math.Cos(angle), sin = Math.Sin(angle);
                dc.DrawLine(pen,
                    new Point(ActualWidth / 2 + cos * radius * 0.5, ActualHeight / 2 + sin * radius * 0.5),
                    new Point(ActualWidth / 2 + cos * radius * 0.85, ActualHeight / 2 + sin * radius * 0.85));
            }
        }
    }
}
