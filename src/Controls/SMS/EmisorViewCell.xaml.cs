/*
 * List cell that the template selector uses for SMS items whose Emisor is "EMPRESA";
 * InitializeComponent builds its layout from the compiled XAML.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SolteNo.Controls.SMS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmisorViewCell : ViewCell
    {
        public EmisorViewCell()
        {
            InitializeComponent();
        }

    }
}
