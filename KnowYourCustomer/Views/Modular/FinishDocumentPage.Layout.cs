/*
 * Builds the document-finishing page's whole visual tree in code, with no XAML. The root is an
 * AbsoluteLayout: the scrolling main document screen is added first, then eight full-page
 * overlays, all hidden at first. Because they are added later, the overlays draw above the main
 * screen. Controls are wired to the partial class's event handlers, and bind to BindingContext
 * properties such as Title, DoesAgreeTerms and HasDescriptiveTextHtml.
 */
using FormsVideoLibrary;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Models;
using KnowYourCustomer.Services;
using KnowYourCustomer.ViewModels;
using KnowYourCustomer.Views.Control;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modular
{
    public partial class FinishDocumentPage : FinishDocumentPageXaml
    {
        // The page's elements, built in InitializeComponent below; a .xaml would have generated
        // these fields.
        private StackLayout StackLayoutProgressHeader;
        private MyCameraSetting MyCameraSetting;
        private Label LabelDocumentText;
        private StackLayout StackLayoutDocuments;
        private Button ButtonAcceptableDocumentTypes;
        private StackLayout StackLayoutTermAndCondtionTexts;
        private Button ButtonUpload;
        private Button ButtonPopupTermAndCondtion;
        private Image ImageDisplay;
        private ContentView ContentViewImageDisplay;
        private VideoPlayer VideoPlayer;
        private ContentView ContentViewVideoDisplay;
        private Grid GridAcceptableDocumentTypes;
        private ContentView ContentViewAcceptableDocumentTypes;
        private Image ImageSelfie;
        private Image ImageExplanation;
        private WebView WebViewDescriptiveTextHtml;
        private ContentView ContentViewTip;
        private Label LabelTipVideo;
        private ContentView ContentViewTipVideo;
        private Label LabelPopupTermAndConditionTitle;
        private Image ImageHelpIcon;
        private Label LabelPopupTermAndCondition;
        private StackLayout StackLayoutPopupTermAndCondition;
        private Button ButtonPopupTermAndConditionSubmit;
        private ScrollView ScrollViewPopupTermAndCondition;
        private WebView WebViewAdditionalHelpHtml;
        private Button ButtonHelpOk;
        private ScrollView ScrollViewAdditionalHelpHtml;
        private Image ImageIdentityVerifyLoop;
        private Image ImageIdentityVerifyDone;
        private WebView WebViewIdentityVerify;
        private Label LabelIdentityVerify;
        private ScrollView ScrollViewIdentityVerify;

        /// <summary>
        /// Looks a key up in the application-wide resource dictionary and casts it to T, so a key
        /// holding a different type fails with an InvalidCastException.
        /// </summary>
        private static T Resource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Calls the XAML translation markup extension directly, with a null service provider,
            // to get localized text for a key.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Assigns every element field above, so no handler that touches those fields may run
        /// before this has finished.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetBinding(TitleProperty, "Title");
            Style = Resource<Style>("StyleContentPage");

            var rootLayout = new AbsoluteLayout();

            // Main document screen
            StackLayoutProgressHeader = new StackLayout();

            MyCameraSetting = new MyCameraSetting { IsVisible = false };
            LabelDocumentText = new Label { IsVisible = false };
            StackLayoutDocuments = new StackLayout
            {
                Style = Resource<Style>("StyleLayoutPaddingH"),
                Spacing = 0
            };

            ButtonAcceptableDocumentTypes = new Button
            {
                Style = Resource<Style>("StyleButtonReverseMarginTop"),
                IsVisible = false,
                Text = Translate("TextViewAcceptableDocumentTypes")
            };
            ButtonAcceptableDocumentTypes.Clicked += ButtonAcceptableDocumentTypes_OnClicked;

            var switchDoesAgreeTerms = new MySwitch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            switchDoesAgreeTerms.CheckedChanged += SwitchDoesAgreeTerms_OnToggled;
            switchDoesAgreeTerms.SetValue(MySwitch.TextProperty, " ");

            var switchLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };
            switchLayout.Children.Add(switchDoesAgreeTerms);

            StackLayoutTermAndCondtionTexts = new StackLayout { Spacing = 0 };

            var termsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            termsLayout.SetBinding(IsVisibleProperty, new Binding("IgnoreTermAndCondtion", converter: Resource<IValueConverter>("BooleanNegationConverter")));
            termsLayout.Children.Add(switchLayout);
            termsLayout.Children.Add(StackLayoutTermAndCondtionTexts);

            ButtonUpload = new Button
            {
                Style = Resource<Style>("StyleButtonMarginTop"),
                IsVisible = false,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            ButtonUpload.Clicked += ButtonUpload_OnClicked;
            ButtonUpload.SetBinding(IsEnabledProperty, "DoesAgreeTerms");

            ButtonPopupTermAndCondtion = new Button
            {
                Style = Resource<Style>("StyleButtonMarginTop"),
                IsVisible = false,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            ButtonPopupTermAndCondtion.Clicked += ButtonPopupTermAndConditionOpen_OnClicked;

            var mainContent = new StackLayout
            {
                Style = Resource<Style>("StyleMain"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mainContent.Children.Add(MyCameraSetting);
            mainContent.Children.Add(LabelDocumentText);
            mainContent.Children.Add(StackLayoutDocuments);
            mainContent.Children.Add(ButtonAcceptableDocumentTypes);
            mainContent.Children.Add(termsLayout);
            mainContent.Children.Add(ButtonUpload);
            mainContent.Children.Add(ButtonPopupTermAndCondtion);

            var mainScroll = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = mainContent
            };

            var mainLayout = new StackLayout
            {
                Spacing = 0,
                Style = Resource<Style>("StyleViewFillAll")
            };
            mainLayout.Children.Add(StackLayoutProgressHeader);
            mainLayout.Children.Add(mainScroll);
            rootLayout.Children.Add(mainLayout);

            // Image preview
            ImageDisplay = new Image { Aspect = Aspect.AspectFit };
            var imageDisplayTap = new TapGestureRecognizer();
            imageDisplayTap.Tapped += ImageDisplay_OnTapped;
            ImageDisplay.GestureRecognizers.Add(imageDisplayTap);

            ContentViewImageDisplay = new ContentView
            {
                Style = Resource<Style>("StyleViewFillAll"),
                IsVisible = false,
                BackgroundColor = Resource<Color>("ColorBusy"),
                Padding = new Thickness(16),
                Content = ImageDisplay
            };
            rootLayout.Children.Add(ContentViewImageDisplay);

            // Video preview
            VideoPlayer = new VideoPlayer { AreTransportControlsEnabled = true };

            var imageVideoClose = new Image
            {
                WidthRequest = 24,
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.End,
                Source = "ic_cross_simple.png"
            };
            var imageVideoCloseTap = new TapGestureRecognizer();
            imageVideoCloseTap.Tapped += ImageVideoClose_OnTapped;
            imageVideoClose.GestureRecognizers.Add(imageVideoCloseTap);

            var videoCloseLayout = new StackLayout();
            videoCloseLayout.Children.Add(imageVideoClose);

            var videoGrid = new Grid();
            videoGrid.Children.Add(VideoPlayer);
            videoGrid.Children.Add(videoCloseLayout);

            ContentViewVideoDisplay = new ContentView
            {
                Style = Resource<Style>("StyleViewFillAll"),
                IsVisible = false,
                BackgroundColor = Resource<Color>("ColorBusy"),
                Padding = new Thickness(16),
                Content = videoGrid
            };
            rootLayout.Children.Add(ContentViewVideoDisplay);

            // Acceptable document types
            var labelAcceptableDocumentTypes = new Label
            {
                Style = Resource<Style>("StyleLabelH2"),
                HorizontalOptions = LayoutOptions.Center,
                Text = Translate("TextAcceptableDocumentTypes"),
                Margin = new Thickness(4)
            };

            GridAcceptableDocumentTypes = new Grid();

            var buttonCloseAcceptableDocumentTypes = new Button
            {
                Style = Resource<Style>("StyleButtonReverse"),
                Text = Translate("TextClose")
            };
            buttonCloseAcceptableDocumentTypes.Clicked += ButtonCloseAcceptableDocumentTypes_OnClicked;

            var acceptableDocumentTypesPanel = new StackLayout
            {
                Padding = new Thickness(4),
                BackgroundColor = Resource<Color>("ColorDefault")
            };
            acceptableDocumentTypesPanel.Children.Add(labelAcceptableDocumentTypes);
            acceptableDocumentTypesPanel.Children.Add(GridAcceptableDocumentTypes);
            acceptableDocumentTypesPanel.Children.Add(buttonCloseAcceptableDocumentTypes);

            var acceptableDocumentTypesLayout = new StackLayout
            {
                Padding = new Thickness(4),
                VerticalOptions = LayoutOptions.End
            };
            acceptableDocumentTypesLayout.Children.Add(acceptableDocumentTypesPanel);

            ContentViewAcceptableDocumentTypes = new ContentView
            {
                Style = Resource<Style>("StyleViewFillAll"),
                IsVisible = false,
                BackgroundColor = Resource<Color>("ColorBusy"),
                Content = acceptableDocumentTypesLayout
            };
            rootLayout.Children.Add(ContentViewAcceptableDocumentTypes);

            // Tip
            var tipTitleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            tipTitleLayout.Children.Add(new Image
            {
                Source = "icon_document.png",
                HeightRequest = 24
            });
            var labelTipTitle = new Label
            {
                Style = Resource<Style>("StyleLabelH2"),
                Margin = new Thickness(4)
            };
            labelTipTitle.SetBinding(Label.TextProperty, "Title");
            tipTitleLayout.Children.Add(labelTipTitle);

            ImageSelfie = new Image
            {
                Source = "ic_selfie.png",
                HeightRequest = 88,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center
            };

            var labelDescription = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(4, 8)
            };
            labelDescription.SetBinding(Label.TextProperty, "Description");
            labelDescription.SetBinding(IsVisibleProperty, new Binding("HasDescriptiveTextHtml", converter: Resource<IValueConverter>("BooleanNegationConverter")));

            ImageExplanation = new Image { HeightRequest = 150 };
            ImageExplanation.SetBinding(IsVisibleProperty, new Binding("ExplanationImagePath", converter: Resource<IValueConverter>("StringToBoolConverter")));

            WebViewDescriptiveTextHtml = new WebView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 200,
                Margin = new Thickness(4, 0)
            };

            var imageHelp = new Image();
            imageHelp.SetBinding(IsVisibleProperty, new Binding("AdditionalHelpHtml", converter: Resource<IValueConverter>("StringToBoolConverter")));
            var imageHelpTap = new TapGestureRecognizer();
            imageHelpTap.Tapped += ButtonHelp_OnClicked;
            imageHelp.GestureRecognizers.Add(imageHelpTap);
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                case "Android":
                    imageHelp.Source = "icon_help.png";
                    break;
                case "Windows":
                case "WinPhone":
                    imageHelp.Source = "Images/icon_help.png";
                    break;
            }

            var descriptiveLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
            descriptiveLayout.Children.Add(ImageExplanation);
            descriptiveLayout.Children.Add(WebViewDescriptiveTextHtml);
            descriptiveLayout.Children.Add(imageHelp);

            var descriptiveScroll = new ScrollView { Content = descriptiveLayout };
            descriptiveScroll.SetBinding(IsVisibleProperty, "HasDescriptiveTextHtml");

            var buttonCloseTip = new Button
            {
                Style = Resource<Style>("StyleButton"),
                Text = Translate("OK")
            };
            buttonCloseTip.Clicked += ButtonCloseTip_OnClicked;

            var tipPanel = new StackLayout
            {
                Padding = new Thickness(4),
                BackgroundColor = Resource<Color>("ColorDefault")
            };
            tipPanel.Children.Add(tipTitleLayout);
            tipPanel.Children.Add(ImageSelfie);
            tipPanel.Children.Add(labelDescription);
            tipPanel.Children.Add(descriptiveScroll);
            tipPanel.Children.Add(buttonCloseTip);

            var tipLayout = new StackLayout
            {
                Padding = new Thickness(4),
                VerticalOptions = LayoutOptions.End
            };
            tipLayout.Children.Add(tipPanel);

            ContentViewTip = new ContentView
            {
                Style = Resource<Style>("StyleViewFillAll"),
                BackgroundColor = Resource<Color>("ColorBusy"),
                IsVisible = false,
                Content = tipLayout
            };
            rootLayout.Children.Add(ContentViewTip);

            // Video tip
            var labelTipVideoTitle = new Label
            {
                Style = Resource<Style>("StyleLabelH2"),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(4)
            };
            labelTipVideoTitle.SetBinding(Label.TextProperty, "Title");

            LabelTipVideo = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(4, 8),
                FormattedText = new FormattedString()
            };

            var buttonCloseTipVideo = new Button
            {
                Style = Resource<Style>("StyleButtonReverse"),
                Text = Translate("TextAgreeAndStart")
            };
            buttonCloseTipVideo.Clicked += ButtonCloseTipVideo_OnClicked;

            var tipVideoPanel = new StackLayout
            {
                Padding = new Thickness(4),
                BackgroundColor = Resource<Color>("ColorDefault")
            };
            tipVideoPanel.Children.Add(labelTipVideoTitle);
            tipVideoPanel.Children.Add(LabelTipVideo);
            tipVideoPanel.Children.Add(buttonCloseTipVideo);

            var tipVideoLayout = new StackLayout
            {
                Padding = new Thickness(4),
                VerticalOptions = LayoutOptions.End
            };
            tipVideoLayout.Children.Add(tipVideoPanel);

            ContentViewTipVideo = new ContentView
            {
                Style = Resource<Style>("StyleViewFillAll"),
                BackgroundColor = Resource<Color>("ColorBusy"),
                IsVisible = false,
                Content = tipVideoLayout
            };
            rootLayout.Children.Add(ContentViewTipVideo);

            // Terms and conditions popup
            var labelBack = new Label
            {
                Text = Translate("Back"),
                TextColor = Resource<Color>("ColorGrayLightEx"),
                VerticalOptions = LayoutOptions.Center
            };
            var backIcon = new ContentView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(8),
                Content = labelBack
            };
            var backIconTap = new TapGestureRecognizer();
            backIconTap.Tapped += PopupTermAndConditionBackIcon_OnTapped;
            backIcon.GestureRecognizers.Add(backIconTap);

            LabelPopupTermAndConditionTitle = new Label
            {
                Style = Resource<Style>("StyleLabelH2"),
                TextColor = Resource<Color>("ColorDefault"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };

            ImageHelpIcon = new Image
            {
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.End,
                Source = "icon_info_circle.png",
                Opacity = 0,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8)
            };

            var popupHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Resource<Color>("ColorPrimaryDark")
            };
            popupHeader.Children.Add(backIcon);
            popupHeader.Children.Add(LabelPopupTermAndConditionTitle);
            popupHeader.Children.Add(ImageHelpIcon);

            LabelPopupTermAndCondition = new Label
            {
                TextColor = Resource<Color>("ColorDefault"),
                Style = Resource<Style>("StyleLabelH3")
            };

            var popupIntro = new StackLayout
            {
                BackgroundColor = Color.FromRgb(35, 69, 140),
                Style = Resource<Style>("StyleMain"),
                Padding = new Thickness(8, 18)
            };
            popupIntro.Children.Add(LabelPopupTermAndCondition);

            var popupTop = new StackLayout { Spacing = 0 };
            popupTop.Children.Add(popupHeader);
            popupTop.Children.Add(popupIntro);

            StackLayoutPopupTermAndCondition = new StackLayout
            {
                Padding = new Thickness(8, 16),
                BackgroundColor = Resource<Color>("ColorDefault")
            };

            ButtonPopupTermAndConditionSubmit = new Button
            {
                Style = Resource<Style>("StyleButtonMarginTop"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            ButtonPopupTermAndConditionSubmit.Clicked += ButtonUpload_OnClicked;

            var popupBody = new StackLayout { Padding = new Thickness(20) };
            popupBody.Children.Add(StackLayoutPopupTermAndCondition);
            popupBody.Children.Add(ButtonPopupTermAndConditionSubmit);

            var popupBodyView = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = popupBody
            };

            var popupLayout = new StackLayout();
            popupLayout.Children.Add(popupTop);
            popupLayout.Children.Add(popupBodyView);

            ScrollViewPopupTermAndCondition = new ScrollView
            {
                Style = Resource<Style>("StyleViewFillAll"),
                IsVisible = false,
                BackgroundColor = Color.FromRgb(242, 245, 250),
                Content = popupLayout
            };
            rootLayout.Children.Add(ScrollViewPopupTermAndCondition);

            // Additional help
            WebViewAdditionalHelpHtml = new WebView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 200,
                Margin = new Thickness(5, 0)
            };

            ButtonHelpOk = new Button
            {
                Text = Translate("OK"),
                WidthRequest = Resource<double>("DoubleButtonWidth"),
                HorizontalOptions = LayoutOptions.Center
            };
            ButtonHelpOk.Clicked += ButtonHelpOk_OnClicked;

            var helpLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 20),
                BackgroundColor = Resource<Color>("ColorDefault")
            };
            helpLayout.Children.Add(WebViewAdditionalHelpHtml);
            helpLayout.Children.Add(ButtonHelpOk);

            ScrollViewAdditionalHelpHtml = new ScrollView
            {
                Style = Resource<Style>("StyleViewFillAll"),
                IsVisible = false,
                BackgroundColor = Resource<Color>("ColorBusy"),
                Content = helpLayout
            };
            rootLayout.Children.Add(ScrollViewAdditionalHelpHtml);

            // Identity verification progress
            ImageIdentityVerifyLoop = new Image
            {
                Source = "ic_loop.png",
                HeightRequest = 116,
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            ImageIdentityVerifyDone = new Image
            {
                Source = "ic_done.png",
                HeightRequest = 116,
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            WebViewIdentityVerify = new WebView
            {
                HeightRequest = 126,
                WidthRequest = 126,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            LabelIdentityVerify = new Label
            {
                Style = Resource<Style>("StyleLabelCenterNotFill"),
                TextColor = Resource<Color>("ColorPrimaryDark"),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(8)
            };

            var identityVerifyLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
            identityVerifyLayout.Children.Add(ImageIdentityVerifyLoop);
            identityVerifyLayout.Children.Add(ImageIdentityVerifyDone);
            identityVerifyLayout.Children.Add(WebViewIdentityVerify);
            identityVerifyLayout.Children.Add(LabelIdentityVerify);

            ScrollViewIdentityVerify = new ScrollView
            {
                Style = Resource<Style>("StyleViewFillAll"),
                IsVisible = false,
                BackgroundColor = Resource<Color>("ColorDefault"),
                Content = identityVerifyLayout
            };
            rootLayout.Children.Add(ScrollViewIdentityVerify);

            Content = rootLayout;
        }
    }
}
