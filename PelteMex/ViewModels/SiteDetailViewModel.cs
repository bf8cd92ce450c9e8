/*
 * Edits one saved site. Shell navigation sets SiteId from the query string, which loads the site
 * from the store into the bindable properties. The save and delete commands then write back or
 * remove the site with that same id before going back.
 */
using System;
using PelteMex.Models;
using Xamarin.Forms;

namespace PelteMex.ViewModels
{
    /// <summary>
    /// Maps the query parameter SiteId to the SiteId property, so navigating to a route ending in
    /// ?SiteId=x runs its setter.
    /// </summary>
    [QueryProperty(nameof(SiteId), nameof(SiteId))]
    public class SiteDetailViewModel : BaseViewModel
    {
        private string siteId;
        private string name;
        private string login;
        private string url;
        private int serverPort;
        private int audioPort;
        private int commandPort;
        private bool canEditName;
        private bool canEditProperties;
        private bool showProperties;
        private string _name;

        public string Name { get => name; set => SetProperty(ref name, value); }
        public string Login { get => login; set => SetProperty(ref login, value); }
        public string URL { get => url; set => SetProperty(ref url, value); }
        public int ServerPort { get => serverPort; set => SetProperty(ref serverPort, value); }
        public int AudioPort { get => audioPort; set => SetProperty(ref audioPort, value); }
        public int CommandPort { get => commandPort; set => SetProperty(ref commandPort, value); }
        public bool CanEditName { get => canEditName; set => SetProperty(ref canEditName, value); }
        public bool CanEditProperties { get => canEditProperties; set => SetProperty(ref canEditProperties, value); }
        public bool ShowProperties { get => showProperties; set => SetProperty(ref showProperties, value); }

        /// <summary>
        /// The page's title: the site's name as loaded.
        /// </summary>
        public string _Name { get => _name; set => SetProperty(ref _name, value); }

        /// <summary>
        /// Set only in LoadSiteId, so they keep the name and URL as loaded while Name and URL are
        /// edited.
        /// </summary>
        public string SavedName { get; private set; }
        public string SavedURL { get; private set; }

        public Command SaveCommand { get; }
        public Command DeleteSiteCommand { get; }

        public SiteDetailViewModel()
        {
            SaveCommand = new Command(OnSave);
            DeleteSiteCommand = new Command(OnDelete);
        }

        public string SiteId
        {
            get => siteId;
            // Every assignment reloads, even with the same id. LoadSiteId is async void, so the
            // setter returns before the fields are filled.
            set
            {
                siteId = value;
                LoadSiteId(value);
            }
        }

        public async void LoadSiteId(string id)
        {
            try
            {
                var site = await SitesStore.GetSiteAsync(id);
                // A chained assignment: site.Name goes to SavedName, then _Name, then Name, so all
                // three start equal.
                Name = _Name = SavedName = site.Name;
                Login = site.Login;
                URL = SavedURL = site.URL;
                ServerPort = site.ServerPort;
                AudioPort = site.AudioPort;
                CommandPort = site.CommandPort;
                CanEditName = site.CanEditName;
                CanEditProperties = site.CanEditProperties;
                ShowProperties = site.ShowProperties;
            }
            catch (Exception)
            {
                // Any failure, including a null site that throws when Name is read, only writes a
                // console line; properties set before the failure keep their new values.
                Console.WriteLine("Impossible de charger le site");
            }
        }

        private async void OnSave()
        {
            // The Site sent carries only the id, name, login, URL and ports. CanEditName,
            // CanEditProperties and ShowProperties keep whatever values Site starts with.
            await SitesStore.UpdateSiteAsync(new Site
            {
                Id = siteId,
                Name = Name,
                Login = Login,
                URL = URL,
                ServerPort = ServerPort,
                AudioPort = AudioPort,
                CommandPort = CommandPort
            });
            await Shell.Current.GoToAsync("..");
        }

        private async void OnDelete()
        {
            // Deletion uses the id received through navigation, not any edited field.
            await SitesStore.DeleteSiteAsync(siteId);
            await Shell.Current.GoToAsync("..");
        }
    }
}
