/*
 * Builds the app's shared colors, per-platform sizes and control styles in code.
 */
using System.Collections.Generic;
using SolteNo.Behaviors;
using Xamarin.Forms;

namespace SolteNo
{
    public partial class App : Application
    {
        /// <summary>
        /// Later entries read earlier keys, so the order of additions must be kept.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("WhiteColor", new Color(1d, 1d, 1d, 1d));
            resources.Add("BlackColor", new Color(0d, 0d, 0d, 1d));
            resources.Add("BackgroundColor", new Color(0.95686274766922, 0.9647058844566345, 0.9803921580314636, 1d));
            resources.Add("AccentColor", new Color(0d, 0.32549020648002625, 0.4274509847164154, 1d));
            resources.Add("LightOrangeColor", new Color(0.95686274766922, 0.20000000298023224, 0.24705882370471954, 1d));
            resources.Add("BlueColor", new Color(0d, 0.6196078658103943, 0.8901960849761963, 1d));
            resources.Add("DarkBlueColor", new Color(0d, 0.32549020648002625, 0.4274509847164154, 1d));
            resources.Add("GrayColor", new Color(0.886274516582489, 0.886274516582489, 0.886274516582489, 1d));
            resources.Add("DarkGray", new Color(0.7686274647712708, 0.7686274647712708, 0.7686274647712708, 1d));
            resources.Add("ErrorColor", new Color(1d, 0.32156863808631897, 0.32156863808631897, 1d));
            resources.Add("TextColor", new Color(0.4588235318660736, 0.4588235318660736, 0.4588235318660736, 1d));
            resources.Add("InverseTextColor", new Color(1d, 1d, 1d, 1d));
            resources.Add("LightTextColor", new Color(0.5921568870544434, 0.5921568870544434, 0.5921568870544434, 1d));
            resources.Add("iOSDefaultTintColor", new Color(0d, 0.47843137383461, 1d, 1d));
            resources.Add("SeparatorLineColor", new Color(0.800000011920929, 0.800000011920929, 0.800000011920929, 1d));
            resources.Add("AndroidDefaultButtonClassBackgroundColor", new Color(0.7882353067398071, 0.7882353067398071, 0.7882353067398071, 1d));
            resources.Add("iOSDefaultButtonClassBackgroundColor", Color.Transparent);
            resources.Add("AndroidDefaultButtonClassBorderColor", Color.Transparent);
            resources.Add("iOSDefaultButtonClassBorderColor", new Color(0d, 0.47843137383461, 1d, 1d));
            resources.Add("AndroidDefaultButtonClassTextColor", new Color(1d, 1d, 1d, 1d));
            resources.Add("iOSDefaultButtonClassTextColor", new Color(0d, 0.47843137383461, 1d, 1d));
            resources.Add("AndroidEntryBackgroundColor", Color.Transparent);
            resources.Add("iOSEntryBackgroundColor", new Color(1d, 1d, 1d, 1d));
            resources.Add("AndroidDefaultAccentColorColor", new Color(0d, 0.6196078658103943, 0.8901960849761963, 1d));
            resources.Add("AndroidListViewBackgroundColor", Color.Transparent);
            resources.Add("iOSListViewBackgroundColor", Color.Transparent);

            var activityIndicatorColor = new OnPlatform<Color>();
            activityIndicatorColor.Platforms.Add(new On
            {
                Platform = new List<string> { Device.iOS },
                Value = resources["iOSDefaultTintColor"]
            });
            resources.Add("ActivityIndicatorColor", activityIndicatorColor);

            resources.Add("DefaultButtonClassBackgroundColor", new OnPlatform<Color>
            {
                Android = (Color)resources["AndroidDefaultButtonClassBackgroundColor"],
                iOS = (Color)resources["iOSDefaultButtonClassBackgroundColor"]
            });
            resources.Add("DefaultButtonClassBorderColor", new OnPlatform<Color>
            {
                Android = (Color)resources["AndroidDefaultButtonClassBorderColor"],
                iOS = (Color)resources["iOSDefaultButtonClassBorderColor"]
            });
            resources.Add("DefaultButtonClassTextColor", new OnPlatform<Color>
            {
                Android = (Color)resources["AndroidDefaultButtonClassTextColor"],
                iOS = (Color)resources["iOSDefaultButtonClassTextColor"]
            });
            resources.Add("EntryBackgroundColor", new OnPlatform<Color>
            {
                Android = (Color)resources["AndroidEntryBackgroundColor"],
                iOS = (Color)resources["iOSEntryBackgroundColor"]
            });
            resources.Add("ThemeListViewBackgroundColor", new OnPlatform<Color>
            {
                Android = (Color)resources["AndroidListViewBackgroundColor"],
                iOS = (Color)resources["iOSListViewBackgroundColor"]
            });

            var baseButtonBorderRadius = new OnPlatform<double>();
            baseButtonBorderRadius.Platforms.Add(new On
            {
                Platform = new List<string> { Device.iOS },
                Value = "6"
            });
            resources.Add("BaseButtonBorderRadius", baseButtonBorderRadius);

            var baseButtonBorderWidth = new OnPlatform<double>();
            baseButtonBorderWidth.Platforms.Add(new On
            {
                Platform = new List<string> { Device.iOS, Device.Android },
                Value = "0"
            });
            resources.Add("BaseButtonBorderWidth", baseButtonBorderWidth);

            resources.Add("BaseButtonFontSize", new OnPlatform<double> { Android = 16d, iOS = 18d });
            resources.Add("BaseFontSize", new OnPlatform<double> { Android = 15d, iOS = 16d });
            resources.Add("LittleSize", new OnPlatform<double> { Android = 12d, iOS = 10d });
            resources.Add("MidMediumSize", new OnPlatform<double> { Android = 14d, iOS = 14d });
            resources.Add("MediumSize", new OnPlatform<double> { Android = 16d, iOS = 14d });
            resources.Add("LargeSize", new OnPlatform<double> { Android = 18d, iOS = 16d });
            resources.Add("LargerSize", new OnPlatform<double> { Android = 20d, iOS = 18d });
            resources.Add("BigSize", new OnPlatform<double> { Android = 24d, iOS = 20d });
            resources.Add("ExtraBigSize", new OnPlatform<double> { Android = 32d, iOS = 24d });
            resources.Add("HugeSize", new OnPlatform<double> { Android = 48d, iOS = 32d });
            resources.Add("BaseButtonFontAttributes", new OnPlatform<FontAttributes>
            {
                Android = FontAttributes.None,
                iOS = FontAttributes.Bold
            });

            var validationErrorLabelStyle = new Style(typeof(Label));
            validationErrorLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = resources["ErrorColor"] });
            validationErrorLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = resources["LittleSize"] });
            validationErrorLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d, 0d, 0d, 0d) });
            resources.Add("ValidationErrorLabelStyle", validationErrorLabelStyle);

            var editorFocusedTrigger = new Trigger(typeof(Editor)) { Property = VisualElement.IsFocusedProperty, Value = true };
            editorFocusedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            var editorStyle = new Style(typeof(Editor));
            editorStyle.Triggers.Add(editorFocusedTrigger);
            editorStyle.Setters.Add(new Setter { Property = Editor.TextColorProperty, Value = resources["AccentColor"] });
            editorStyle.Setters.Add(new Setter { Property = Editor.PlaceholderColorProperty, Value = resources["AccentColor"] });
            editorStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            editorStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            editorStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            editorStyle.Setters.Add(new Setter { Property = LineColorBehavior.ApplyLineColorProperty, Value = true });
            editorStyle.Setters.Add(new Setter { Property = LineColorBehavior.LineColorProperty, Value = resources["BlackColor"] });
            resources.Add("EditorStyle", editorStyle);

            var entryFocusedTrigger = new Trigger(typeof(Entry)) { Property = VisualElement.IsFocusedProperty, Value = true };
            entryFocusedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            var entryStyle = new Style(typeof(Entry));
            entryStyle.Triggers.Add(entryFocusedTrigger);
            entryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = resources["AccentColor"] });
            entryStyle.Setters.Add(new Setter { Property = Entry.PlaceholderColorProperty, Value = resources["AccentColor"] });
            entryStyle.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = resources["MidMediumSize"] });
            entryStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            entryStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            entryStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            entryStyle.Setters.Add(new Setter { Property = LineColorBehavior.ApplyLineColorProperty, Value = true });
            entryStyle.Setters.Add(new Setter { Property = LineColorBehavior.LineColorProperty, Value = resources["BlackColor"] });
            resources.Add("EntryStyle", entryStyle);

            var pickerStyle = new Style(typeof(Picker));
            pickerStyle.Setters.Add(new Setter { Property = Picker.TextColorProperty, Value = resources["AccentColor"] });
            pickerStyle.Setters.Add(new Setter { Property = Picker.FontSizeProperty, Value = resources["MidMediumSize"] });
            pickerStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            pickerStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            pickerStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            pickerStyle.Setters.Add(new Setter { Property = LineColorBehavior.ApplyLineColorProperty, Value = true });
            pickerStyle.Setters.Add(new Setter { Property = LineColorBehavior.LineColorProperty, Value = resources["BlackColor"] });
            resources.Add("PickerStyle", pickerStyle);

            var uwpEntryFocusedTrigger = new Trigger(typeof(Entry)) { Property = VisualElement.IsFocusedProperty, Value = true };
            uwpEntryFocusedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            uwpEntryFocusedTrigger.Setters.Add(new Setter { Property = LineColorBehavior.LineColorProperty, Value = resources["BlueColor"] });
            var uwpEntryStyle = new Style(typeof(Entry));
            uwpEntryStyle.Triggers.Add(uwpEntryFocusedTrigger);
            uwpEntryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = resources["BlackColor"] });
            uwpEntryStyle.Setters.Add(new Setter { Property = Entry.PlaceholderColorProperty, Value = resources["BlackColor"] });
            uwpEntryStyle.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = resources["LargeSize"] });
            uwpEntryStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            uwpEntryStyle.Setters.Add(new Setter { Property = Entry.FontAttributesProperty, Value = FontAttributes.Bold });
            uwpEntryStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            uwpEntryStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            uwpEntryStyle.Setters.Add(new Setter { Property = LineColorBehavior.ApplyLineColorProperty, Value = true });
            uwpEntryStyle.Setters.Add(new Setter { Property = LineColorBehavior.LineColorProperty, Value = Color.Gray });
            resources.Add("UwpEntryStyle", uwpEntryStyle);

            var buttonStyle = new Style(typeof(Button)) { ApplyToDerivedTypes = true, CanCascade = true };
            buttonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = resources["BaseButtonFontSize"] });
            buttonStyle.Setters.Add(new Setter { Property = Button.FontAttributesProperty, Value = resources["BaseButtonFontAttributes"] });
            buttonStyle.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = resources["BaseButtonBorderRadius"] });
            buttonStyle.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = resources["BaseButtonBorderWidth"] });
            buttonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["DefaultButtonClassBackgroundColor"] });
            buttonStyle.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = resources["DefaultButtonClassBorderColor"] });
            buttonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = resources["DefaultButtonClassTextColor"] });
            resources.Add(buttonStyle);

            var labelStyle = new Style(typeof(Label)) { ApplyToDerivedTypes = true, CanCascade = true };
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = resources["BaseFontSize"] });
            resources.Add(labelStyle);

            var defaultEntryStyle = new Style(typeof(Entry)) { ApplyToDerivedTypes = true, CanCascade = true };
            defaultEntryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = resources["TextColor"] });
            defaultEntryStyle.Setters.Add(new Setter { Property = Entry.PlaceholderColorProperty, Value = resources["LightTextColor"] });
            defaultEntryStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["EntryBackgroundColor"] });
            resources.Add(defaultEntryStyle);

            var imageCellStyle = new Style(typeof(ImageCell)) { ApplyToDerivedTypes = true, CanCascade = true };
            imageCellStyle.Setters.Add(new Setter { Property = TextCell.TextColorProperty, Value = resources["InverseTextColor"] });
            imageCellStyle.Setters.Add(new Setter { Property = TextCell.DetailColorProperty, Value = resources["AccentColor"] });
            resources.Add(imageCellStyle);

            var textCellStyle = new Style(typeof(TextCell)) { ApplyToDerivedTypes = true, CanCascade = true };
            textCellStyle.Setters.Add(new Setter { Property = TextCell.TextColorProperty, Value = resources["InverseTextColor"] });
            textCellStyle.Setters.Add(new Setter { Property = TextCell.DetailColorProperty, Value = resources["AccentColor"] });
            resources.Add(textCellStyle);

            var listViewStyle = new Style(typeof(ListView)) { ApplyToDerivedTypes = true, CanCascade = true };
            listViewStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["ThemeListViewBackgroundColor"] });
            listViewStyle.Setters.Add(new Setter { Property = ListView.SeparatorColorProperty, Value = resources["SeparatorLineColor"] });
            listViewStyle.Setters.Add(new Setter { Property = ListView.SeparatorVisibilityProperty, Value = SeparatorVisibility.Default });
            resources.Add(listViewStyle);

            var activityIndicatorStyle = new Style(typeof(ActivityIndicator)) { ApplyToDerivedTypes = true, CanCascade = true };
            activityIndicatorStyle.Setters.Add(new Setter { Property = ActivityIndicator.ColorProperty, Value = resources["ActivityIndicatorColor"] });
            resources.Add(activityIndicatorStyle);

            var navigationPageStyle = new Style(typeof(NavigationPage));
            navigationPageStyle.Setters.Add(new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = resources["BlueColor"] });
            navigationPageStyle.Setters.Add(new Setter { Property = NavigationPage.BarTextColorProperty, Value = resources["WhiteColor"] });
            resources.Add(navigationPageStyle);
        }
    }
}
