/*
 * IsValidUserRule calls GetValidUser synchronously. The identifier types, RGPD text and user
 * creation go through the asynchronous members.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolteNo.Models.Register;

namespace SolteNo.Services.Interfaces
{
    public interface IDataRegister<T>
    {
        Task<List<TipoIdentificador>> GetTiposNIF();

        Task<string> GetRGPD();

        bool GetValidUser(string user);

        bool GetValidNIF(string nif, string tipoiden);

        Task<string> PostUsuarioAsync(T register);

        string GetEmailBienvenida(int codigo);
    }
}
