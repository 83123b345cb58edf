using System;
using System.Threading.Tasks;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Pyxis.Alpaca.Layout
{
    /// <summary>
    /// Catches what a page throws, such as a page for a rotator number that does not exist: the error
    /// shows as a toast and the user goes to the home page, rather than the connection breaking.
    /// </summary>
    public class HomeOnError : ErrorBoundary
    {
        [Inject]
        private IToastService ToastService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        protected override Task OnErrorAsync(Exception exception)
        {
            // A page that failed once may fail again before the user is home: one toast is enough.
            if (CurrentException != null)
                return Task.CompletedTask;
            ToastService.ShowError(exception.Message);
            NavigationManager.NavigateTo("/");
            return Task.CompletedTask;
        }
    }
}
