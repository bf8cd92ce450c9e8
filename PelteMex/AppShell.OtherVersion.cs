/*
 * Builds the shell's flyout menu from Consts.Sites when constructed: a Home entry, then one entry
 * per site, then a Settings entry, in that order. Each site entry and the Settings entry carries a
 * route string "Parse_Site?Name=..." as its command parameter. ReloadSiteList empties Items and
 * runs the same build again. The shell also watches its own CurrentItem changes and compares the
 * current location with the Settings route.
 */
using System;
using Xamarin.Forms;
using PelteMex.Views;

namespace PelteMex
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public AppShell()
        {
            InitializeComponent();
            LoadMessagingCenter();
            LoadSiteList();
        }

        private void LoadMessagingCenter()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here rather than in the constructor means that property changes made
            // before the shell first appears are not seen.
            PropertyChanged += Shell_PropertyChanged;
        }

        private void Shell_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentItem")
            {
                // This is the Settings menu item's command parameter with a leading //, which
                // makes it an absolute shell route.
                if (CurrentState.Location == new System.Uri("//Parse_Site?Name=Settings", System.UriKind.Relative))
                {
                }
            }

        }

        private void OnMenuItemClicked(object sender, EventArgs e)
        {
        }

        private void OnAboutItemClicked(object sender, EventArgs e)
        {
            DisplayAlert("About Item", "You clicked on 'more'!", "Ok");

        }

        public void Handle_ModeChange(object sender, EventArgs e)
        {


        }

        public void LoadSiteList()
        {
            try
            {
                int SiteCount = Consts.Sites.Count;


                MenuItem t = new MenuItem();

                t.Text = "Home";
                t.IconImageSource = "altile67.png";
                Items.Add(t);

                // i + 1 <= SiteCount is the same as i < SiteCount, so with 3 sites i runs 0, 1, 2;
                // with 0 sites only Home and Settings are added.
                for (int i = 0; i + 1 <= SiteCount; i++)
                {
                    MenuItem m = new MenuItem();

                    m.Text = Consts.Sites[i].FullName;
                    m.IconImageSource = Consts.Sites[i].LogoUrl;
                    m.CommandParameter = "Parse_Site?Name=" + Consts.Sites[i].Name;
                    // The command's parameter, the route string, reaches OnMenuItemClicked as
                    // sender.
                    m.Command = new Command(o => OnMenuItemClicked(o, EventArgs.Empty));

                    Items.Add(m);
                }

                MenuItem m3 = new MenuItem();
                m3.Text = "Settings";
                m3.IconImageSource = "cog.png";

                m3.CommandParameter = "Parse_Site?Name=Settings";
                m3.Command = new Command(o => OnMenuItemClicked(o, EventArgs.Empty));
                Items.Add(m3);

            }
            catch (Exception ex)
            {
            }
        }


        public void ReloadSiteList()
        {
            try
            {
                // LoadSiteList only appends, so clearing first keeps Home and Settings from
                // appearing twice.
                Items.Clear();
                LoadSiteList();


            }
            catch (Exception ex)
            {
            }
        }

    }



}
