/*
 * Backs the list of computers. Worker code fills ComputersCollection through ClearComputers and
 * AddComputersAsync. Tapping a computer makes it the app default, saves it on the device, then
 * pops the page.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PelteMex.Models;
using PelteMex.Services;
using Xamarin.Forms;

namespace PelteMex.ViewModels
{
    public class ComputersViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved anew from DependencyService on every access.
        /// </summary>
        public IComputersStore<Computer> ComputersStore => DependencyService.Get<IComputersStore<Computer>>();

        public ObservableCollection<Computer> ComputersCollection { get; }
        public Command<Computer> ComputerTapped { get; }

        public ComputersViewModel()
        {
            Title = "Postes de travail";
            ComputersCollection = new ObservableCollection<Computer>();
            ComputerTapped = new Command<Computer>(OnComputerSelected);
        }

        public void OnAppearing()
        {
            IsBusy = false;
        }

        // Called from worker threads: the collection changes on the main thread.
        public Task ClearComputers()
        {
            return Device.InvokeOnMainThreadAsync(() => ComputersCollection.Clear());
        }

        /// <summary>
        /// The whole list is added in one main-thread call, with one Add and one change
        /// notification per computer.
        /// </summary>
        public Task AddComputersAsync(List<Computer> computers)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                foreach (var computer in computers)
                    ComputersCollection.Add(computer);
            });
        }

        /// <summary>
        /// A null computer is ignored. The default is set before the save, so it stays set even if
        /// the save throws.
        /// </summary>
        async void OnComputerSelected(Computer computer)
        {
            if (computer == null)
                return;

            App.DefaultComputer = computer;
            await ComputersStore.SaveSelectedComputerOnDevice(computer);
            await Shell.Current.Navigation.PopAsync();
        }
    }
}
