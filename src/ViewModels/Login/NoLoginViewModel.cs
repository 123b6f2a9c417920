/*
 * Bindable state for the offer list shown without a session. The collection and the refreshing
 * flag notify the view when they are replaced or toggled.
 */
using System.Collections.ObjectModel;
using SolteNo.Models.CustomModels;
using SolteNo.ViewModels.Base;

namespace SolteNo.ViewModels.Login
{
    /// <summary>
    /// Ofertas vistas sin sesión iniciada.
    /// </summary>
    public class NoLoginViewModel : ViewModelBase
    {
        private ObservableCollection<CardDataModel> _cardDataCollection;
        private bool _isRefreshing;

        /// <summary>
        /// Plain auto-property: setting it raises no PropertyChanged, so the view is not told of
        /// changes made in code.
        /// </summary>
        public CardDataModel SelectedItem { get; set; }

        public ObservableCollection<CardDataModel> CardDataCollection
        {
            get { return _cardDataCollection; }
            set
            {
                _cardDataCollection = value;
                RaisePropertyChanged(() => CardDataCollection);
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }
    }
}
