using Xamarin.Forms;

namespace SolteNo.Controls.SMS
{
    /// <summary>
    /// Editor del chat: la plataforma redondea sus esquinas (HasRoundedCorner) y lo hace crecer
    /// con el texto (IsExpandable); ReturnType es la tecla de retorno del teclado.
    /// </summary>
    public class CustomEditor : Editor
    {
        public static readonly BindableProperty HasRoundedCornerProperty =
            BindableProperty.Create(nameof(HasRoundedCorner), typeof(bool), typeof(CustomEditor), false);

        public static readonly BindableProperty IsExpandableProperty =
            BindableProperty.Create(nameof(IsExpandable), typeof(bool), typeof(CustomEditor), false);

        public static readonly BindableProperty ReturnTypeProperty =
            BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(CustomEditor), ReturnType.Default);

        public bool HasRoundedCorner
        {
            get => (bool)GetValue(HasRoundedCornerProperty);
            set => SetValue(HasRoundedCornerProperty, value);
        }

        public bool IsExpandable
        {
            get => (bool)GetValue(IsExpandableProperty);
            set => SetValue(IsExpandableProperty, value);
        }

        public ReturnType ReturnType
        {
            get => (ReturnType)GetValue(ReturnTypeProperty);
            set => SetValue(ReturnTypeProperty, value);
        }
    }
}
