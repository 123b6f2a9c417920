using Xamarin.Forms;

namespace SolteNo.Controls
{
    /// <summary>
    /// Label que la plataforma corta tras MaxLines líneas.
    /// </summary>
    public class MultiLineBreakLabel : Label
    {
    }
}
