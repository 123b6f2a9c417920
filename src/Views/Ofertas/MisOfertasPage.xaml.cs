/*
 * Lists cards bound to a MisOfertasViewModel built from this page's Navigation and the login
 * passed in. Selecting a row pushes a CardViewOferta for the view model's SelectedItem. The back
 * button hands control to MainPage.RegresarAOfertas. The DesInscribirme button removes its card
 * only when the view model's command returns true, then shows lblEmpty once the collection is
 * empty.
 */
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.ViewModels.Ofertas;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Ofertas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MisOfertasPage : ContentPage
    {
        MisOfertasViewModel viewModel;
        Models.Login login;
        Login.MainPage MainPage;
        public MisOfertasPage(Models.Login log, Login.MainPage mainPage)
        {
            InitializeComponent();
            BindingContext = viewModel = new MisOfertasViewModel(Navigation, log);
            login = log;
            MainPage = mainPage;
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with null, and this return ends
            // that second call.
            if (e.SelectedItem == null)
                return;

            // Reads viewModel.SelectedItem, not e.SelectedItem.
            Navigation.PushAsync(new CardViewOferta(viewModel.SelectedItem, login));
            ((ListView)sender).SelectedItem = null;
        }

        protected override bool OnBackButtonPressed()
        {
            MainPage.RegresarAOfertas(login);
            // Returning true replaces the default back navigation.
            return true;
        }

        private async void BtnDesInscribirme_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                Button b = (Button)sender;
                // Each button's CommandParameter holds the card it sits on.
                CardDataModel itemSelected = (CardDataModel)b.CommandParameter;
                
                if (await viewModel.ExecuteDesInscribirseCommand(itemSelected))
                {
                    viewModel.CardDataCollection.Remove(itemSelected);
                }
                if(viewModel.CardDataCollection.Count == 0)
                {
                    lblEmpty.IsVisible = true;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
