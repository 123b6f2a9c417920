/*
 * A view whose properties pass straight through to an image and two labels from its XAML, hiding
 * the second label while its text is null.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchBoardButton : ContentView
    {
        public ImageSource Icon
        {
            get { return SwitchboardIcon.Source; }
            set { SwitchboardIcon.Source = value; }
        }
        public string Label1
        {
            get { return SwitchboardLabel1.Text; }
            set { SwitchboardLabel1.Text = value; }
        }
        public string Label2
        {
            get { return SwitchboardLabel2.Text; }
            set
            {
                SwitchboardLabel2.Text = value;
                // An empty string still counts as text and shows the label.
                SwitchboardLabel2.IsVisible = value != null;
            }
        }

        public SwitchBoardButton()
        {
            InitializeComponent();

            // Needs InitializeComponent first, since the labels come from the XAML.
            if(Label2 == null)
            {
                SwitchboardLabel2.IsVisible = false;
            }
        }
    }
}
