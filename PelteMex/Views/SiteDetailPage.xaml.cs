/*
 * Displays a site's details through a view model created in the constructor, rebuilds a delete
 * toolbar item on each appearance, and enables saving only when the name or properties are
 * editable. Cancel and hardware back both go through CanGoBack, which confirms discarding a
 * changed name or URL, sets canGoBack, then pops the page or, on Android, invokes
 * EmulateBackPressed.
 */
using PelteMex.ViewModels;

using System;

using Xamarin.Forms;

namespace PelteMex.Views
{
	public partial class SiteDetailPage : ContentPage
	{
		readonly SiteDetailViewModel _viewModel;

		/// <summary>
		/// Set elsewhere; on Android it re-triggers back navigation, which OnBackButtonPressed then
		/// allows because canGoBack is already true.
		/// </summary>
		public static Action EmulateBackPressed;

		bool canGoBack = false;

		public SiteDetailPage()
		{
			InitializeComponent();
			BindingContext = _viewModel = new SiteDetailViewModel();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			try
			{
				// Clearing first stops repeated appearances from stacking delete items.
				ToolbarItems.Clear();
				var removeButton = new ToolbarItem
				{
					Command = _viewModel.DeleteSiteCommand
				};

				if (Device.RuntimePlatform == Device.iOS)
				{
					removeButton.Text = "Supprimer";
				}
				else
				{
					removeButton.IconImageSource = new FontImageSource
					{
						FontFamily = "FAS",
						Glyph = "\uf2ed",
						Color = (Color)Application.Current.Resources["SecondaryColor"],
						Size = 24
					};
				}
				ToolbarItems.Add(removeButton);
			}
			catch (Exception)
			{

			}

			if (_viewModel.CanEditName || _viewModel.CanEditProperties)
			{
				SaveButton.IsEnabled = true;
			}
			else
			{
				SaveButton.IsEnabled = false;
			}
		}

		void CancelButtonPressed(object sender, EventArgs e)
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				EmulateBackPressed();
			}
			else
			{
				CanGoBack();
			}
		}

		protected override bool OnBackButtonPressed()
		{
			if (!canGoBack)
			{
				CanGoBack();
				// Returning true cancels the default back navigation while the asynchronous check
				// decides.
				return true;
			}
			else
			{
				return false;
			}
		}

		async void CanGoBack()
		{
			// Only the name and URL entries are compared against the saved values.
			if (NameEntry.Text != _viewModel.SavedName || URLEntry.Text != _viewModel.SavedURL)
			{
				var answer = await DisplayAlert("", "Annuler les modifications ?", "Oui", "Non");
				if (answer)
				{
					canGoBack = true;

					if (Device.RuntimePlatform == Device.Android)
					{
						EmulateBackPressed();
					}
					else
					{
						await Application.Current.MainPage.Navigation.PopAsync();
					}
				}
			}
			else
			{
				canGoBack = true;
				if (Device.RuntimePlatform == Device.Android)
				{
					EmulateBackPressed();
				}
				else
				{
					await Application.Current.MainPage.Navigation.PopAsync();
				}
			}
		}
	}
}
