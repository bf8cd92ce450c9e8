/*
 * Builds the app shell in code. It first fills the shell's own resource dictionary with the shell,
 * tab bar and flyout styles and their Normal and Selected visual states. It then binds the colors,
 * icons, glyphs and header image to light and dark theme values, and adds the flyout header and a
 * footer holding the about button, the version labels and the theme button. Last come the
 * microphone and site pages and a templated menu item. Every theme-dependent value goes through
 * CreateAppThemeBinding, which turns an AppThemeBindingExtension into a binding outside XAML, with
 * ThemeTargetProvider naming the target property.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelteMex.Views;

namespace PelteMex
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        private Image HeaderImage;
        private ImageButton AboutButton;
        private Label VersionNumber;
        private Label VersionChannel;
        private ImageButton ModeButton;
        private FlyoutItem DictationItem;
        private FlyoutItem SitesItem;

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("LightResourcesString", "PelteMex.Images.Dark.");

            var baseStyle = new Style(typeof(Element));
            baseStyle.Setters.Add(new Setter { Property = Shell.BackgroundColorProperty, Value = FindStaticResource("Primary") });
            baseStyle.Setters.Add(new Setter { Property = Shell.ForegroundColorProperty, Value = Color.White });
            baseStyle.Setters.Add(new Setter { Property = Shell.TitleColorProperty, Value = Color.White });
            baseStyle.Setters.Add(new Setter { Property = Shell.DisabledColorProperty, Value = Color.FromRgba(255, 255, 255, 180) });
            baseStyle.Setters.Add(new Setter { Property = Shell.UnselectedColorProperty, Value = Color.FromRgba(255, 255, 255, 149) });
            baseStyle.Setters.Add(new Setter { Property = Shell.TabBarBackgroundColorProperty, Value = FindStaticResource("Primary") });
            baseStyle.Setters.Add(new Setter { Property = Shell.TabBarForegroundColorProperty, Value = Color.White });
            baseStyle.Setters.Add(new Setter { Property = Shell.TabBarUnselectedColorProperty, Value = Color.FromRgba(255, 255, 255, 149) });
            baseStyle.Setters.Add(new Setter { Property = Shell.TabBarTitleColorProperty, Value = Color.White });
            resources.Add("BaseStyle", baseStyle);
            resources.Add(new Style(typeof(TabBar)) { BasedOn = baseStyle });
            resources.Add(new Style(typeof(FlyoutItem)) { BasedOn = baseStyle });

            var flyoutItemLabelStyle = new Style(typeof(Label)) { Class = "FlyoutItemLabelStyle" };
            flyoutItemLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            resources.Add(flyoutItemLabelStyle);

            var flyoutItemLayoutStyle = new Style(typeof(Layout)) { Class = "FlyoutItemLayoutStyle", ApplyToDerivedTypes = true };
            flyoutItemLayoutStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d });
            flyoutItemLayoutStyle.Setters.Add(new Setter { TargetName = "FlyoutItemLabel", Property = Label.FontSizeProperty, Value = 18d });
            var flyoutItemStates = new VisualStateGroup { Name = "CommonStates" };
            var flyoutItemNormal = new VisualState { Name = "Normal" };
            flyoutItemNormal.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP ? Color.Transparent : Color.Default
            });
            flyoutItemNormal.Setters.Add(new Setter
            {
                TargetName = "FlyoutItemLabel",
                Property = Label.TextColorProperty,
                Value = CreateAppThemeBinding(Label.TextColorProperty, FindStaticResource("LightShellText"), FindStaticResource("DarkShellText"))
            });
            flyoutItemStates.States.Add(flyoutItemNormal);
            var flyoutItemSelected = new VisualState { Name = "Selected" };
            flyoutItemSelected.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromRgba(56, 89, 146, 51) });
            flyoutItemSelected.Setters.Add(new Setter
            {
                TargetName = "FlyoutItemLabel",
                Property = Label.TextColorProperty,
                Value = CreateAppThemeBinding(Label.TextColorProperty, FindStaticResource("LightTextPrimaryColor"), FindStaticResource("DarkTextPrimaryColor"))
            });
            flyoutItemStates.States.Add(flyoutItemSelected);
            var flyoutItemStateGroups = new VisualStateGroupList();
            flyoutItemStateGroups.Add(flyoutItemStates);
            flyoutItemLayoutStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = flyoutItemStateGroups });
            resources.Add(flyoutItemLayoutStyle);

            var menuItemLayoutStyle = new Style(typeof(Layout)) { Class = "MenuItemLayoutStyle", ApplyToDerivedTypes = true };
            var menuItemStates = new VisualStateGroup { Name = "CommonStates" };
            var menuItemNormal = new VisualState { Name = "Normal" };
            menuItemNormal.Setters.Add(new Setter
            {
                TargetName = "FlyoutItemLabel",
                Property = Label.TextColorProperty,
                Value = CreateAppThemeBinding(Label.TextColorProperty, FindStaticResource("LightTextPrimaryColor"), FindStaticResource("DarkTextPrimaryColor"))
            });
            menuItemStates.States.Add(menuItemNormal);
            var menuItemStateGroups = new VisualStateGroupList();
            menuItemStateGroups.Add(menuItemStates);
            menuItemLayoutStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = menuItemStateGroups });
            resources.Add(menuItemLayoutStyle);

            Title = "PelteMex";
            SetBinding(FlyoutBackgroundColorProperty, CreateAppThemeBinding(FlyoutBackgroundColorProperty, FindStaticResource("LightBackgroundColor"), FindStaticResource("DarkBackgroundColor")));
            PropertyChanged += Shell_PropertyChanged;
            BackgroundColor = (Color)FindStaticResource("Primary");
            FlyoutVerticalScrollMode = ScrollMode.Auto;
            SetValue(Routing.RouteProperty, "");

            var headerView = new Grid { BackgroundColor = Color.Transparent, HeightRequest = 150 };
            HeaderImage = new Image { Aspect = Aspect.AspectFit };
            var lightHeaderSource = new ImageResourceExtension { Source = "PelteMex.Images.Light.peltemex.png" }.ProvideValue(null);
            var darkHeaderSource = new ImageResourceExtension { Source = "PelteMex.Images.Dark.peltemex.png" }.ProvideValue(null);
            HeaderImage.SetBinding(Image.SourceProperty, CreateAppThemeBinding(Image.SourceProperty, lightHeaderSource, darkHeaderSource));
            HeaderImage.Opacity = 0.8;
            HeaderImage.Margin = new Thickness(20);
            headerView.Children.Add(HeaderImage);
            var headerLabel = new Label
            {
                Text = "DrateVel",
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 25, 0)
            };
            headerView.Children.Add(headerLabel);
            FlyoutHeader = headerView;

            var footerView = new StackLayout { Orientation = StackOrientation.Vertical };
            var footerMainView = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10) };
            AboutButton = new ImageButton
            {
                HeightRequest = 32,
                WidthRequest = 32,
                Padding = new Thickness(1),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End
            };
            AboutButton.Clicked += OnAboutItemClicked;
            var aboutIconSource = new FontImageSource { FontFamily = "FAS", Glyph = "\uf05a" };
            aboutIconSource.SetBinding(FontImageSource.ColorProperty, CreateAppThemeBinding(FontImageSource.ColorProperty, FindStaticResource("LightTextPrimaryColor"), FindStaticResource("DarkTextPrimaryColor")));
            AboutButton.Source = aboutIconSource;
            footerMainView.Children.Add(AboutButton);
            var versionView = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };
            VersionNumber = new Label { Text = "0.3.2.6", HorizontalOptions = LayoutOptions.Center };
            versionView.Children.Add(VersionNumber);
            VersionChannel = new Label { Text = "Release", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            versionView.Children.Add(VersionChannel);
            footerMainView.Children.Add(versionView);
            ModeButton = new ImageButton { HeightRequest = 32, WidthRequest = 32 };
            ModeButton.SetBinding(ImageButton.PaddingProperty, CreateAppThemeBinding(ImageButton.PaddingProperty, new Thickness(0), new Thickness(0)));
            ModeButton.BackgroundColor = Color.Transparent;
            ModeButton.HorizontalOptions = LayoutOptions.End;
            ModeButton.Clicked += Handle_ModeChange;
            var modeIconSource = new FontImageSource { FontFamily = "FAS" };
            modeIconSource.SetBinding(FontImageSource.GlyphProperty, CreateAppThemeBinding(FontImageSource.GlyphProperty, "\uf186", "\uf185"));
            modeIconSource.SetBinding(FontImageSource.ColorProperty, CreateAppThemeBinding(FontImageSource.ColorProperty, FindStaticResource("LightTextPrimaryColor"), FindStaticResource("DarkTextPrimaryColor")));
            ModeButton.Source = modeIconSource;
            footerMainView.Children.Add(ModeButton);
            footerView.Children.Add(footerMainView);
            FlyoutFooter = footerView;

            DictationItem = new FlyoutItem { Title = "Microphone" };
            var dictationIconSource = new FontImageSource { FontFamily = "FAS", Glyph = "\uf130" };
            dictationIconSource.SetBinding(FontImageSource.ColorProperty, CreateAppThemeBinding(FontImageSource.ColorProperty, FindStaticResource("LightShellText"), FindStaticResource("DarkShellText")));
            DictationItem.Icon = dictationIconSource;
            var dictationContent = new ShellContent
            {
                Route = "AudioRecorderPage",
                ContentTemplate = new DataTemplate(typeof(AudioRecorderPage))
            };
            DictationItem.Items.Add(dictationContent);
            Items.Add(DictationItem);

            SitesItem = new FlyoutItem { Title = "Gestion des sites" };
            var sitesIconSource = new FontImageSource { FontFamily = "FAS", Glyph = "\uf1ad" };
            sitesIconSource.SetBinding(FontImageSource.ColorProperty, CreateAppThemeBinding(FontImageSource.ColorProperty, FindStaticResource("LightShellText"), FindStaticResource("DarkShellText")));
            SitesItem.Icon = sitesIconSource;
            var sitesContent = new ShellContent
            {
                Route = "SitesPage",
                ContentTemplate = new DataTemplate(typeof(SitesPage))
            };
            SitesItem.Items.Add(sitesContent);
            Items.Add(SitesItem);

            var menuItem = new MenuItem();
            var menuItemTemplate = new DataTemplate();
            var menuItemTemplateLoader = new MenuItemTemplateLoader();
            menuItemTemplateLoader.parentValues = new object[] { menuItemTemplate, menuItem, this };
            menuItemTemplateLoader.root = this;
            ((Xamarin.Forms.Internals.IDataTemplate)menuItemTemplate).LoadTemplate = menuItemTemplateLoader.LoadDataTemplate;
            menuItem.SetValue(Shell.MenuItemTemplateProperty, menuItemTemplate);
            Items.Add(menuItem);
        }

        private static object FindStaticResource(string key)
        {
            // Resources are read from the application dictionary, so every key must exist there
            // before the shell is built.
            return Application.Current.Resources[key];
        }

        private static BindingBase CreateAppThemeBinding(BindableProperty property, object light, object dark)
        {
            var extension = new AppThemeBindingExtension { Light = light, Dark = dark };
            // The XAML provider converts the Light/Dark values; its IProvideValueTarget gives the target
            // property so the extension can build a binding without a real target object.
            var serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget), new ThemeTargetProvider(property));
            return ((IMarkupExtension<BindingBase>)extension).ProvideValue(serviceProvider);
        }

        private sealed class ThemeTargetProvider : IServiceProvider, IProvideValueTarget
        {
            public ThemeTargetProvider(BindableProperty property)
            {
                TargetProperty = property;
            }

            /// <summary>
            /// TargetObject is always null here, so the extension has only the property to work
            /// from.
            /// </summary>
            public object TargetObject => null;

            public object TargetProperty { get; }

            public object GetService(Type serviceType)
            {
                // Answers only for IProvideValueTarget, returning itself; any other service
                // request gets null.
                return serviceType == typeof(IProvideValueTarget) ? this : null;
            }
        }
    }
}
