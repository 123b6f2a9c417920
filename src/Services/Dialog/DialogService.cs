/*
 * Shows a one-button alert through Acr.UserDialogs; the returned task completes when the user
 * dismisses it.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace SolteNo.Services.Dialog
{
    public class DialogService : IDialogService
    {
        public Task ShowAlertAsync(string message, string title, string buttonLabel)
        {
            return UserDialogs.Instance.AlertAsync(message, title, buttonLabel);
        }
    }
}
