/*
 * Asks the registered IDataMisDatos service, or a new DataMisDatos when DependencyService has
 * none, whether there is a Vestuario section, and stores the answer in EsVisible, whose change
 * notice updates any bound view.
 */
using SolteNo.Models;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.ViewModels.Base;
using Xamarin.Forms;

namespace SolteNo.ViewModels.MisDatos
{
    using Login = SolteNo.Models.Login;

    /// <summary>
    /// Mis Datos: el botón de Vestuario solo se ve si el servidor tiene esa sección.
    /// </summary>
    public class MisDatosViewModel : ViewModelBase
    {
        private bool _esVisible;

        public bool EsVisible
        {
            get { return _esVisible; }
            set
            {
                _esVisible = value;
                RaisePropertyChanged(() => EsVisible);
            }
        }

        public MisDatosViewModel(Login login)
        {
            CargarVestuarioAsync();
        }

        /// <summary>
        /// Started from the constructor without being awaited, so EsVisible reads false until the
        /// answer arrives.
        /// </summary>
        private async void CargarVestuarioAsync()
        {
            IDataMisDatos<Login> data = DependencyService.Get<IDataMisDatos<Login>>() ?? new DataMisDatos();
            EsVisible = await data.GetHayVestuario();
        }
    }
}
