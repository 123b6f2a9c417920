/*
 * Builds a filter page over a list of offer cards that the caller passes in, together with the
 * caller's toolbar item, list view and empty-results label. The constructor collects the distinct
 * Titulo and Poblacion values into two sorted pickers, each headed by a "Sin Especificar" entry at
 * index 0, and restores the last chosen indices from settings. Clicking the button filters the
 * caller's list view in place, updates the icon and the label, saves both indices and closes the
 * page.
 */
using SolteNo.Helpers;
using SolteNo.Models.CustomModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Ofertas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterOfertasPage : ContentPage
    {
        /// <summary>
        /// Hold distinct values only; they are the pickers' source before sorting.
        /// </summary>
        ObservableCollection<string> PuestosCollection;
        ObservableCollection<string> PoblacionesCollection;
        ObservableCollection<CardDataModel> CardDataCollection;

        ToolbarItem toolbarItem;
        ListView listView;
        Label lblVacia;

        /// <summary>
        /// The toolbar item, list view and label belong to the calling page, and Button_Clicked
        /// changes them directly.
        /// </summary>
        public FilterOfertasPage(ObservableCollection<CardDataModel> cardDataCollection, ToolbarItem toolbarItem, ListView listView, Label lblVacia)
        {
            InitializeComponent();
            try
            {
                this.toolbarItem = toolbarItem;
                this.listView = listView;
                this.lblVacia = lblVacia;
                CardDataCollection = cardDataCollection;
                PuestosCollection = new ObservableCollection<string>();
                PoblacionesCollection = new ObservableCollection<string>();
                // Linear Any checks deduplicate in first-seen order, so titles B, A, B give B, A.
                foreach (var item in CardDataCollection)
                {
                    if (!PuestosCollection.Any(p => p == item.Titulo))
                    {
                        PuestosCollection.Add(item.Titulo);
                    }
                    if (!PoblacionesCollection.Any(p => p == item.Poblacion))
                    {
                        PoblacionesCollection.Add(item.Poblacion);
                    }
                }

                var puestosOrdenados = PuestosCollection.OrderBy(p => p.ToString()).ToList();
                var poblacionesOrdenadas = PoblacionesCollection.OrderBy(p => p.ToString()).ToList();

                // Sorting first and inserting afterwards keeps the "no filter" entry at index 0,
                // so B, A becomes Sin Especificar, A, B.
                puestosOrdenados.Insert(0, "Sin Especificar");
                poblacionesOrdenadas.Insert(0, "Sin Especificar");

                pickerPuesto.ItemsSource = puestosOrdenados;
                pickerUbicacion.ItemsSource = poblacionesOrdenadas;

                pickerPuesto.SelectedIndex = 0;
                pickerUbicacion.SelectedIndex = 0;

                // Settings hold picker indices, not values, so a saved 2 reselects whatever is
                // third in the current sorted list.
                if (Settings.GetGeneralSettings("PoblacionTQ") != null && Settings.GetGeneralSettings("PoblacionTQ") != "")
                {
                    pickerUbicacion.SelectedIndex = int.Parse(Settings.GetGeneralSettings("PoblacionTQ"));
                }
                if (Settings.GetGeneralSettings("PuestoTQ") != null && Settings.GetGeneralSettings("PuestoTQ") != "")
                {
                    pickerPuesto.SelectedIndex = int.Parse(Settings.GetGeneralSettings("PuestoTQ"));
                }
            }
            catch (Exception)
            {

            }
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Index 0 on both pickers means no filter, so the original collection is shown
                // unchanged.
                if (pickerPuesto.SelectedIndex == 0 && pickerUbicacion.SelectedIndex == 0)
                {
                    toolbarItem.Icon = "filter_off";
                    listView.ItemsSource = CardDataCollection;
                }
                else
                {
                    toolbarItem.Icon = "filter_on";
                    if (pickerPuesto.SelectedIndex == 0 && pickerUbicacion.SelectedIndex != 0)
                    {
                        // Where is lazy and reads the picker's current selection each time the
                        // list view enumerates it.
                        listView.ItemsSource = CardDataCollection.Where(x => x.Poblacion.Equals(pickerUbicacion.SelectedItem.ToString()));
                    }
                    else if (pickerUbicacion.SelectedIndex == 0 && pickerPuesto.SelectedIndex != 0)
                    {
                        listView.ItemsSource = CardDataCollection.Where(x => x.Titulo.Equals(pickerPuesto.SelectedItem.ToString()));
                    }
                    else { listView.ItemsSource = CardDataCollection.Where(x => x.Titulo.Equals(pickerPuesto.SelectedItem.ToString()) && x.Poblacion.Equals(pickerUbicacion.SelectedItem.ToString())); }

                }

                // Counting enumerates the filtered query to decide whether the empty-results label
                // appears.
                if (listView.ItemsSource.OfType<CardDataModel>().Count() == 0)
                {
                    lblVacia.IsVisible = true;
                }
                else
                {
                    lblVacia.IsVisible = false;
                }

                // These indices are what the constructor restores the next time the page opens.
                Settings.SetGeneralSettings("PoblacionTQ", pickerUbicacion.SelectedIndex.ToString());
                Settings.SetGeneralSettings("PuestoTQ", pickerPuesto.SelectedIndex.ToString());

                // The call is not awaited, so the page is popped without waiting for navigation to
                // finish.
                Navigation.PopAsync();
            }
            catch (Exception)
            {

            }
        }
    }
}
