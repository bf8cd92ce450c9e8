using System;
using System.ComponentModel;

using PelteMex.Helpers;
using PelteMex.Models;
using PelteMex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;

namespace PelteMex.Views
{
	[DesignTimeVisible(false)]
	public partial class ComputersPage : ContentPage
	{
		private ComputersViewModel viewModel;

		public ComputersPage(bool showBackButton = true)
		{
			// The view model is created before InitializeComponent so it exists when StopBrowse
			// runs, and it becomes the binding context once the page is built.
			viewModel = new ComputersViewModel(showBackButton);

			InitializeComponent();
			BindingContext = viewModel;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			viewModel.StopBrowse();

			base.OnDisappearing();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// The empty message is rebuilt on every binding context change, before the view model
			// is checked.
			SetEmptyMessage(l.String("Scanning for your remote computers"), l.String("Enter MyComputer instead"), Color.Black, Color.White, l.String("QR scan from Bare lipC application or"));
			// When the binding context is not a ComputersViewModel, a default one replaces it and
			// also becomes the field, so later calls reach the same instance the page is bound to.
			if (!(BindingContext is ComputersViewModel))
				BindingContext = viewModel = new ComputersViewModel();
		}

		/// <summary>
		/// Set Empty message
		/// </summary>
		void SetEmptyMessage(string line1, string line3, Color textColorLight, Color textColorDark, string line2 = "", int line1Size = 18, int line2Size = 16)
		{
			// The cast to Color unboxes the resource, so a missing key throws before the null
			// check is reached.
			var colorResourceLight = (Color)App.Current.Resources["EmptyMessageColorLight"];
			if (colorResourceLight != null)
				textColorLight = colorResourceLight;

			EmptyView = new ContentView
			{
				Padding = new Thickness(10, 10, 10, 10),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Start,
				Content = new StackLayout
				{
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Start,
					Spacing = 20,
					Children = {
						new Label
						{
							Text = line1,
							TextColor = textColorLight,
							FontSize = line1Size,
							HorizontalTextAlignment = TextAlignment.Center,
							LineBreakMode = LineBreakMode.WordWrap,
							WidthRequest = 320
						},
						new Label
						{
							Text = line2, // line2 peut être vide
							TextColor = textColorLight,
							FontSize = line2Size,
							HorizontalTextAlignment = TextAlignment.Center,
							LineBreakMode = LineBreakMode.WordWrap,
							WidthRequest = 320
						},
						new Label
						{
							Text = line3,
							TextColor = textColorLight,
							FontSize = line1Size,
							HorizontalTextAlignment = TextAlignment.Center,
							LineBreakMode = LineBreakMode.WordWrap,
							WidthRequest = 320
						}
					}
				}
			};

		}
		void SetEmptyMessage(string line1, string line3, Color textColorLightDark, string line2 = "", int line1Size = 18, int line2Size = 16)
		{
			// The single colour is used for both the light and the dark colour.
			SetEmptyMessage(line1, line3, textColorLightDark, textColorLightDark, line2, line1Size, line2Size);
		}

		/// <summary>
		/// On affiche le overlay infos
		/// </summary>
		void ShowInfosOverlay(bool show)
		{
			// The overlay ignores touches while hidden, so the scan overlay under it can receive
			// input; the scan overlay is always shown opposite to it.
			InfXOverlay.InputTransparent = !show;
			InfXOverlay.IsVisible = show;
			InfoBackgroundFrame.IsVisible = show;
			ScanOverlay.IsVisible = !show;
		}
		void SetInfosOverlayProperties(string iconGlyph, Color lightGlyphColor, Color darkGlyphColor, string text, bool retryBoutonVisible = false)
		{
			InfoIconGlyph.Glyph = iconGlyph;
			// The glyph takes the colour of the current theme, light or dark.
			InfoIconGlyph.GlyphColor = Application.Current.RequestedTheme == OSAppTheme.Dark ? darkGlyphColor : lightGlyphColor;
			InfoIconGlyph.Proportion = 65;
			InfoLine1.Text = text;
			if (retryBoutonVisible)
			{
				InfoRetryButton.Text = l.String("Retry !");
				// Detaching before attaching keeps exactly one handler when the overlay is shown
				// with a retry button more than once.
				InfoRetryButton.Released -= InfoRetryButton_Released;
				InfoRetryButton.Released += InfoRetryButton_Released;
			};
			InfoRetryButton.IsVisible = retryBoutonVisible;
		}
		void SetInfosOverlayProperties(string iconGlyph, Color glyphColor, string text, bool retryBoutonVisible = false)
		{
			SetInfosOverlayProperties(iconGlyph, glyphColor, glyphColor, text, retryBoutonVisible);
		}
		void SetInfosOverlayProperties(string text, bool retryBoutonVisible = false)
		{
			// An empty glyph shows text only.
			SetInfosOverlayProperties("", Color.White, Color.Black, text, retryBoutonVisible);
		}

		/// <summary>
		/// Appui sur retry button  (host catcher)
		/// Devient visible lorsque connexion PV n'est pas possible
		/// Par ex parce que la machine pointée n'a pas l'app en état Continous répondeur (hostcatcher)
		/// L'utilisateur peut retenter la connexion avec ce bouton
		/// </summary>
		void InfoRetryButton_Released(object sender, EventArgs e)
		{
			// A value of zero means no last machine is known, so the list is refreshed instead of
			// reconnecting.
			viewModel.Busy5Seconds();
			uint result = 0;
			result = VsDatingClient.LastMachineConnected;
			if (result == 0) { // pas de retry automatique sur la dernière machine connectée
				UpdatePCList();
			} else {
				ShowInfosOverlay(true);
				SetInfosOverlayProperties("", Color.LightGray, Color.Black, l.String("Please wait..."));
				VsDatingClient.ReconnectDirect(result);
			}
		}

		/// <summary>
		/// Connexion perdue
		/// UpdatePCList dans ce cas essaie une reconnexion sur le  dernier pointé
		/// </summary>
		void VsDatingClient_ConnectionLost()
		{
			UpdatePCList();
		}

		/// <summary>
		/// Update list of computers found so far and make 'em available on GUI
		/// </summary>
		void UpdatePCList()
		{
			// The wait message is shown first and stays up until one of the branches below
			// replaces or hides it.
			ShowInfosOverlay(true);
			SetInfosOverlayProperties("", Color.LightGray, Color.Black, l.String("Please wait..."));

			uint result = 0;
			result = VsDatingClient.LastMachineConnected;
			if (result == 0) { // pas de retry automatique sur la dernière machine connectée

				// With no computers found, browsing restarts and the scan overlay is shown so the
				// user can read a QR code instead.
				if (viewModel.Computers.Count == 0)
				{
					// Aucun trouvé, on affiche le QRSCan
					viewModel.BrowseComputers();
					ShowInfosOverlay(false);
					ScanOverlay.IsVisible = true;
				}
				else {
					// trouvé mais non pointé
					SetInfosOverlayProperties("Computer Search", false);
				}
			} else {
				// on affiche le message d'erreur et on arrete la recherche qui peut-etre permet de rafraichir derechef le directconnect
				viewModel.StopBrowse();
				string line1 = l.String("Couldn't connect to the last computer with which you were connected.");
				uint err = 0;
				string msg = "";
				// Only a non-zero error code gets a translated line under the main message.
				err = VsDatingClient.ErrorPending();
				if(err != 0) {
					msg = Environment.NewLine + TranslateError.Err(err);
				}
				SetInfosOverlayProperties("1", Color.Black, line1+Environment.NewLine + Environment.NewLine + msg, true);
			}

		}

	}
}
