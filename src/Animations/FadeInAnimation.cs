/*
 * Fades Target in from fully transparent while it slides back to its layout position from 50 units
 * below or above.
 */
using System.Threading.Tasks;
using SolteNo.Animations.Base;
using Xamarin.Forms;

namespace SolteNo.Animations
{
    /// <summary>
    /// Hace aparecer su Target mientras lo desliza hacia arriba (Up) o hacia abajo (Down).
    /// </summary>
    public class FadeInAnimation : AnimationBase
    {
        public enum FadeDirection
        {
            Up,
            Down
        }

        public static readonly BindableProperty DirectionProperty =
            BindableProperty.Create(nameof(Direction), typeof(FadeDirection), typeof(FadeInAnimation), FadeDirection.Up);

        public FadeDirection Direction
        {
            get => (FadeDirection)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        protected override Task BeginAnimation()
        {
            Target.Opacity = 0;
            // Positive TranslationY moves the element down. Up starts 50 below and rises to 0,
            // while Down starts 50 above and drops to 0.
            Target.TranslationY = Direction == FadeDirection.Up ? 50 : -50;
            // The fade and the slide run together over the same Milisegundos, and the task ends
            // when both have finished.
            return Task.WhenAll(Target.FadeTo(1, Milisegundos), Target.TranslateTo(0, 0, Milisegundos));
        }
    }
}
