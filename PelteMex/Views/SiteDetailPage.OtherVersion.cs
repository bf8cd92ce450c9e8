/*
 * Builds the page from its markup, and its cancel handler pops the page off the navigation stack
 * to return to the previous page.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelteMex.ViewModels;
using PelteMex.Helpers;
using PelteMex.Models;

namespace PelteMex.Views {
	public partial class SiteDetailPage : ContentPage {

		public SiteDetailPage() {

			InitializeComponent();
		}

		protected override void OnAppearing() {
			base.OnAppearing();
		}

		void CancelButtonPressed(object sender, System.EventArgs e) 
		{  Navigation.PopAsync(); }

		void CanGoBack()
		{  }
	}
}
