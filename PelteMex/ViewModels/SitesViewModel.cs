/*
 * Lists the saved sites. Each load clears Sites, refills it from the store, clears IsBusy and
 * raises CollectionLoaded. Checking a site makes it the only active one and the app default, and
 * OnSaveSites asks the store to write the list to the device.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PelteMex.Models;
using PelteMex.Views;
using Xamarin.Forms;

namespace PelteMex.ViewModels
{
    public class SitesViewModel : BaseViewModel
    {
        public ObservableCollection<Site> Sites { get; }
        public Command LoadSitesCommand { get; }
        public Command AddSiteCommand { get; }
        public Command<Site> SiteTapped { get; }

        /// <summary>
        /// Raised after each load, once Sites holds the saved sites.
        /// </summary>
        public event Notify CollectionLoaded;

        public SitesViewModel()
        {
            Title = "Gestion des sites";
            Sites = new ObservableCollection<Site>();
            LoadSitesCommand = new Command(async () => await ExecuteLoadSitesCommand());
            AddSiteCommand = new Command(async () => await Shell.Current.GoToAsync(nameof(NewSitePage)));
            // The tapped site's Id goes into the query string as SiteId, which SiteDetailViewModel
            // reads through its QueryProperty. A null site throws when its Id is read.
            SiteTapped = new Command<Site>(async (site) => await Shell.Current.GoToAsync($"{nameof(SiteDetailPage)}?{nameof(SiteDetailViewModel.SiteId)}={site.Id}"));
        }

        /// <summary>
        /// Every await completes at once, so the shell can wait on it from the main thread.
        /// </summary>
        public async Task ExecuteLoadSitesCommand()
        {
            try
            {
                Sites.Clear();
                var sites = await SitesStore.GetSitesAsync(true);
                if (sites != null)
                {
                    foreach (var site in sites)
                        Sites.Add(site);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Impossible de charger les sites : " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
            // Raised after the try block in every case, so after a store failure listeners see an
            // empty Sites.
            CollectionLoaded?.Invoke();
        }

        public async void OnAppearing()
        {
            await ExecuteLoadSitesCommand();
        }

        public void OnSiteChecked(Site site)
        {
            // Every item not equal to site under == is set inactive. If site is null or not in the
            // list, no item stays active, yet the default still becomes site.
            foreach (var item in Sites)
                item.IsActive = item == site;
            App.DefaultSite = site;
        }

        public async void OnSaveSites()
        {
            await SitesStore.SaveSitesOnDevice();
        }
    }
}
