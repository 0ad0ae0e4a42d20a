using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MasterCleaner.Views
{
    /// <summary>Generated (not image-based): translucent dashed elliptical bands, wide at the
    /// top and narrowing downward like a funnel, drift slowly sideways while dust specks swirl
    /// in a fixed loop. Animating a Canvas child's left/top with DoubleAnimation would override
    /// the Canvas.SetLeft/SetTop positions it's placed at, so only RenderTransform values and
    /// the rings' dash offset are ever animated.</summary>
    public static class Whirlwind
    {
        private const int Rings = 6;
        private const int Specks = 14;

        /// <summary>
        /// Frozen brushes can be shared by every canvas this builds.
        /// </summary>
        private static readonly Brush RingBrush = Frozen(Color.FromArgb(208, 79, 184, 245));
        private static readonly Brush Dust = Frozen(Color.FromArgb(224, 140, 151, 168));
        private static readonly Brush Sparkle = Frozen(Color.FromArgb(240, 230, 247, 255));

        private static Brush Frozen(Color c)
        {
            var b = new SolidColorBrush(c);
            b.Freeze();
            return b;
        }

        /// <summary>
        /// A negative BeginTime starts the loop as if already running for startAt seconds, giving a
        /// phase offset with no delay.
        /// </summary>
        private static DoubleAnimation Loop(double from, double to, double seconds,
            double startAt = 0, bool reverse = false) => new DoubleAnimation(from, to, TimeSpan.FromSeconds(seconds))
            {
                RepeatBehavior = RepeatBehavior.Forever,
                AutoReverse = reverse,
                BeginTime = TimeSpan.FromSeconds(-startAt),
            };

        public static Canvas Build(double w, double h)
        {
            // Not hit-testable, so clicks pass through; it starts transparent to avoid a flash.
            var c = new Canvas
            {
                Width = w,
                Height = h,
                IsHitTestVisible = false,
                Opacity = 0,
            };
            c.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.25)));

            for (int i = 0; i < Rings; i++)
            {
                // Needs Rings of at least 2; e.g. the last ring has t = 1 and width 0.38w.
                double t = i / (double)(Rings - 1); // 0 = up near the top, 1 = down at the bottom
                var ring = new Ellipse
                {
                    Width = w * (0.98 - 0.60 * t),      // narrows further down, like a funnel
                    Height = 10 + 8 * (1 - t),          // a thinner slice lower down
                    Stroke = RingBrush,
                    StrokeThickness = 2.2 - 0.8 * t,
                    StrokeDashArray = new DoubleCollection { 7, 5 },
                    Opacity = 0.65,
                };
                Canvas.SetLeft(ring, (w - ring.Width) / 2);
                Canvas.SetTop(ring, h * (0.06 + 0.78 * t));
                // The dash pattern repeats every 12 units, so -24 is two full periods and the loop
                // restarts seamlessly.
                ring.BeginAnimation(Shape.StrokeDashOffsetProperty, Loop(0, -24, 0.35 - 0.15 * t));
                var slide = new TranslateTransform();      // each band's own slow sideways wander
                ring.RenderTransform = slide;
                slide.BeginAnimation(TranslateTransform.XProperty, Loop(-3, 3, 0.5, 0.1 * i, reverse: true));
                c.Children.Add(ring);
            }

            for (int i = 0; i < Specks; i++)
            {
                // Seven heights over 14 specks, so each height is used twice.
                double t = (i % 7) / 6.0;                  // a few distinct "heights"
                double centerX = w / 2;
                double baseY = h * (0.12 + 0.72 * t);      // lower down as t grows
                double period = 0.9 + 0.3 * t;             // higher ones loop slightly faster

                var speck = new Ellipse
                {
                    Width = 3,
                    Height = 8,
                    Fill = i % 3 == 0 ? Sparkle : Dust,
                };
                // Offset by half the 3×8 size, so the transforms pivot around the speck's centre.
                Canvas.SetLeft(speck, -1.5);   // fixed geometry — only the transform ever changes
                Canvas.SetTop(speck, -4);

                var sway = new TranslateTransform();
                var spin = new RotateTransform();
                var flatten = new ScaleTransform(1, 0.3);  // flatten vertically so it reads as a streak
                var place = new TranslateTransform(centerX, baseY);
                // Order matters: the sway is rotated by spin, making the speck orbit at the sway
                // distance, then flatten turns the circle into an ellipse and place moves it to
                // its height.
                var group = new TransformGroup();
                group.Children.Add(sway);
                group.Children.Add(spin);
                group.Children.Add(flatten);
                group.Children.Add(place);
                speck.RenderTransform = group;

                // E.g. period 0.9 and i = 7 give 0.45 s.
                double staggered = period * i / Specks;    // even out when each speck is at each phase
                // The orbit radius shrinks each loop from w(0.5 - 0.25t) to 6, e.g. from 100 to 6
                // when w is 200 and t is 0.
                sway.BeginAnimation(TranslateTransform.XProperty, Loop(w * (0.5 - 0.25 * t), 6, period, staggered));
                spin.BeginAnimation(RotateTransform.AngleProperty, Loop(0, 720, period, staggered));

                // Fade in, hold fully visible, then fade out again each loop.
                var fade = new DoubleAnimationUsingKeyFrames
                {
                    Duration = TimeSpan.FromSeconds(period),
                    RepeatBehavior = RepeatBehavior.Forever,
                    BeginTime = TimeSpan.FromSeconds(-staggered),
                };
                fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0)));
                // Fades in over the first 20 % and holds until 75 %.
                fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.20)));
                fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.75)));
                fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(1)));
                speck.BeginAnimation(UIElement.OpacityProperty, fade);

                c.Children.Add(speck);
            }

            return c;
        }
    }
}
