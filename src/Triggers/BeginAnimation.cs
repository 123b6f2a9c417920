/*
 * A trigger action that, when a Xamarin.Forms trigger fires, awaits Begin on its Animation and
 * does nothing if none is set.
 */
using SolteNo.Animations.Base;
using Xamarin.Forms;

namespace SolteNo.Triggers
{
    public class BeginAnimation : TriggerAction<VisualElement>
    {
        public AnimationBase Animation { get; set; }

        protected override async void Invoke(VisualElement sender)
        {
            if (Animation != null)
            {
                await Animation.Begin();
            }
        }
    }
}
