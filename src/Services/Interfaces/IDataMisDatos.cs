/*
 * Service contract with a single asynchronous yes/no query, GetHayVestuario.
 */
using System.Threading.Tasks;

namespace SolteNo.Services.Interfaces
{
    public interface IDataMisDatos<T>
    {
        Task<bool> GetHayVestuario();
    }
}
