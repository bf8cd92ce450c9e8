// Stand-in for what the phone's renderers do for the app: every page counts as platform-enabled, and
// the shell's current page is created and gets Appearing/Disappearing as it changes.
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Phone
{
    public static class Screen
    {
        static Application application;
        static Shell shell;
        static Page shown;

        /// <summary>The page on screen.</summary>
        public static Page Shown => shown;

        internal static void Show(Application app)
        {
            application = app;
            app.DescendantAdded += (s, e) => { if (e.Element is Page page) page.IsPlatformEnabled = true; };
            app.PropertyChanged += OnApplicationPropertyChanged;
            ShowMainPage();
        }

        /// <summary>The app leaves the screen: the page on it disappears.</summary>
        internal static void Hide()
        {
            if (application != null)
                application.PropertyChanged -= OnApplicationPropertyChanged;
            Unhook();
            Disappear();
            application?.MainPage?.SendDisappearing();
            application = null;
            shell = null;
        }

        static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                ShowMainPage();
        }

        static void ShowMainPage()
        {
            Unhook();
            Disappear();
            var mainPage = application.MainPage;
            mainPage.IsPlatformEnabled = true;
            mainPage.SendAppearing();
            shell = mainPage as Shell;
            if (shell != null)
            {
                shell.PropertyChanged += OnShellPropertyChanged;
                shell.Navigated += OnNavigated;
            }
            ShowCurrentPage();
        }

        static void Unhook()
        {
            if (shell == null)
                return;
            shell.PropertyChanged -= OnShellPropertyChanged;
            shell.Navigated -= OnNavigated;
        }

        // A new flyout item shows its page at once (the shell raises Navigated only after that page
        // appeared); a push or a pop shows up in Navigated.
        static void OnShellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Shell.CurrentItem))
                ShowCurrentPage();
        }

        static void OnNavigated(object sender, ShellNavigatedEventArgs e) => ShowCurrentPage();

        static void ShowCurrentPage()
        {
            Page page = application.MainPage;
            if (shell != null)
            {
                // The shell creates a section's page only when a renderer asks for it; the page on
                // screen goes first, as on the phone.
                if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content && content.Page == null)
                {
                    Disappear();
                    content.GetOrCreateContent();
                }
                page = shell.CurrentPage;
            }
            if (page == shown)
                return;
            Disappear();
            shown = page;
            if (page != null)
            {
                Console.WriteLine("PHONE : page affichée : " + page.GetType().Name);
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
        }

        static void Disappear()
        {
            shown?.SendDisappearing();
            shown = null;
        }
    }
}
