/*
 * Shows alerts on the current application's main page. ShowAsync waits for its single button to be
 * pressed. AskAsync returns true for the first button and false for the second.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PelteMex.Services
{
    public class MessageService : IMessageService
    {
        public async Task ShowAsync(string title, string message, string button)
        {
            await Application.Current.MainPage.DisplayAlert(title, message, button);
        }

        public async Task<bool> AskAsync(string title, string message, string firstButton, string secondButton)
        {
            return await Application.Current.MainPage.DisplayAlert(title, message, firstButton, secondButton);
        }
    }
}
