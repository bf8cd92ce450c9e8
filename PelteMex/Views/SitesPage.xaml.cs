/*
 * Shows the list of sites from a view model that is shared through the app shell and not created
 * here. Each time the page appears it lets the view model refresh first. Then, if
 * App.IncomingVConf holds a value, it opens a new-site page with that value and clears it so the
 * value is used only once.
 */
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelteMex.ViewModels;
using PelteMex.Models;

namespace PelteMex.Views
{
    [DesignTimeVisible(false)]
    public partial class SitesPage : ContentPage
    {
        private readonly SitesViewModel _viewModel;

        public SitesPage()
        {
            InitializeComponent();

            // The explicit cast requires Shell.Current to be an AppShell. Otherwise it throws
            // InvalidCastException before any binding is set.
            BindingContext = _viewModel = ((AppShell)Shell.Current)._sitesViewModel;

            // The list shows this view only when it has no items. The second label is pinned
            // bottom-right and pulled inward by its margin.
            SitesListView.EmptyView = new ContentView
            {
                Content = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,

                    Children =
                    {
                        new Label { Text = "Aucun site n'a été créé", FontSize = 18, HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center },

                        new Label { Text = "Appuyez ici pour ajouter un site :", HorizontalTextAlignment = TextAlignment.Center, FontSize = 11, FontAttributes = FontAttributes.Italic,
                                    VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0,0,95,37) },
                    }
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();

            if (!string.IsNullOrEmpty(App.IncomingVConf))
            {
                Navigation.PushAsync(new NewSitePage(App.IncomingVConf));
                // Clearing the value stops each later return to this page from pushing another
                // new-site page.
                App.IncomingVConf = null;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override void OnDisappearing()
        {
        }
    }
}
