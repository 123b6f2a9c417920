/*
 * Shows a given address in a web view under a given page title, with a progress bar that is
 * visible while a navigation runs. On Android, document links are opened outside the page instead.
 */
using System;

using SolteNo.Models;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Comun
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        public WebViewPage(Uri URL, string titulo)
        {
            InitializeComponent();

            webView.Source = URL;
            Title = titulo;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Animates only to 90% over 900 ms. The bar never reaches full; OnNavigated hides it
            // instead.
            await progress.ProgressTo(0.9, 900, Easing.SpringIn);
        }

        protected void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            progress.IsVisible = true;

            if (Device.RuntimePlatform == Device.Android && 
                !e.Url.ToLower().Contains("firmapdf.aspx") &&
                !e.Url.ToLower().Contains("visorpdf.aspx"))
            {
                // Lower-cased substring match, so "Informe.PDF?id=3" also counts. The two viewer
                // pages excluded above stay in the web view.
                if (e.Url.ToLower().Contains(".pdf") || 
                    e.Url.ToLower().Contains(".doc") || 
                    e.Url.ToLower().Contains(".docx")
                    )
                {
                    Device.OpenUri(new Uri(e.Url));
                    e.Cancel = true;
                }
            }
        }

        protected void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            progress.IsVisible = false;
        }
    }
}
