namespace SolteNo.ViewModels.Base
{
    /// <summary>
    /// Base de las ViewModels: añade IsBusy, que notifica sus cambios.
    /// </summary>
    public abstract class ViewModelBase : ExtendedBindableObject
    {
        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }
    }
}
