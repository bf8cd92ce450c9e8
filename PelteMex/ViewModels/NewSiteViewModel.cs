/*
 * Collects the fields of a new site from the form. On save it builds a Site whose Id is a fresh
 * GUID string, adds it to the site store and navigates back one level.
 */
using System;
using PelteMex.Models;
using Xamarin.Forms;

namespace PelteMex.ViewModels
{
    public class NewSiteViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public string Login { get; set; }
        public string URL { get; set; }
        public int ServerPort { get; set; }
        public int AudioPort { get; set; }
        public int CommandPort { get; set; }
        /// <summary>
        /// The three flags start as true, so a site made here is editable and shows its properties
        /// unless the form changes them.
        /// </summary>
        public bool CanEditName { get; set; } = true;
        public bool CanEditProperties { get; set; } = true;
        public bool ShowProperties { get; set; } = true;

        public Command SaveCommand { get; }

        public NewSiteViewModel()
        {
            SaveCommand = new Command(OnSave);
        }

        private async void OnSave()
        {
            Site newSite = new Site
            {
                Id = Guid.NewGuid().ToString(),
                Name = Name,
                Login = Login,
                URL = URL,
                ServerPort = ServerPort,
                AudioPort = AudioPort,
                CommandPort = CommandPort,
                CanEditName = CanEditName,
                CanEditProperties = CanEditProperties,
                ShowProperties = ShowProperties
            };

            await SitesStore.AddSiteAsync(newSite);
            // ".." returns to the previous page, and only after the store has finished adding the
            // site.
            await Shell.Current.GoToAsync("..");
        }
    }
}
