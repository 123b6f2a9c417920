using System.Collections.Generic;
using System.Threading.Tasks;
using SolteNo.Animations.Base;

namespace SolteNo.Animations
{
    /// <summary>
    /// Ejecuta sus animaciones una tras otra sobre su Target.
    /// </summary>
    public class StoryBoard : AnimationBase
    {
        public List<AnimationBase> Animations { get; } = new List<AnimationBase>();

        protected override async Task BeginAnimation()
        {
            foreach (var animation in Animations)
            {
                animation.Target = Target;
                await animation.Begin();
            }
        }
    }
}
