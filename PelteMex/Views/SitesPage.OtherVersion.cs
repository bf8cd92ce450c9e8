/*
 * Lists sites through a SitesViewModel. The page creates one whenever anything else is bound, and
 * reloads the list each time the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelteMex.ViewModels;
using PelteMex.Helpers;
using PelteMex.Models;
using System.ComponentModel;

namespace PelteMex.Views
{
	[DesignTimeVisible(false)]
	public partial class SitesPage : ContentPage
	{

		public SitesPage()
		{
            InitializeComponent();
        }

		protected override void OnAppearing()  {
			SitesViewModel viewModel = (SitesViewModel)BindingContext;
			// The collection is emptied before the load command runs, so each appearance starts
			// from an empty list.
			viewModel.Sites.Clear();
			viewModel.LoadSitesCommand.Execute(null);

			base.OnAppearing();
		}

		protected override void OnBindingContextChanged(){
			base.OnBindingContextChanged();
            if (!(BindingContext is SitesViewModel))
                BindingContext = new SitesViewModel();

		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
	}
}
