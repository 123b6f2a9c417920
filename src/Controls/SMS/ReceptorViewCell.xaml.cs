/*
 * Gives a list cell a circular image decoded from a Base64 picture kept in the general settings.
 * It also declares a Label subclass that adds nothing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SolteNo.Controls.SMS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceptorViewCell : ViewCell
    {
        public ReceptorViewCell()
        {
            InitializeComponent();

            // An empty setting leaves the image source as set by the XAML.
            if (Helpers.Settings.GetGeneralSettings("ImagenCandidatoTQ") != "")
            {
                byte[] byteImagenCandidato = System.Convert.FromBase64String(Helpers.Settings.GetGeneralSettings("ImagenCandidatoTQ"));
                // The factory makes a fresh stream over the same bytes on each call.
                circleImageReceptor.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(byteImagenCandidato));
            }

        }
    }

    public class SMSHyperLinkLabel : Label
    {
        public SMSHyperLinkLabel()
        {
        }
    }

}
