/*
 * Shared static settings: base addresses for the backend API and the web portal, plus foreground
 * and login-screen flags.
 */
using Xamarin.Forms;

namespace SolteNo
{
    public partial class App : Application
    {
        public static string APIBackendUrl = "https://www2.portal.example/apirestqualityapp";
        public static string WebPeldeZaUrl = "https://www2.portal.example/Trabajadores";
        public static bool bEstoyEnForeground { get; set; } = false;
        public static bool bPantallaLoginLanzada = false;
    }
}
