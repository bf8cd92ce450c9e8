/*
 * Fills the about page's version label according to the app's deployment channel, once, when the
 * page is constructed.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

using PelteMex.ViewModels;

namespace PelteMex.Views
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // This must run before the switch, because it creates VersionWarningLabel from the
            // XAML.
            InitializeComponent();
            // Alpha and Beta both show the same red preview warning with the version. Release
            // shows only the version, in the label's existing color. A channel value with no case
            // leaves the label as the XAML sets it.
            switch (App.CurrentDeploymentChannel)
            {
                case PelteMex.App.DeploymentChannels.Alpha:
                    VersionWarningLabel.Text = "Version BETA - v." + AppInfo.VersionString + Environment.NewLine + "Attention, cette application est en cours de développement et est à considérer comme une preview, des problèmes peuvent survenir";
                    VersionWarningLabel.TextColor = Color.Red;
                    break;

                case PelteMex.App.DeploymentChannels.Beta:
                    VersionWarningLabel.Text = "Version BETA - v." + AppInfo.VersionString + Environment.NewLine + "Attention, cette application est en cours de développement et est à considérer comme une preview, des problèmes peuvent survenir";
                    VersionWarningLabel.TextColor = Color.Red;
                    break;

                case PelteMex.App.DeploymentChannels.Release:
                    VersionWarningLabel.Text = "v." + AppInfo.VersionString;
                    break;
            }
        }

        /// <summary>
        /// Nothing is refreshed here, so the label keeps its constructor text each time the page
        /// reappears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
