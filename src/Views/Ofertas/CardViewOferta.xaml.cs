/*
 * Displays one offer card as a Xamarin.Forms page. Each constructor loads the XAML, titles the
 * page with the card's Titulo, and binds a CardViewOfertaViewModel built from its own arguments,
 * so all behaviour lives in the view model.
 */
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.ViewModels.Ofertas;
using System.Collections.ObjectModel;
using System.Xml.Schema;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Ofertas
{
    using Login = SolteNo.Models.Login;

    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CardViewOferta : ContentPage
	{
        public CardViewOferta(CardDataModel cardDataModel, Login login, ObservableCollection<CardDataModel> CardDataCollection, ListView listView, bool bInscribirse = false)
        {
			InitializeComponent();

			this.Title = cardDataModel.Titulo;
			// Hands the view model this page's own Navigation; bInscribirse stays false unless the
			// caller sets it.
			this.BindingContext = new CardViewOfertaViewModel(cardDataModel, login, CardDataCollection, listView, bInscribirse, Navigation);
		}

		public CardViewOferta(CardDataModel cardDataModel, INavigation nav, ObservableCollection<CardDataModel> CardDataCollection, ListView listView)
		{
			InitializeComponent();
			this.Title = cardDataModel.Titulo;
			// Uses the caller's INavigation rather than this page's own.
			this.BindingContext = new CardViewOfertaViewModel(cardDataModel, nav, CardDataCollection, listView);
		}


		public CardViewOferta(CardDataModel cardDataModel, Login login)
		{
			InitializeComponent();
			this.Title = cardDataModel.Titulo;
			// Passes no collection or list view to the view model.
			this.BindingContext = new CardViewOfertaViewModel(cardDataModel, login, Navigation);
		}
	}
}
