using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelteMex.Models;
using System.Security.Principal;

namespace PelteMex.Views
{
	public partial class NewSitePage : ContentPage
	{
		private Site item;

		public Site Item { set { item = value; } }

		/// <summary>
		/// Normal call
		/// </summary>

		public NewSitePage()
		{
			// An ID of zero marks the site as new.
			BindingContext = new Site
			{
				ID = 0, // Will tell to addviewmodel that it's a new one
				Name = "",
				VSCode = "",
				Login = "",
                Password = ""
			};
			InitializeComponent();
		}

		/// <summary>
		/// Call after QRScan
		/// </summary>
		/// <param name="incomingqrcode"></param>

		public NewSitePage(string incomingqrcode = "")
		{
			BindingContext = item = new Site
			{
				ID = 0, // Will tell to addviewmodel that it's a new one
				Name = incomingqrcode,
				VSCode = "",
				Login = "",
				Password = "" // unknow at this step
			};

			InitializeComponent();
			// QRScan est toujours en mode modal et donc en dessus de cette page
		}

		private void QRScanButton_Clicked(object sender, System.EventArgs e) {

			Navigation.PushModalAsync(new QRScanPage());
		}

		private void DecodeQRCode(string code)	{

			Navigation.PopModalAsync();

			// Codes shorter than 16 characters are ignored and the fields are left unchanged.
			if (code.Length < 16) return;
			// The code is split on semicolons; VSCode and password are taken from the fixed
			// positions VSCODE_w and PASSWORD_w.
			var ch = code.Split(';');
			VSCode.Text = ch[VSCODE_w];
			Password.Text = ch[PASSWORD_w];
		}

		void CancelButtonPressed(object sender, System.EventArgs e)	{
			// unselect eventual selected item
			if (item != null) Item = null;
		    
			Navigation.PopToRootAsync();
		}

		void CanGoBack() {
		}

	}
}
