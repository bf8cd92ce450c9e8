/*
 * Builds the app's Shell flyout: it shows version and deployment channel, registers page routes,
 * and adds one menu entry per site from a SitesViewModel. The view model's sites are loaded
 * synchronously in the constructor, turned into menu items, and rebuilt whenever the view model
 * raises CollectionLoaded. Clicking a site marks its icon as selected, passes the site to the view
 * model, opens the audio recorder page and broadcasts the site Id on "SelectedSiteChanged". The
 * same message, received through MessagingCenter, redraws every site icon on the main thread, so
 * the selection marks stay in step with that broadcast. The flyout also holds an About entry
 * guarded against repeat pushes, a login entry and a light/dark theme toggle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Resources;
using PelteMex.Models;
using PelteMex.ViewModels;
using PelteMex.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelteMex
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Every site menu item currently added to the Shell; ReloadSiteList relies on it to know
        /// which Shell items belong to sites.
        /// </summary>
        private readonly ObservableCollection<MyMenuItem> siteMenuItem = new ObservableCollection<MyMenuItem>();

        public SitesViewModel _sitesViewModel;

        /// <summary>
        /// True only while the constructor runs, so the CollectionLoaded handler skips rebuilding
        /// until construction has finished.
        /// </summary>
        private readonly bool isLoading = true;
        

        /// <summary>
        /// Set when AboutPage is pushed and cleared when the flyout opens again, so repeated taps
        /// push at most one AboutPage per flyout opening.
        /// </summary>
        bool aboutItemClicked = false;

        public AppShell()
        {
            InitializeComponent();
            VersionNumber.Text = AppInfo.VersionString;

            // Release keeps the label's default colour; Beta and Alpha are shown in red. Any other
            // channel value leaves the label unchanged.
            switch (App.CurrentDeploymentChannel)
            {
                case App.DeploymentChannels.Release:
                    VersionChannel.Text = "Release";
                    break;
                case App.DeploymentChannels.Beta:
                    VersionChannel.Text = "Bêta";
                    VersionChannel.TextColor = Color.Red;
                    break;
                case App.DeploymentChannels.Alpha:
                    VersionChannel.Text = "Alpha";
                    VersionChannel.TextColor = Color.Red;
                    break;
            }

            // These routes let GoToAsync reach the pages by name, since they are not declared as
            // Shell items.
            Routing.RegisterRoute("SiteDetailPage", typeof(SiteDetailPage));
            Routing.RegisterRoute("NewSitePage", typeof(NewSitePage));
            Routing.RegisterRoute("AboutPage", typeof(AboutPage));

            BindingContext = _sitesViewModel = new SitesViewModel();
            // The constructor blocks until the first load task completes, so LoadSiteList reads a
            // filled Sites collection.
            _sitesViewModel.ExecuteLoadSitesCommand().Wait();
            LoadSiteList();

            // Subscribed after the first build, so only later loads rebuild the menu, and only
            // through ReloadSiteList, which removes the old entries first.
            _sitesViewModel.CollectionLoaded += () => {
                if (!isLoading)
                {
                    ReloadSiteList();
                }
            };
            isLoading = false;

            LoadMessagingCenter();


            // When an incoming value is present, the Shell starts on the sites item rather than
            // its default item.
            if (!String.IsNullOrEmpty(App.IncomingVConf))
            {
                CurrentItem = SitesItem;
            }
        }

        private void LoadMessagingCenter()
        {

            // The payload is a site Id; the matching menu item gets the check icon and all others
            // the circle icon. Work is moved to the main thread because the message may arrive
            // from elsewhere and icons are UI state.
            MessagingCenter.Subscribe<string>(this, "SelectedSiteChanged", (itemId) =>
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (MyMenuItem menu in siteMenuItem)
                    {
                        if (menu.Tag.Id != itemId)
                        {
                            FontImageSource fontImageSource = new FontImageSource
                            {
                                FontFamily = "FAR",
                                Glyph = "\uf111"//circle" font awsome codepoint
                            };
                            // The icon colour follows the app theme, taken from the light and dark
                            // text colour resources.
                            fontImageSource.SetAppThemeColor(FontImageSource.ColorProperty, (Color)Application.Current.Resources["LightTextPrimaryColor"], (Color)Application.Current.Resources["DarkTextPrimaryColor"]);
                            menu.IconImageSource = fontImageSource;
                        }
                        else
                        {
                            FontImageSource fontImageSource = new FontImageSource
                            {
                                FontFamily = "FAS",
                                Glyph = "\uf058"// check-circle" font awsome codepoint
                            };

                            fontImageSource.SetAppThemeColor(FontImageSource.ColorProperty, (Color)Application.Current.Resources["LightTextPrimaryColor"], (Color)Application.Current.Resources["DarkTextPrimaryColor"]);
                            menu.IconImageSource = fontImageSource;
                        }
                    }
                });
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void Shell_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the flyout opening clears the About guard; closing it leaves the guard set.
            if (e.PropertyName.Equals("FlyoutIsPresented"))
            {

                if (FlyoutIsPresented)
                {
                    aboutItemClicked = false;
                }
            }
        }

        async void OnMenuItemClicked(object sender, EventArgs e)
        {


            // The leading "//" makes this an absolute route, replacing the current navigation
            // stack.
            await Shell.Current.GoToAsync("//LoginPage");
        }

        async void OnAboutItemClicked(object sender, EventArgs e)
        {
            if (!aboutItemClicked)
            {
                aboutItemClicked = true;

                await Navigation.PushAsync(new AboutPage());
                Shell.Current.FlyoutIsPresented = false;
            }
        }

        /// <summary>
        /// RequestedTheme gives the theme in effect, so the toggle flips whichever one is shown.
        /// The choice is stored under "AppTheme" as 2 for dark and 1 for light, and
        /// "AppThemeChanged" is broadcast with "dark" or "light".
        /// </summary>
        public void Handle_ModeChange(object sender, EventArgs e)
        {
            //toggle the UserAppTheme value everytime the button is clicked.
            if (Application.Current.RequestedTheme == OSAppTheme.Light)
            {
                Application.Current.UserAppTheme = OSAppTheme.Dark;
                Preferences.Set("AppTheme", 2);
                MessagingCenter.Send<string>("dark", "AppThemeChanged");
            }
            else
            {
                Application.Current.UserAppTheme = OSAppTheme.Light;
                Preferences.Set("AppTheme", 1);
                MessagingCenter.Send<string>("light", "AppThemeChanged");
            }
        }

        public void LoadSiteList()
        {
            // Each site starts with the circle icon and swaps to the check icon if it is active.
            // The text joins name and login, so Name "Main" with Login "bob" reads "Main (bob)".
            foreach (Site site in _sitesViewModel.Sites)
            {
                FontImageSource fontImageSource = new FontImageSource
                {
                    FontFamily = "FAR",
                    Glyph = "\uf111"//circle" font awsome codepoint
                };
                fontImageSource.SetAppThemeColor(FontImageSource.ColorProperty, (Color)Application.Current.Resources["LightTextPrimaryColor"], (Color)Application.Current.Resources["DarkTextPrimaryColor"]);


                if (site.IsActive)
                {
                    fontImageSource = new FontImageSource
                    {
                        FontFamily = "FAS",

                        Glyph = "\uf058"// check-circle" font awsome codepoint
                    };
                    fontImageSource.SetAppThemeColor(FontImageSource.ColorProperty, (Color)Application.Current.Resources["LightTextPrimaryColor"], (Color)Application.Current.Resources["DarkTextPrimaryColor"]);
                }
                MyMenuItem siteButton = new MyMenuItem
                {
                    Tag = site,
                    Text = site.Name + " (" + site.Login + ")",
                    IconImageSource = fontImageSource,
                    StyleClass = new List<string> { "MenuItemLayoutStyle" }
                };
                // Added both to the Shell, which hosts it in a ShellItem reached later through
                // Parent, and to the tracking list used for icon updates and removal.
                Items.Add(siteButton);
                siteMenuItem.Add(siteButton);

                

                siteButton.Clicked += async (o, ea) =>
                {
                    try
                    {
                        // Clicking the site that is already active does nothing.
                        if (((MyMenuItem)o).Tag.IsActive)
                        {
                            // fait rien STP ! 
                            return;
                        }

                        foreach (MyMenuItem menu in siteMenuItem)
                        {
                            if (menu != ((MyMenuItem)o))
                            {
                                FontImageSource fontImageSource2 = new FontImageSource
                                {
                                    FontFamily = "FAR",
                                    Glyph = "\uf111"//circle" font awsome codepoint
                                };
                                fontImageSource2.SetAppThemeColor(FontImageSource.ColorProperty, (Color)Application.Current.Resources["LightTextPrimaryColor"], (Color)Application.Current.Resources["DarkTextPrimaryColor"]);

                                menu.IconImageSource = fontImageSource2;
                            }
                            else
                            {
                                FontImageSource fontImageSource2 = new FontImageSource
                                {
                                    FontFamily = "FAS",

                                    Glyph = "\uf058"// check-circle" font awsome codepoint
                                };
                                fontImageSource2.SetAppThemeColor(FontImageSource.ColorProperty, (Color)Application.Current.Resources["LightTextPrimaryColor"], (Color)Application.Current.Resources["DarkTextPrimaryColor"]);
                                menu.IconImageSource = fontImageSource2;
                            }

                        }

                        // The view model is told of the chosen site and asked to save before the
                        // page changes.
                        this._sitesViewModel.OnSiteChecked(((MyMenuItem)o).Tag);
                        this._sitesViewModel.OnSaveSites();


                        // Navigation is skipped when the recorder page is already showing.
                        if (!(Shell.Current.CurrentPage is AudioRecorderPage))
                        {
                            await Shell.Current.GoToAsync("//AudioRecorderPage");
                        }
                        
                        // The broadcast reaches the subscription above, which redraws the icons
                        // again from the Id.
                        MessagingCenter.Send<string>(((MyMenuItem)o).Tag.Id, "SelectedSiteChanged");

                        Shell.Current.FlyoutIsPresented = false;
                    }
                    catch
                    {

                    }
                };
            }
        }


        public void ReloadSiteList()
        {
            try
            {
                // Each menu item's Parent is the Shell item hosting it, so that host is what gets
                // removed from Items.
                foreach(MyMenuItem site in siteMenuItem) {
                    Items.Remove((ShellItem)site.Parent);
                }
                // Cleared after removal because the list is the only record of which Shell items
                // belong to sites; exceptions during removal are ignored and the rebuild still
                // runs.
                siteMenuItem.Clear();
                
            }
            catch
            {
            }

            LoadSiteList();
        }
    }
}
