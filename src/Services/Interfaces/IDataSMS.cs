/*
 * Chat service over SMS objects. GetMisChatsAsync returns the chat-list rows,
 * GetMisSMSPorChatAsync returns one conversation, and GetSMSPendientesAsync returns a count as
 * long.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using SolteNo.Models;
using SolteNo.Models.CustomModels;

namespace SolteNo.Services.Interfaces
{
    public interface IDataSMS
    {
        Task<string> AddSMSAsync(SMS sms);

        Task<string> UpdateEstadoSMSAsync(SMS sms);

        Task<ObservableCollection<SMS>> GetMisSMSPorChatAsync(Login login, int empresaconversacion, long codigoconversacion);

        Task<ObservableCollection<SMS>> GetMisChatsAsync(Login login);

        Task<long> GetSMSPendientesAsync(Login login);
    }
}
