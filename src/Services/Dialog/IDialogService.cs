/*
 * Contract for showing an alert with a message, title and button label.
 */
using System.Threading.Tasks;

namespace SolteNo.Services.Dialog
{
    public interface IDialogService
    {
        Task ShowAlertAsync(string message, string title, string buttonLabel);
    }
}
