/*
 * LoginViewModel calls GetLoginAsync with a trimmed user name and the untrimmed password.
 */
using System.Threading.Tasks;

namespace SolteNo.Services.Interfaces
{
    public interface IDataLogin<T>
    {
        Task<T> GetLoginAsync(string usu, string pass);

        Task<string> GetEmailRecuperaciónAsync(string usu);
    }
}
