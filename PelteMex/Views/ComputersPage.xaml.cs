/*
 * Shows the workstations the server reports for the default site's login, using the shared
 * App.VSDatingClient connection. OnAppearing checks Wi-fi, sends the user to SitesPage when no
 * default site is set, and otherwise starts ConnectVSDatingClient on a background thread. A
 * successful connection starts UpdatePCList, a polling loop that rebuilds the view model's
 * collection each time App.VSDatingClient_ShouldUpdateList is set. The flags listUpdateEnable and
 * shouldReconnect keep those loops alive, and OnDisappearing clears them to stop the loops. A
 * ConnectionLost event triggers one silent reconnection attempt; if it fails, an overlay with a
 * retry button is shown.
 */
using System;
using System.Threading;
using System.ComponentModel;
using Xamarin.Forms;
using PelteMex.Models;
using PelteMex.Views;
using PelteMex.ViewModels;
using PelteMex.Classes;
using BridaLor;

namespace PelteMex.Views
{
    [DesignTimeVisible(false)]
    public partial class ComputersPage : ContentPage
    {
        /// <summary>
        /// Also the page's BindingContext; its collection is cleared and filled from background
        /// threads by UpdatePCList and the disconnect handling.
        /// </summary>
        private readonly ComputersViewModel _viewModel;

        /// <summary>
        /// Top line of the list's empty view; SetEmptyMessage replaces its text, colour and size to
        /// report connection status.
        /// </summary>
        private readonly Label listEmptyLabel = new Label
        {
            Text = "En attente de poste(s) de travail",
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 20,
            FontAttributes = FontAttributes.Bold
        };

        /// <summary>
        /// Middle line of the empty view; SetEmptyMessage sets it from its line2 argument, which
        /// UpdatePCList fills with the site login, and it is empty otherwise.
        /// </summary>
        private readonly Label loginEmptyLabel = new Label
        {
            Text = "",
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 24,
            FontAttributes = FontAttributes.Bold
        };

        /// <summary>
        /// Bottom line of the empty view, used for "please wait" text and the reconnection
        /// countdown.
        /// </summary>
        private readonly Label listStateLabel = new Label
        {
            Text = "Veuillez patienter...",
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 16,
            FontAttributes = FontAttributes.Italic
        };

        /// <summary>
        /// Guards the refresh body in UpdatePCList so that only one clear-and-fill pass runs at a
        /// time; it is reset after every pass, including when clearing fails.
        /// </summary>
        bool listBusy = false;
        /// <summary>
        /// Keeps the UpdatePCList loop running. It is set only after a connection attempt succeeds,
        /// and is cleared by OnDisappearing and by the ConnectionLost handler, which ends the loop
        /// within one 200 ms poll.
        /// </summary>
        bool listUpdateEnable = false;
        /// <summary>
        /// Keeps ConnectVSDatingClient retrying; OnDisappearing clears it, so a running countdown
        /// stops at its next check and returns false.
        /// </summary>
        bool shouldReconnect = false;
        /// <summary>
        /// Prevents the connection-lost overlay from being prepared twice; ShowInfosOverlay(false)
        /// clears it again.
        /// </summary>
        bool connectionLostDialogOpened = false;
        /// <summary>
        /// Records that this page subscribed to ConnectionLost, so the handler is added once and
        /// removed only when it was added.
        /// </summary>
        bool connectionLostEventAttached = false;
        /// <summary>
        /// While a reconnection thread started by the ConnectionLost handler is running, further
        /// ConnectionLost events are ignored.
        /// </summary>
        bool connectionLostInTreatment = false;

        //ctor
        public ComputersPage(bool showBackButton = true)
        {
            // Must run before the XAML elements such as ComputersListView and InfoFrame are used
            // below.
            InitializeComponent();

            // Lets the page be pushed as a root-like screen without a back arrow in a
            // NavigationPage.
            if (!showBackButton)
                NavigationPage.SetHasBackButton(this, false);

            // Each page instance creates its own view model, so list contents do not carry over
            // between instances.
            this.BindingContext = _viewModel = new ComputersViewModel();

            // The three labels take their light and dark colours from application resources, so
            // the keys must exist in App.Current.Resources.
            this.listEmptyLabel.SetAppThemeColor(
                Label.TextColorProperty,
                (Color)App.Current.Resources["LightTextPrimaryColor"],
                (Color)App.Current.Resources["DarkTextPrimaryColor"]
            );

            this.loginEmptyLabel.SetAppThemeColor(
                Label.TextColorProperty,
                (Color)App.Current.Resources["LightShellText"],
                (Color)App.Current.Resources["DarkShellText"]
            );

            this.listStateLabel.SetAppThemeColor(
                Label.TextColorProperty,
                (Color)App.Current.Resources["LightTextSecondaryColor"],
                (Color)App.Current.Resources["DarkTextSecondaryColor"]
            );

            // The EmptyView is displayed whenever the collection is empty, so the three labels
            // double as the status display while connecting and waiting for workstations.
            this.ComputersListView.EmptyView = new ContentView
            {
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        this.listEmptyLabel,
                        this.loginEmptyLabel,
                        this.listStateLabel
                    }
                }
            };
        }

        protected override void OnAppearing()
        {
            // Set here and cleared at the end of OnDisappearing so other code can tell whether
            // this page is on screen.
            App.ComputersPageShowed = true;
            System.Console.WriteLine("[ComputersPage] affichée");
            base.OnAppearing();
            _viewModel.OnAppearing();

            //Le wifi est-il activé sur l'appareil ?
            try
            {
                // When Wi-fi is off, the message and an overlay with a retry button are shown, but
                // execution still continues to the site check and the connection attempt.
                if (!NetworkTools.CheckWifi())
                {
                    this.SetEmptyMessage("Wi-fi désactivé", "Connexion impossible...", (Color)Xamarin.Forms.Application.Current.Resources["QuaternaryColor"]);
                    this.SetInfosOverlayProperties("\uf1eb", (Color)Xamarin.Forms.Application.Current.Resources["QuaternaryColor"], "Le Wi-fi n'est actuellement pas activé sur l'appareil.\nVeuillez vérifier vos paramètres wi-fi puis retenter la connexion.", true);
                    this.ShowInfosOverlay(true);
                }
            }
            catch (Exception e)
            {
                // A failure of the Wi-fi check is only logged and does not stop the connection
                // attempt.
                System.Console.WriteLine("Impossible de vérifier le type de connexion réseau" + e.ToString());
            }


            //Y a t-il un site par défaut configuré ?
            if(App.DefaultSite == null)
            {
                // With no default site there is nothing to connect to, so the user is routed to
                // SitesPage and no connection thread is started; the navigation is not awaited.
                Shell.Current.GoToAsync("//SitesPage");
                return;
            }
           

            // The connection runs on its own thread after a 500 ms pause so OnAppearing returns at
            // once and the UI stays responsive.
            var threadWaitingSite = new Thread(async () =>
            {
                Thread.Sleep(500);
                await ConnectVSDatingClient();
            });
            threadWaitingSite.Start();
        }

        protected override void OnDisappearing()
        {
            //On réinitialise les flags
            App.VSDatingClient_ShouldUpdateList = false;
            // Clearing these flags ends the UpdatePCList loop and makes any running reconnection
            // countdown return false.
            listUpdateEnable = false;
            shouldReconnect = false;


            //On se désabonne de l'événement connectionlostevent pour éviter l'exception
            //Lors de l'arrêt du vsclient, celui-ci arrête aussi
            //le thread de lecture qui lance l'événement connectionlostevent sur la perte de connexion au serveur
            try
            {
                // The shared client outlives the page, so the handler is removed to stop
                // ConnectionLost reaching a page that is no longer shown; exceptions here are
                // swallowed.
                if (App.VSDatingClient != null)
                    if (connectionLostEventAttached)
                    {
                        App.VSDatingClient.ConnectionLost -= VsDatingClient_ConnectionLost;
                        connectionLostEventAttached = false;
                    }
            }
            catch { }

            //La liste du serveur est purgée (pour afficher l'attente de réponse au retour sur la page)
            var threadUpdateEmpty = new Thread(async () =>
            {
                // Emptying the list makes the empty view, with its waiting message, show again
                // when the page reappears.
                await _viewModel.ClearComputers();
            });
            threadUpdateEmpty.Start();

            App.ComputersPageShowed = false;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        //Utilisé pour mettre à jour le label vide quand la liste des pc est vide
        private void SetEmptyMessage(string line1, string line3, Color textColorLight, Color textColorDark, string line2 = "", int line1Size = 18, int line2Size = 16)
        {
            // Marshals to the main thread so it can be called from the background connection and
            // refresh threads. The top label gets theme-dependent colours. Note that line1Size
            // sizes the top label and line2Size sizes the bottom label, which shows line3.
            Device.BeginInvokeOnMainThread(() =>
            {
                listEmptyLabel.Text = line1;
                loginEmptyLabel.Text = line2;
                listStateLabel.Text = line3;
                listEmptyLabel.SetAppThemeColor(
                Label.TextColorProperty, textColorLight, textColorDark);
                listEmptyLabel.FontSize = line1Size;
                listStateLabel.FontSize = line2Size;
            });
        }

        //Utilisé pour mettre à jour le label vide quand la liste des pc est vide
        private void SetEmptyMessage(string line1, string line3, Color textColorLightDark, string line2 = "", int line1Size = 18, int line2Size = 16)
        {
            // Same as the overload above, but one colour is applied to the top label in both light
            // and dark themes.
            Device.BeginInvokeOnMainThread(() =>
            {
                listEmptyLabel.Text = line1;
                loginEmptyLabel.Text = line2;
                listStateLabel.Text = line3;
                listEmptyLabel.TextColor = textColorLightDark;
                listEmptyLabel.FontSize = line1Size;
                listStateLabel.FontSize = line2Size;
            });
        }

        /// <summary>
        /// Hiding also hides the retry button and clears connectionLostDialogOpened, so a later
        /// connection loss can show the dialog again. Showing changes only visibility, so set the
        /// properties first.
        /// </summary>
        private void ShowInfosOverlay(bool show)
        {
            // Showing only makes the frame visible; glyph, text and retry-button visibility must
            // already have been set through SetInfosOverlayProperties.
            if (show)
            {
                InfoFrame.IsVisible = true;
                return;
            }

            InfoRetryButton.IsVisible = false;
            InfoFrame.IsVisible = false;
            this.connectionLostDialogOpened = false;
        }

        /// <summary>
        /// Sets the overlay glyph with separate light and dark colours. The retry button's
        /// visibility is written only when it differs from the requested value.
        /// </summary>
        private void SetInfosOverlayProperties(string iconGlyph, Color lightGlyphColor, Color darkGlyphColor, string text, bool retryBoutonVisible = false)
        {
            InfoGlyph.Glyph = iconGlyph;
            InfoGlyph.SetAppThemeColor(
                FontImageSource.ColorProperty, lightGlyphColor, darkGlyphColor
            );
            InfoLabel.Text = text;

            if (retryBoutonVisible != this.InfoRetryButton.IsVisible)
                this.InfoRetryButton.IsVisible = retryBoutonVisible;
        }

        /// <summary>
        /// Variant with one glyph colour for both themes.
        /// </summary>
        private void SetInfosOverlayProperties(string iconGlyph, Color glyphColor, string text, bool retryBoutonVisible = false)
        {
            InfoGlyph.Glyph = iconGlyph;
            InfoGlyph.Color = glyphColor;
            InfoLabel.Text = text;

            if (retryBoutonVisible != this.InfoRetryButton.IsVisible)
                this.InfoRetryButton.IsVisible = retryBoutonVisible;
        }

        /// <summary>
        /// Changes only the message and the retry button, keeping the current glyph and its colour.
        /// </summary>
        private void SetInfosOverlayProperties(string text, bool retryBoutonVisible = false)
        {
            InfoLabel.Text = text;

            if (retryBoutonVisible != this.InfoRetryButton.IsVisible)
                this.InfoRetryButton.IsVisible = retryBoutonVisible;
        }

        private void InfoRetryButton_Released(object sender, EventArgs e)
        {
            // Reconnects on a background thread after 500 ms, while the overlay is hidden
            // immediately; hiding it also resets connectionLostDialogOpened, so a later loss can
            // show the overlay again.
            var threadRetryButtonReleased = new Thread(async () =>
            {
                Thread.Sleep(500);
                await ConnectVSDatingClient();
            });
            threadRetryButtonReleased.Start();

            ShowInfosOverlay(false);
        }

        //Démarre la connexion au serveur pour mettre à jour la liste des postes de travail
        private async System.Threading.Tasks.Task<bool> ConnectVSDatingClient(bool autoReconnect = true)
        {
            // Returns true once the shared client is created or started without throwing,
            // ConnectionLost is subscribed and the refresh loop is running. On an exception it
            // either counts down five seconds and retries, or returns false when autoReconnect is
            // false.
            System.Console.WriteLine("ConnectVSDatingClient() [ComputersPage]");
            // The while loop below runs until an attempt succeeds or until OnDisappearing clears
            // this flag.
            shouldReconnect = true;

            while (shouldReconnect)
            {
                SetEmptyMessage("Tentative de connexion au serveur", "Veuillez patienter...", Color.Orange);

                try
                {
                    //Si aucune connexion n'est déjà lancée on tente de se connecter
                    if (App.VSDatingClient == null)
                    {
                        // The client is created first so the App-level ListChanged handler can be
                        // attached before Start connects to the site's URL and port.
                        System.Console.WriteLine("ConnectVSDatingClient() [ComputersPage] : VSDatingClient Null - Nouvelle tentative de connexion...");

                        //On instancie pour pouvoir s'abonner à l'event ListChanged
                        string serverAdress = App.DefaultSite.URL;
                        int port = App.DefaultSite.ServerPort;
                        // The login from the default site is passed in lower case, both here and
                        // in every Start call below.
                        App.VSDatingClient = new VSDatingClient(serverAdress, port, false, new PelteMexInitObj(String.Empty, String.Empty, App.DefaultSite.Login.ToLower()));

                        //On s'assure qu'il n'existe qu'un seul abonnement à l'event ListChanged
                        if (!App.VSDatingClientListChangedEventAttached)
                        {
                            // The App flag is used instead of a page field because the client is
                            // shared, so recreating this page must not add a second ListChanged
                            // subscription.
                            App.VSDatingClient.ListChanged += App.VSDatingClient_ListChanged;
                            App.VSDatingClientListChangedEventAttached = true;
                        }

                        //On peut lancer la connexion au serveur TCP
                        App.VSDatingClient.Start(new PelteMexInitObj(String.Empty, String.Empty, App.DefaultSite.Login.ToLower()));
                    }
                    //On est pas pleinement certain que la connexion est bien établie vu qu'on a pas intercepté l'Exception,
                    //on va vérifier si la connexion est OK avant d'indiquer l'échec sur cette page
                    else if (!App.VSDatingClient.IsRunning)
                    {
                        // An existing client that is no longer running is restarted with the same
                        // lower-cased login rather than being recreated.
                        System.Console.WriteLine("ConnectVSDatingClient() [ComputersPage] : VSDatingClient not Running -  Nouvelle tentative de connexion à [" + App.DefaultSite.URL + ":" + App.DefaultSite.ServerPort + "]...");
                        App.VSDatingClient.Start(new PelteMexInitObj(String.Empty, String.Empty, App.DefaultSite.Login.ToLower()));
                    }
                    else
                    {
                        // A client that is already running needs no start; the code still goes on
                        // to subscribe ConnectionLost and restart the list refresh.
                        System.Console.WriteLine("ConnectVSDatingClient() [ComputersPage] : VSDatingClient is already Running -  connecté à [" + App.DefaultSite.URL + ":" + App.DefaultSite.ServerPort + "]...");
                    }

                    if (!connectionLostEventAttached)
                    {
                        // Subscribed after the client exists, so this covers newly created,
                        // restarted and already-running clients alike.
                        App.VSDatingClient.ConnectionLost += VsDatingClient_ConnectionLost;
                        connectionLostEventAttached = true;
                    }
                

                    // Must be set before the thread starts, otherwise UpdatePCList's while loop
                    // would exit on its first check.
                    listUpdateEnable = true;

                    //On lance la mise à jour et l'affichage de la liste des pc
                    var threadPcListUpdate = new Thread(() =>
                    {
                        // UpdatePCList runs a blocking polling loop, so it gets its own thread.
                        UpdatePCList();
                    });
                    threadPcListUpdate.Start();

                    //Les threads qui lancent la(les) connexion(s)
                    //mettent à jour la liste à la fin lorsqu'elle est reçue
                    App.VSDatingClient_ShouldUpdateList = true;
                    // Clearing the flag ends the retry loop; the following return makes this a
                    // successful attempt.
                    shouldReconnect = false;

                    return true;

                }
                catch (Exception ex)
                {
                    // Any exception from creating or starting the client lands here, and only its
                    // message is logged.
                    System.Console.WriteLine("Impossible de lancer la connexion au serveur : " + ex.Message);

                    if (autoReconnect)
                    {
                        // Counts down five seconds as five steps of two 500 ms delays. For
                        // example, attempt 5 shows "5 secondes" and attempt 1 shows "1 seconde".
                        // shouldReconnect is checked before and between the delays, so leaving the
                        // page stops the wait within about half a second.
                        for (int attempt = 5; attempt >= 1; attempt--)
                        {
                            if (!shouldReconnect)
                            {
                                System.Console.WriteLine("Arrêt de la tentative de connexion");
                                return false;
                            }

                            string pluriel = (attempt == 1) ? "" : "s";
                            this.SetEmptyMessage("Connexion au serveur impossible", "Nouvelle tentative dans " + attempt + " seconde" + pluriel + "...",
                                             (Color)Xamarin.Forms.Application.Current.Resources["QuaternaryColor"]);
                            await System.Threading.Tasks.Task.Delay(500);
                            if (!shouldReconnect)
                            {
                                System.Console.WriteLine("Arrêt de la tentative de connexion");
                                return false;
                            }
                            await System.Threading.Tasks.Task.Delay(500);
                        }

                        // After the countdown the status is reset and the outer while loop tries
                        // again.
                        this.SetEmptyMessage("Tentative de connexion au serveur", "Veuillez patienter...", Color.Orange);
                    }
                    else
                        return false;

                }
            }

            // Reached only when shouldReconnect is cleared during the final delay of a countdown,
            // after the last check inside it.
            return false;
        }

        /// <summary>
        /// May be raised from the client's reading thread. It stops the refresh loop at once, then
        /// reconnects on its own thread after one second.
        /// </summary>
        private void VsDatingClient_ConnectionLost()
        {
            if (!connectionLostInTreatment)
            {
                System.Console.WriteLine("EVENT : ComputersPage : VsDatingClient_ConnectionLost()");
                // Stopping the loop prevents UpdatePCList from reading the client's list while the
                // connection is down.
                this.listUpdateEnable = false;
                connectionLostInTreatment = true;

                var threadWaitingSite = new Thread(async () =>
                {
                    System.Console.WriteLine("VsDatingClient_ConnectionLost : Perte de connexion, tentative de reconnexion automatique dans 1s");

                    Thread.Sleep(1000);
                    // With autoReconnect false a failed attempt returns false at once, with no
                    // countdown and no further try: the user is told and can retry.
                    if (!await ConnectVSDatingClient(false))
                    {
                        System.Console.WriteLine("VsDatingClient_ConnectionLost : La tentative de reconnexion auto échouée, notification de l'utilisateur...");

                        //La liste des postes connectés n'est plus valide, on la purge
                        //Si un utilisateur quitte pour la seconde ou dernière fois la page entre temps,
                        //Une liste liée à l'utilisateur précédent s'afficherait à son retour sur la page,
                        //l'exception indiquant que l'utilisateur ne peut pas se connecter,
                        //Cette opération permet de l'éviter
                        if (!connectionLostDialogOpened)
                        {
                            // Clearing prevents a list belonging to the previous connection from
                            // staying visible while the server cannot be reached.
                            await _viewModel.ClearComputers();

                            // Set before the UI work is queued, so a second failure arriving
                            // before the overlay appears does not prepare it again.
                            this.connectionLostDialogOpened = true;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The overlay properties are set before ShowInfosOverlay(true),
                                // because showing only toggles visibility.
                                this.SetEmptyMessage("Connexion au serveur perdue", "", (Color)Xamarin.Forms.Application.Current.Resources["QuaternaryColor"], "", 18, 16);
                                this.SetInfosOverlayProperties("\uf071", (Color)Xamarin.Forms.Application.Current.Resources["QuaternaryColor"], "La connexion au serveur a été perdue.", true);
                                ShowInfosOverlay(true);

                            });
                        }
                    }
                    //autorise de nouveau la détection de déconnexion si besoin
                    this.connectionLostInTreatment = false;
                });
                threadWaitingSite.Start();
            }
        }

        //Met à jour la liste des pc connectés sur l'interface
        async void UpdatePCList()
        {
            // Shows the waiting text with the site login as the middle line while the first list
            // is awaited.
            this.SetEmptyMessage("En attente de poste(s) de travail" + Environment.NewLine +
                         "pour l'utilisateur : ",
                         "Veuillez patienter...",
                         (Color)Xamarin.Forms.Application.Current.Resources["LightTextPrimaryColor"],
                         (Color)Xamarin.Forms.Application.Current.Resources["DarkTextPrimaryColor"],
                         App.DefaultSite.Login, 
                         18, 16);

            // Polls every 200 ms until listUpdateEnable is cleared by OnDisappearing or the
            // ConnectionLost handler.
            while (this.listUpdateEnable)
            {
                Thread.Sleep(200);

                // A pass runs only when App.VSDatingClient_ShouldUpdateList is set and no other
                // pass holds listBusy; the flag is cleared again at the end of the pass.
                if (App.VSDatingClient_ShouldUpdateList && !this.listBusy)
                {
                    System.Console.WriteLine("CALL : ComputersPage : UpdatePCList");
                    this.listBusy = true;
                    this.SetEmptyMessage("En attente de poste(s) de travail" + Environment.NewLine +
                                         "pour l'utilisateur : ",
                                         "Veuillez patienter...",
                                         (Color)Xamarin.Forms.Application.Current.Resources["LightTextPrimaryColor"],
                                         (Color)Xamarin.Forms.Application.Current.Resources["DarkTextPrimaryColor"],
                                         App.DefaultSite.Login,
                                         18, 16);

                    // The collection is emptied before refilling, so each pass shows exactly the
                    // latest server list.
                    try
                    {
                        if (_viewModel.ComputersCollection != null)
                            await _viewModel.ClearComputers();
                    }
                    catch(Exception e)
                    {
                        // On failure the update flag is left set, so the same pass is tried again
                        // on the next poll.
                        System.Console.WriteLine("UpdatePCList() : Exception levée au nettoyage de la liste : " + e.Message);
                        this.listBusy = false;
                        continue;
                    }

                    Thread.Sleep(50);

                    try
                    {
                        if (App.VSDatingClient.LastVPIList != null)
                        {
                            System.Collections.Generic.List<Computer> computers = new System.Collections.Generic.List<Computer>();
                            System.Collections.Generic.List<VocalDirectPcInitObj> directPcInitList = new System.Collections.Generic.List<VocalDirectPcInitObj>();

                            // Only the reference to PCList is taken under the lock on LastVPIList,
                            // and only when the list has entries; the loop below reads that same
                            // list object outside the lock.
                            lock (App.VSDatingClient.LastVPIList)
                            {
                                if (App.VSDatingClient.LastVPIList.PCList.Count > 0)
                                    directPcInitList = App.VSDatingClient.LastVPIList.PCList;
                            }

                            if (directPcInitList.Count > 0)
                            {
                                //On créé les objets pour remplire la collection
                                for (int i = 0; i < directPcInitList.Count; i++)
                                {
                                    //Est-ce le pc par défaut ?
                                    bool isDefaultPc = false;
                                    if(App.DefaultComputer != null)
                                        if( App.DefaultComputer.Id == directPcInitList[i].ProxyServerCPUId + directPcInitList[i].VocalDirectPcName + directPcInitList[i].VocalDirectPcIP)
                                            isDefaultPc = App.DefaultComputer.IsActive;

                                    computers.Add(new Computer()
                                    {  
                                        Id = directPcInitList[i].ProxyServerCPUId + directPcInitList[i].VocalDirectPcName + directPcInitList[i].VocalDirectPcIP,
                                        IsActive = isDefaultPc,
                                        Login = directPcInitList[i].AuthorLogon,
                                        VocalDirectPcIP = directPcInitList[i].VocalDirectPcIP,
                                        VocalDirectPcName = directPcInitList[i].VocalDirectPcName,
                                    });
                                }

                                //On ajoute la liste des pc à la collection
                                if (computers.Count > 0)
                                    await _viewModel.AddComputersAsync(computers);

                                // The help text is shown after any non-empty server list has been
                                // processed.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.HelpLabel.IsVisible = true;
                                });
                            }
                            else
                                System.Console.WriteLine("UpdatePCList() : La liste est vide");
                        }
                        else
                        {
                            System.Console.WriteLine("UpdatePCList() : LastVPIList est null");
                            // With no list from the server, the help text is hidden.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.HelpLabel.IsVisible = false;
                            });
                        }

                    }
                    catch(Exception e)
                    {
                        System.Console.WriteLine("UpdatePCList() : Exception levée lors de la récupération de la liste : " + e.Message);
                    }

                    // Both flags are reset whether the pass succeeded or logged an exception, so
                    // the loop waits for the next update request.
                    App.VSDatingClient_ShouldUpdateList = false;
                    this.listBusy = false;
                }
            }
        }
    }
}
