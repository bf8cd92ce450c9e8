/*
 * Holds app-wide static state: the default site and computer, the deployment channel, page and
 * flyout flags, and an incoming configuration string. The constructor restores the active site,
 * the saved computer and the theme from device storage, then registers the stores and the message
 * service and sets the shell as the main page. OnStart asks for microphone and camera permissions.
 * Clearing DefaultComputer also overwrites the stored computer file in the background, and
 * LoadIncomingVConf may rebuild the shell when a value arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Classes;
using PelteMex.Models;
using PelteMex.Services;
using PelteMex.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelteMex
{
    public partial class App : Application
    {
        public static DeploymentChannels CurrentDeploymentChannel = DeploymentChannels.Release;

        /// <summary>
        /// Starts true, and OnSleep sets it back to true each time the app goes to the background.
        /// </summary>
        private static bool firstFlyoutIsPresented = true;

        public static bool FirstFlyoutIsPresented { 

            get
            {
                return firstFlyoutIsPresented;
            }
            set
            {
                firstFlyoutIsPresented = value;
            }
            
        }

        private static Computer _defaultComputer = null;

        private static Site _defaultSite = null;

        public static bool DebugMode = false;

        public static bool IsLoaded = false;

        private static bool computersPageShowed = false;

        public enum DeploymentChannels
        {
            Alpha,
            Beta,
            Release,
        }

        public static bool ComputersPageShowed { 
            get 
            { 
                return computersPageShowed; 
            }
            set
            {
                computersPageShowed = value;
                // A message is sent only when the value is set to false, even if it was already
                // false. Setting it to true sends nothing.
                if(value == false)
                {
                    MessagingCenter.Send<string>("closed", "ComputersPageStateChanged");
                }
            }
        }
        public static Site DefaultSite
        {
            get
            {
                return _defaultSite;
            }
            set
            {
                _defaultSite = value;
            }
        }

        public static Computer DefaultComputer 
        { 
            get
            {
                return _defaultComputer;
            }
            set
            {
                _defaultComputer = value;
                // A non-null computer is kept only in memory here. Null also writes null to
                // "computer.conf" on a background task that is not awaited.
                if(value == null)
                {
                    Task.Run(() => { return DataController.SaveOnDevice("computer.conf", null); });
                }
            }
        }

        public static bool VSDatingClient_ShouldUpdateList = false;

        public static string IncomingVConf = null;

        public static VSDatingClient VSDatingClient = null;

        public static bool VSDatingClientListChangedEventAttached = false;

        public App()
        {
            InitializeComponent();
            // Runs before the stores are registered and before MainPage is set, so it depends only
            // on DataController and Preferences.
            LoadParams();
            DependencyService.Register<SitesStore>();
            DependencyService.Register<ComputersStore>();
            DependencyService.Register<IMessageService, MessageService>();

            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
            CheckPermissions();
        }

        protected override void OnSleep()
        {
            firstFlyoutIsPresented = true;
        }

        protected override void OnResume()
        {
        }

        private void LoadParams()
        {
            // Each load has its own try, so a failure in one leaves the others running and leaves
            // that value at its earlier state.
            try
            {
                // Picks the first site flagged IsActive. If no site is flagged, DefaultSite is
                // null.
                DefaultSite = GetSitesOnDevice().Where(arg => arg.IsActive).FirstOrDefault();
            }
            catch(Exception e)
            {
                Console.WriteLine("Impossible de charger les sites : " + e.Message);
            }
            try
            {
                DefaultComputer = GetSelectedComputerOnDevice();
            }
            catch(Exception e)
            {
                Console.WriteLine("Impossible de charger le dernier poste de travail utilisé : " + e.Message);
            }
            try
            {
                // The theme is stored as an int and cast to OSAppTheme. A missing key falls back
                // to 1.
                Xamarin.Forms.Application.Current.UserAppTheme = (OSAppTheme)Xamarin.Essentials.Preferences.Get("AppTheme", 1);
            }
            catch (Exception e)
            {
                Console.WriteLine("Impossible de charger le dernier thème utilisé : " + e.Message);
            }
        }

        public List<Site> GetSitesOnDevice()
        {
            // The cast throws if the stored object is not a List<Site>. LoadParams catches that.
            return (List<Site>)DataController.GetSitesFromDevice("sites.conf");
        }

        public Computer GetSelectedComputerOnDevice()
        {
            return (Computer)DataController.GetSelectedComputerFromDevice("computer.conf");
        }


        public async Task<bool> CheckPermissions()
        {
            // The microphone request completes before the camera request starts.
            var microphoneStatus = await PermissionsController.GetMicrophoneAsync();
            var cameraStatus = await PermissionsController.GetCameraAsync();
            return await Task.FromResult(true);
        }

        public static void StartIncomingVConf(string value)
        {
            // Only stores the value, with no thread switch and no navigation, unlike
            // LoadIncomingVConf.
            IncomingVConf = value;
        }

        public static void LoadIncomingVConf(string value)
        {
            // A null or empty value is ignored entirely, so IncomingVConf keeps its previous
            // value.
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Both the field and the page change run later on the main thread, where Shell
                    // and MainPage are accessed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IncomingVConf = value;
                        // When NewSitePage is already showing, only the value is stored. Otherwise
                        // a fresh AppShell replaces the main page.
                        if (!(Shell.Current.CurrentPage is NewSitePage))
                        {
                            Current.MainPage = new AppShell();
                        }
                    });
                }
                catch (Exception e)
                {
                    Console.WriteLine("LoadIncomingVConf() : " + e.Message);
                }
            }
        }

        public static void VSDatingClient_ListChanged()
        {
            Console.WriteLine("EVENT : VsDatingClient_ListChanged [App.xaml.cs]");
            // Only raises a flag for other code to read; nothing in this class resets it.
            VSDatingClient_ShouldUpdateList = true;
        }
    }
}
