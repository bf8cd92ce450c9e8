/*
 * Gives the about page its title and two commands that open the documentation page and the home
 * web page in the browser through Xamarin.Essentials.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelteMex.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = "À propos";
            OpenDocCommand = new Command(async () => await Browser.OpenAsync("https://www.logiciel.example/documentation"));
            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://www.logiciel.example"));
        }

        public ICommand OpenDocCommand { get; }

        public ICommand OpenWebCommand { get; }
    }
}
