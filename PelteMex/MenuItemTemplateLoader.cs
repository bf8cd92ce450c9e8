using Xamarin.Forms;

namespace PelteMex
{
    /// <summary>
    /// Builds the view of the shell's last menu item: a separator above the site entries.
    /// </summary>
    internal class MenuItemTemplateLoader
    {
        public object[] parentValues;

        public AppShell root;

        public object LoadDataTemplate()
        {
            var separator = new BoxView { HeightRequest = 1, Margin = new Thickness(10, 5) };
            separator.SetAppThemeColor(BoxView.ColorProperty, (Color)Application.Current.Resources["LightBorderColor"], (Color)Application.Current.Resources["DarkBorderColor"]);
            return separator;
        }
    }
}
