/*
 * Inscription calls and offer lists for one solicitud. The lists come back as
 * ObservableCollection, ready for binding in views.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace SolteNo.Services.Interfaces
{
    public interface IDataOfertas<T>
    {
        Task<string> GetInscripcionAsync(int emp, int cen, int oferta, long solicitud);

        Task<string> GetDesinscripcionAsync(int emp, int cen, int oferta, long solicitud);

        Task<ObservableCollection<T>> GetOfertasAsync(long solicitud);

        Task<ObservableCollection<T>> GetMisOfertasAsync(long solicitud);
    }
}
