/*
 * Builds the login page's view tree in code: page styles, a fade-in storyboard started on
 * Appearing, a header whose close and skip buttons share one handler, and a scrolling form bound
 * to validated Usuario and Password values.
 */
namespace SolteNo.Views.Login
{
    using SolteNo.Animations;
    using SolteNo.Animations.Base;
    using SolteNo.Behaviors;
    using SolteNo.Converters;
    using SolteNo.Triggers;
    using SolteNo.Validations;
    using System.Collections.Generic;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class LoginPage : ContentPage
    {
        private Grid LoginPanel;
        private ToolbarItem toolbarItemClose;
        private Entry Usuario;
        private Entry Password;
        private Switch switchSession;
        private Button btnRegister;

        private static object GetApplicationResource(string key)
        {
            // Reads the application-wide dictionary, not the page's own Resources.
            return Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            var fontConverter = new FontTypeConverter();
            var blueColor = Color.FromHex("#009ee3");
            bool isMobile = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android;

            // Recursos de la página
            var firstValidationErrorConverter = new FirstValidationErrorConverter();

            var titleLabelStyle = new Style(typeof(Label));
            titleLabelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            titleLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetApplicationResource("MediumSize") });
            titleLabelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            titleLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 5) });
            titleLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = blueColor });

            var subTitleLabelStyle = new Style(typeof(Label));
            subTitleLabelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            subTitleLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetApplicationResource("LittleSize") });
            subTitleLabelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            subTitleLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 5) });
            subTitleLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#f4333f") });

            var headerLabelStyle = new Style(typeof(Label));
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetApplicationResource("MidMediumSize") });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetApplicationResource("BlueColor") });
            headerLabelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });

            var loginButtonStyle = new Style(typeof(Label));
            loginButtonStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetApplicationResource("WhiteColor") });
            loginButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            loginButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });

            var loginPanelStyle = new Style(typeof(Grid));
            loginPanelStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d });
            loginPanelStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetApplicationResource("LightOrangeColor") });
            loginPanelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            loginPanelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand });

            var registerPanelStyle = new Style(typeof(Grid)) { BasedOn = loginPanelStyle };
            registerPanelStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetApplicationResource("BlueColor") });

            var settingsPanelStyle = new Style(typeof(Grid)) { BasedOn = loginPanelStyle };
            settingsPanelStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetApplicationResource("BlackColor") });

            var settingsImageStyle = new Style(typeof(Image));
            settingsImageStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(12) });

            LoginPanel = new Grid { BackgroundColor = Color.White };

            var fadeInAnimation = new FadeInAnimation();
            fadeInAnimation.SetValue(FadeInAnimation.DirectionProperty, FadeInAnimation.FadeDirection.Up);
            fadeInAnimation.SetValue(AnimationBase.DurationProperty, "1000");
            var loginAnimation = new StoryBoard { Target = LoginPanel };
            loginAnimation.Animations.Add(fadeInAnimation);

            var resources = new ResourceDictionary();
            resources.Add("FirstValidationErrorConverter", firstValidationErrorConverter);
            resources.Add("TitleLabelStyle", titleLabelStyle);
            resources.Add("SubTitleLabelStyle", subTitleLabelStyle);
            resources.Add("HeaderLabelStyle", headerLabelStyle);
            resources.Add("LoginButtonStyle", loginButtonStyle);
            resources.Add("LoginPanelStyle", loginPanelStyle);
            resources.Add("RegisterPanelStyle", registerPanelStyle);
            resources.Add("SettingsPanelStyle", settingsPanelStyle);
            resources.Add("SettingsImageStyle", settingsImageStyle);
            resources.Add("LoginAnimation", loginAnimation);
            Resources = resources;

            // Animación al aparecer la página
            var appearingTrigger = new EventTrigger { Event = "Appearing" };
            appearingTrigger.Actions.Add(new BeginAnimation { Animation = loginAnimation });
            Triggers.Add(appearingTrigger);

            toolbarItemClose = new ToolbarItem();
            toolbarItemClose.Icon = "close.png";
            toolbarItemClose.Clicked += ToolbarItemClose_Clicked;
            ToolbarItems.Add(toolbarItemClose);

            LoginPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            LoginPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            LoginPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Cabecera con imagen
            var headerLayout = new RelativeLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Violet
            };
            Grid.SetRow(headerLayout, 0);

            var headerImage = new Image
            {
                Source = "login.jpg",
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            ((ICollection<View>)headerLayout.Children).Add(headerImage);

            var headerOverlay = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var headerButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent
            };
            AbsoluteLayout.SetLayoutBounds(headerButtons, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(headerButtons, AbsoluteLayoutFlags.All);

            var closeImageButton = new ImageButton { Source = "close.png" };
            closeImageButton.Clicked += ToolbarItemClose_Clicked;
            closeImageButton.Margin = new Thickness(10, 10, 0, 0);
            closeImageButton.Aspect = Aspect.AspectFit;
            closeImageButton.BackgroundColor = Color.Transparent;
            closeImageButton.HorizontalOptions = LayoutOptions.Start;
            closeImageButton.VerticalOptions = LayoutOptions.Center;
            closeImageButton.HeightRequest = 25;
            headerButtons.Children.Add(closeImageButton);

            var skipButton = new Button
            {
                Text = "SALTAR",
                Style = titleLabelStyle,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent
            };
            skipButton.Clicked += ToolbarItemClose_Clicked;
            skipButton.Font = (Font)fontConverter.ConvertFromInvariantString("Bold");
            skipButton.Margin = new Thickness(0, 10, 0, 0);
            skipButton.Padding = new Thickness(0);
            headerButtons.Children.Add(skipButton);

            headerOverlay.Children.Add(headerButtons);
            ((ICollection<View>)headerLayout.Children).Add(headerOverlay);
            LoginPanel.Children.Add(headerLayout);

            // Barra de título
            var titleLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Margin = new Thickness(0, -7, 0, 0),
                HorizontalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(titleLayout, 1);

            var titleFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 0,
                Margin = new Thickness(0),
                HeightRequest = 20,
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = blueColor
            };

            var titleLabel = new Label
            {
                Text = "QUALITY APP",
                HeightRequest = 25,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Font = (Font)fontConverter.ConvertFromInvariantString("Bold"),
                Style = headerLabelStyle,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };
            titleFrame.Content = titleLabel;
            titleLayout.Children.Add(titleFrame);
            LoginPanel.Children.Add(titleLayout);

            // Formulario de acceso
            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 2);

            var formLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20, 10, 20, 0),
                Orientation = StackOrientation.Vertical,
                Spacing = 10
            };
            Grid.SetRow(formLayout, 2);

            var userLabel = new Label
            {
                Text = "Usuario",
                Margin = new Thickness(0, 5, 0, 0),
                Style = headerLabelStyle
            };
            formLayout.Children.Add(userLabel);

            Usuario = new Entry();
            Usuario.SetBinding(Entry.TextProperty, "Usuario.Value", BindingMode.TwoWay);
            if (isMobile)
            {
                Usuario.Style = (Style)GetApplicationResource("EntryStyle");
            }
            var userInvalidTrigger = new DataTrigger(typeof(Entry))
            {
                Binding = new Binding("Usuario.IsValid"),
                Value = "False"
            };
            userInvalidTrigger.Setters.Add(new Setter { Property = LineColorBehavior.LineColorProperty, Value = GetApplicationResource("ErrorColor") });
            Usuario.Triggers.Add(userInvalidTrigger);
            formLayout.Children.Add(Usuario);

            var userErrorLabel = new Label();
            userErrorLabel.SetBinding(Label.TextProperty, "Usuario.Errors", converter: firstValidationErrorConverter);
            userErrorLabel.Style = (Style)GetApplicationResource("ValidationErrorLabelStyle");
            formLayout.Children.Add(userErrorLabel);

            var passwordLabel = new Label
            {
                Margin = new Thickness(0),
                Text = "Contraseña",
                Style = headerLabelStyle
            };
            formLayout.Children.Add(passwordLabel);

            Password = new Entry { IsPassword = true };
            Password.SetBinding(Entry.TextProperty, "Password.Value", BindingMode.TwoWay);
            if (isMobile)
            {
                Password.Style = (Style)GetApplicationResource("EntryStyle");
            }
            var validatePasswordBehavior = new EventToCommandBehavior();
            validatePasswordBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "TextChanged");
            validatePasswordBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ValidatePasswordCommand");
            Password.Behaviors.Add(validatePasswordBehavior);
            var passwordInvalidTrigger = new DataTrigger(typeof(Entry))
            {
                Binding = new Binding("Password.IsValid"),
                Value = "False"
            };
            passwordInvalidTrigger.Setters.Add(new Setter { Property = LineColorBehavior.LineColorProperty, Value = GetApplicationResource("ErrorColor") });
            Password.Triggers.Add(passwordInvalidTrigger);
            formLayout.Children.Add(Password);

            var passwordErrorLabel = new Label();
            passwordErrorLabel.SetBinding(Label.TextProperty, "Password.Errors", converter: firstValidationErrorConverter);
            passwordErrorLabel.Style = (Style)GetApplicationResource("ValidationErrorLabelStyle");
            formLayout.Children.Add(passwordErrorLabel);

            var forgotPasswordLabel = new Label
            {
                TextColor = (Color)GetApplicationResource("DarkBlueColor"),
                Margin = new Thickness(5, 0, 0, 0),
                Text = "He olvidado mi contraseña",
                Style = headerLabelStyle,
                TextDecorations = TextDecorations.Underline
            };
            var forgotPasswordTap = new TapGestureRecognizer();
            forgotPasswordTap.Tapped += TapGestureRecognizer_Tapped;
            forgotPasswordLabel.GestureRecognizers.Add(forgotPasswordTap);
            formLayout.Children.Add(forgotPasswordLabel);

            var sessionLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            switchSession = new Switch
            {
                VerticalOptions = LayoutOptions.Start,
                OnColor = (Color)GetApplicationResource("GrayColor"),
                IsToggled = true
            };
            switchSession.Toggled += Switch_Toggled;
            switchSession.HorizontalOptions = LayoutOptions.Start;
            sessionLayout.Children.Add(switchSession);

            var sessionLabel = new Label
            {
                Text = "Mantener sesión abierta",
                Style = headerLabelStyle,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            sessionLayout.Children.Add(sessionLabel);
            formLayout.Children.Add(sessionLayout);

            var submitFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 48,
                Margin = new Thickness(0, 20, 0, 0),
                Padding = new Thickness(0, 0, 0, 2),
                CornerRadius = 20
            };
            if (Device.RuntimePlatform == Device.Android)
            {
                submitFrame.HasShadow = true;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                submitFrame.HasShadow = false;
            }

            var submitButton = new Button();
            submitButton.SetBinding(Button.CommandProperty, "SubmitCommand");
            submitButton.Font = (Font)fontConverter.ConvertFromInvariantString("17");
            submitButton.FontAttributes = FontAttributes.Bold;
            submitButton.BorderRadius = 20;
            submitButton.Text = "Acceder";
            submitButton.TextColor = Color.White;
            submitButton.HorizontalOptions = LayoutOptions.Fill;
            submitButton.BackgroundColor = blueColor;
            if (Device.RuntimePlatform == Device.Android)
            {
                submitButton.HeightRequest = 45;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                submitButton.HeightRequest = 35;
            }
            submitFrame.Content = submitButton;
            formLayout.Children.Add(submitFrame);

            btnRegister = new Button();
            btnRegister.SetBinding(Button.CommandProperty, "RegisterCommand");
            btnRegister.Margin = new Thickness(0, -5, 0, 0);
            btnRegister.Text = "¿Todavía no tiene cuenta? Regístrese";
            btnRegister.Font = (Font)fontConverter.ConvertFromInvariantString("14");
            btnRegister.BackgroundColor = Color.Transparent;
            btnRegister.TextColor = (Color)GetApplicationResource("DarkBlueColor");
            formLayout.Children.Add(btnRegister);

            scrollView.Content = formLayout;
            LoginPanel.Children.Add(scrollView);

            Content = LoginPanel;
        }
    }
}
