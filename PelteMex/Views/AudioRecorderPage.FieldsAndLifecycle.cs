using System;
using System.Threading;
using System.Threading.Tasks;
using PelteMex.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using BridaLor;

namespace PelteMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioRecorderPage : ContentPage
    {
        PelteMexActionsObj pelteMexActionsObj_client = new PelteMexActionsObj();
        VSAudioCommand vsAudioCommand;
        readonly VSAudioTCPClient vsAudioTCPClient = new VSAudioTCPClient();
        readonly Animate animateInfoImage;
        bool pelteMexIsConnecting, vsDatingProxyIsConnecting, vsAudioCommandIsConnecting, shouldStopPelteMexConnection;
        readonly object connectPelteMexLock = new object();
        bool vsDatingClientconnectionLostEventAttached, lockAudioPosition, actionAlreadyPending, loaded;
        DateTime lastActionTimeSpan = DateTime.MinValue;
        string selectedComputerId = string.Empty;
        // Réglages de gigue du client audio : les valeurs par défaut de PrepareTCPConfig
        uint playerJitterValue = 2;
        bool playerJitterEnabled = false;
        Task<bool> tooltipFadeToTask;
        StoppableTimer tooltipStoppableTimer;

        public AudioRecorderPage()
        {
            InitializeComponent();
            animateInfoImage = new Animate(InfoImage);
            vsAudioTCPClient.VSAudioRecorder.OnAudioPeakChanged += (sender, peak) => Device.BeginInvokeOnMainThread(() => SetVueMeterValue(peak));
            InitialMode();

            // Page des postes fermée : connexion au poste choisi (masquée par cette page, la connexion se fait à son OnAppearing)
            MessagingCenter.Subscribe<string>(this, "ComputersPageStateChanged", (state) =>
            {
                if (loaded)
                    new Thread(() => ConnectPelteMex()).Start();
            });
            // Autre site choisi : les liens tombent, le poste du site précédent est oublié, connexion par le nouveau site
            MessagingCenter.Subscribe<string>(this, "SelectedSiteChanged", (siteId) =>
            {
                new Thread(() =>
                {
                    App.DefaultComputer = null;
                    DisconnectPelteMex(true, true, true, true, true);
                }).Start();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            loaded = true;
            // ConnectPelteMex attend avec Thread.Sleep : hors du thread principal
            if (vsAudioCommand == null || !vsAudioCommand.IsRunning)
                new Thread(() => ConnectPelteMex()).Start();
        }

        protected override void OnDisappearing()
        {
            loaded = false;
            base.OnDisappearing();
        }
    }
}
