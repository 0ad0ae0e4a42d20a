/*
 * Drives a robot figure's moods and motions by finding named parts with FindName and starting or
 * clearing WPF animations on them. SetMood sets the visibility of the eyes, the Zzz and the alert
 * mark, the mouth scale and the head angle, and restarts the mood's own animations. Yawn, Talk and
 * walking override some of those parts; Yawn and StopWalking put them back. Every part name used
 * must exist in the derived figure, because Part and Animate results are used without null checks.
 * Spinning adds a whirlwind canvas to the content panel and keeps it in a field so it is added
 * once and removed later.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MasterCleaner.Views
{
    public enum RobotMood { Idle, Happy, Talk, Alert, Sleep }

    /// <summary>The robot figure that the assistant drives. Each design is a XAML figure
    /// deriving from this one and naming the same parts: eyes, mouth, arms, legs, Zzz,
    /// AlertMark, Badge and their transforms.</summary>
    public class RobotBase : UserControl
    {
        /// <summary>Design codes as saved in the prefs; the first is the default.</summary>
        public static readonly string[] Designs = { "buddy", "neon" };
        /// <summary>
        /// Matched to Designs by index.
        /// </summary>
        public static readonly string[] DesignNames = { "Buddy", "Neon" };

        /// <summary>The figure for a design code; an unknown code gives the first design.</summary>
        public static RobotBase Create(string code)
        {
            // Any code other than "neon", null included, gives a RobotHero.
            return code == "neon" ? new RobotNeon() : new RobotHero();
        }

        public RobotMood Mood { get; private set; } = RobotMood.Idle;
        /// <summary>
        /// Non-null exactly while a whirlwind canvas is in the figure.
        /// </summary>
        Canvas whirlwind;

        /// <summary>
        /// Null when no element has that name or it is of another type.
        /// </summary>
        T Part<T>(string name) where T : class { return FindName(name) as T; }

        /// <summary>
        /// A null animation removes the running one, so the property shows its base value again.
        /// </summary>
        void Animate(string part, DependencyProperty property, AnimationTimeline animation)
        {
            ((IAnimatable)FindName(part)).BeginAnimation(property, animation);
        }

        /// <summary>
        /// With AutoReverse one repeat goes from, to, from, so Swing(0, -130, 0.35, 2) takes 1.4 s;
        /// FillBehavior.Stop returns the property to its base value afterwards.
        /// </summary>
        static DoubleAnimation Swing(double from, double to, double seconds, RepeatBehavior repeat)
        {
            return new DoubleAnimation(from, to, TimeSpan.FromSeconds(seconds))
            {
                AutoReverse = true, RepeatBehavior = repeat, FillBehavior = FillBehavior.Stop,
            };
        }

        public void SetMood(RobotMood mood)
        {
            Mood = mood;
            // Each mood shows exactly one eye set; Idle and Talk share the open eyes.
            Part<UIElement>("EyesOpen").Visibility = mood == RobotMood.Idle || mood == RobotMood.Talk ? Visibility.Visible : Visibility.Collapsed;
            Part<UIElement>("EyesHappy").Visibility = mood == RobotMood.Happy ? Visibility.Visible : Visibility.Collapsed;
            Part<UIElement>("EyesClosed").Visibility = mood == RobotMood.Sleep ? Visibility.Visible : Visibility.Collapsed;
            Part<UIElement>("EyesAlert").Visibility = mood == RobotMood.Alert ? Visibility.Visible : Visibility.Collapsed;
            Part<UIElement>("Zzz").Visibility = mood == RobotMood.Sleep ? Visibility.Visible : Visibility.Collapsed;
            Part<UIElement>("AlertMark").Visibility = mood == RobotMood.Alert ? Visibility.Visible : Visibility.Collapsed;

            // Clears a Talk or Yawn mouth animation first, since a running animation would hide
            // the new ScaleY.
            Animate("MouthOpen", ScaleTransform.ScaleYProperty, null);
            Part<ScaleTransform>("MouthOpen").ScaleY = mood == RobotMood.Happy ? 1.6 : mood == RobotMood.Alert ? 2.2 : mood == RobotMood.Sleep ? 0.4 : 1;
            Part<RotateTransform>("HeadTurn").Angle = mood == RobotMood.Sleep ? 12 : mood == RobotMood.Happy ? -6 : 0;

            // The base value holds until 95% of the 4 s cycle, then the eyes drop to 0.1 for 0.2 s
            // and snap back to 1.
            var blink = new DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromSeconds(4), RepeatBehavior = RepeatBehavior.Forever };
            blink.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.1, KeyTime.FromPercent(0.95)));
            blink.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromPercent(1)));
            // Only Idle blinks; every other mood clears the blink.
            Animate("Blink", ScaleTransform.ScaleYProperty, mood == RobotMood.Idle ? blink : null);
            Animate("Z1", OpacityProperty, mood == RobotMood.Sleep ? Swing(0.2, 1, 1, RepeatBehavior.Forever) : null);
            Animate("Z2", OpacityProperty, mood == RobotMood.Sleep ? Swing(1, 0.2, 1, RepeatBehavior.Forever) : null);
            // Alert gives four quick jumps of 6 units, about 0.96 s in all.
            Animate("Float", TranslateTransform.YProperty, mood == RobotMood.Alert ? Swing(0, -6, 0.12, new RepeatBehavior(4)) : null);
        }

        public void Wave()
        {
            Animate("ArmRTurn", RotateTransform.AngleProperty, Swing(0, -130, 0.35, new RepeatBehavior(2)));
        }

        /// <summary>Stretches, opens the mouth wide and closes the eyes; ends when the yawn does.</summary>
        public async Task Yawn()
        {
            // Eyes are switched directly here; SetMood(Mood) after the delay restores the current
            // mood's eyes.
            Part<UIElement>("EyesOpen").Visibility = Visibility.Collapsed;
            Part<UIElement>("EyesClosed").Visibility = Visibility.Visible;
            Animate("MouthOpen", ScaleTransform.ScaleYProperty, Swing(1, 3, 0.7, new RepeatBehavior(1)));
            Animate("ArmLTurn", RotateTransform.AngleProperty, Swing(0, 150, 0.7, new RepeatBehavior(1)));
            Animate("ArmRTurn", RotateTransform.AngleProperty, Swing(0, -150, 0.7, new RepeatBehavior(1)));
            // 1.5 s outlasts the 1.4 s swings, so they have ended when the mood is restored.
            await Task.Delay(1500);
            SetMood(Mood);
        }

        public void StartWalking(bool goingLeft)
        {
            // Mirrors the figure for leftward walking; StopWalking resets it to 1.
            Part<ScaleTransform>("Flip").ScaleX = goingLeft ? -1 : 1;
            Animate("LegLTurn", RotateTransform.AngleProperty, Swing(-20, 20, 0.25, RepeatBehavior.Forever));
            Animate("LegRTurn", RotateTransform.AngleProperty, Swing(20, -20, 0.25, RepeatBehavior.Forever));
            Animate("ArmLTurn", RotateTransform.AngleProperty, Swing(15, -15, 0.25, RepeatBehavior.Forever));
            Animate("ArmRTurn", RotateTransform.AngleProperty, Swing(-15, 15, 0.25, RepeatBehavior.Forever));
            // Legs swing in opposite phase once per 0.5 s while the body bobs every 0.25 s, two
            // bobs a stride.
            Animate("Float", TranslateTransform.YProperty, Swing(0, -3, 0.125, RepeatBehavior.Forever));
        }

        public void StopWalking()
        {
            // Also ends any Wave or Yawn motion on the arms.
            foreach (var part in new[] { "LegLTurn", "LegRTurn", "ArmLTurn", "ArmRTurn" })
                Animate(part, RotateTransform.AngleProperty, null);
            Animate("Float", TranslateTransform.YProperty, null);
            Part<ScaleTransform>("Flip").ScaleX = 1;
        }

        /// <summary>Moves the mouth for as long as the words take.</summary>
        public void Talk(TimeSpan duration)
        {
            // Repeats by total time: each open and close takes 0.24 s, so 3 s gives about 12.5 of
            // them, then the mood's mouth scale returns.
            Animate("MouthOpen", ScaleTransform.ScaleYProperty, Swing(1, 2.2, 0.12, new RepeatBehavior(duration)));
        }

        /// <summary>Spins in a whirlwind while it cleans.</summary>
        public void StartSpinning()
        {
            // Does nothing while already spinning or when Content is no Panel; the sizes come from
            // ActualWidth and ActualHeight, so the figure should already be laid out.
            if (whirlwind != null || !(Content is Panel figure)) return;
            whirlwind = Whirlwind.Build(figure.ActualWidth, figure.ActualHeight);
            figure.Children.Add(whirlwind);
            Animate("Tilt", RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(0.6)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        public void StopSpinning()
        {
            // Tilt is cleared even when no whirlwind is present.
            Animate("Tilt", RotateTransform.AngleProperty, null);
            if (whirlwind == null) return;
            ((Panel)Content).Children.Remove(whirlwind);
            whirlwind = null;
        }

        public bool IsOnBadge(MouseEventArgs e)
        {
            var badge = Part<FrameworkElement>("Badge");
            Point p = e.GetPosition(badge);
            // Inclusive bounds in the badge's own coordinates, so its edges count as on it.
            return p.X >= 0 && p.Y >= 0 && p.X <= badge.ActualWidth && p.Y <= badge.ActualHeight;
        }
    }
}
