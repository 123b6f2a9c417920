/*
 * FuncionesGlobales passes a Login built from the stored UsuarioTQ to AddOrUpdateTokenDeviceAsync,
 * falling back to DataNotificaciones.
 */
using System.Threading.Tasks;

namespace SolteNo.Services.Interfaces
{
    public interface IDataNotificaciones<T>
    {
        Task<string> AddOrUpdateTokenDeviceAsync(T login);

        Task<string> PutRecibirNotificacionesAsync(int emp, int cod, string estado);

        Task<string> GetRecibirNotificacionesAsync(int emp, int cod);
    }
}
