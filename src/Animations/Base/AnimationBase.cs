/*
 * Base for bindable animations: callers run Begin, which awaits the subclass's BeginAnimation only
 * when Target is set. Duration is kept as text and is read as milliseconds through Milisegundos.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolteNo.Animations.Base
{
    /// <summary>
    /// Animación sobre Target; Duration son los milisegundos, como texto ("1000").
    /// </summary>
    public abstract class AnimationBase : BindableObject
    {
        public static readonly BindableProperty TargetProperty =
            BindableProperty.Create(nameof(Target), typeof(VisualElement), typeof(AnimationBase));

        public static readonly BindableProperty DurationProperty =
            BindableProperty.Create(nameof(Duration), typeof(string), typeof(AnimationBase), "1000");

        public VisualElement Target
        {
            get => (VisualElement)GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }

        public string Duration
        {
            get => (string)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        /// <summary>
        /// Parsed again on each read, and uint.Parse throws when Duration is null, negative or not
        /// a whole number such as "1.5". The default "1000" gives 1000.
        /// </summary>
        protected uint Milisegundos => uint.Parse(Duration);

        protected abstract Task BeginAnimation();

        public async Task Begin()
        {
            if (Target != null)
            {
                await BeginAnimation();
            }
        }
    }
}
