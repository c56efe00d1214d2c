/*
 * Shows a locked-function message with up to three feature strings, a description that names the
 * app, and a donation text that includes a price. DescriptionText and DonationText are built from
 * string resources each time they are read. For that reason they are refreshed by raising
 * PropertyChanged when AppInformation changes or when the attached Language raises
 * LanguageChanged. Either button raises OnClose, and the Yes button first opens a URL.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Globalization;
using AbCommons.Helper;
using AbCommons.Models;
using MinoDor.Helper;
using MinoDor.Model.Pricing.Remote.Enums;
using AbLanguage;
using AbLanguage.Model;

namespace MinoDor.View.Controls.TipScreen;

public partial class TipFunctionLimitationScreen : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Kept so the LanguageChanged handler can be removed from this instance when another one is
    /// assigned.
    /// </summary>
    private Language _language;
    
    public TipFunctionLimitationScreen()
    {
        // Binding the root content instead of the control keeps the control's own DataContext
        // inherited, so bindings placed on this control in a parent's XAML still resolve against
        // the parent.
        InitializeComponent();
        ((FrameworkElement)Content).DataContext = this;
    }

    /// <summary>
    /// Both texts come from resources when they are read, so raising their names makes bindings
    /// fetch the strings of the new language.
    /// </summary>
    private void Instance_LanguageChanged(LanguageMeta newLanguage)
    {
        OnPropertyChanged(nameof(DescriptionText));
        OnPropertyChanged(nameof(DonationText));
    }

    public Language Language
    {
        get => _language;
        // The old instance is detached before the new one is attached, which keeps exactly one
        // subscription; assigning null detaches entirely.
        set
        {
            if (_language != null)
                _language.LanguageChanged -= Instance_LanguageChanged;
            _language = value;
            if (_language != null)
                _language.LanguageChanged += Instance_LanguageChanged;
        }
    }

    public static readonly DependencyProperty Feature1Property = DependencyProperty.Register("Feature1", typeof(string), typeof(TipFunctionLimitationScreen));

    public string Feature1
    {
        get => (string)GetValue(Feature1Property);
        set => SetValue(Feature1Property, value);
    }

    public static readonly DependencyProperty Feature2Property = DependencyProperty.Register("Feature2", typeof(string), typeof(TipFunctionLimitationScreen));

    public string Feature2
    {
        get => (string)GetValue(Feature2Property);
        set => SetValue(Feature2Property, value);
    }

    public static readonly DependencyProperty Feature3Property = DependencyProperty.Register("Feature3", typeof(string), typeof(TipFunctionLimitationScreen));

    public string Feature3
    {
        get => (string)GetValue(Feature3Property);
        set => SetValue(Feature3Property, value);
    }

    public string DescriptionText
    {
        get
        {
            // TryFindResource gives null for a missing key, and the as cast gives null for a
            // non-string resource; either way the getter returns null.
            var text = TryFindResource("MinoDor.TipFunctionLimitationScreen.FunctionLocked") as string;
            if (!string.IsNullOrEmpty(text) && AppInformation != null)
            {
                var nameAndYear = AppInformation.AppName;
                // A Year of zero or less leaves only the app name; otherwise the year follows
                // after a space and fills placeholder {0}.
                if (AppInformation.Year > 0)
                    nameAndYear = nameAndYear + " " + AppInformation.Year;
                return string.Format(text, nameAndYear);
            }
            return null;
        }
    }

    public string DonationText
    {
        get
        {
            var text = TryFindResource("MinoDor.TipFunctionLimitationScreen.Donation") as string;
            if (!string.IsNullOrEmpty(text) && Price > 0)
            {
                var price = DiscountAndUrlHelper.GetOfferPrice(Dialog.Donation, Price);
                // Currency formatting is fixed to de-DE, so an offer price of 4.99 appears as 4,99
                // € whatever the UI language.
                return string.Format(text, price.ToString("C", new CultureInfo("de-DE")));
            }
            return null;
        }
    }

    public static readonly DependencyProperty SizeToContentProperty =
        DependencyProperty.Register("SizeToContent", typeof(bool), typeof(TipFunctionLimitationScreen),
            new PropertyMetadata(SizeToContentChangedCallback));

    public bool SizeToContent
    {
        get => (bool)GetValue(SizeToContentProperty);
        set => SetValue(SizeToContentProperty, value);
    }

    private static void SizeToContentChangedCallback(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
    }

    public static readonly DependencyProperty PriceProperty = DependencyProperty.Register("Price", typeof(double), typeof(TipFunctionLimitationScreen));

    public double Price
    {
        get => (double)GetValue(PriceProperty);
        set => SetValue(PriceProperty, value);
    }

    public static readonly DependencyProperty AppInformationProperty = DependencyProperty.Register("AppInformation", typeof(AppInformation), typeof(TipFunctionLimitationScreen), new PropertyMetadata(AppInformationPropertyChanged));

    /// <summary>
    /// DescriptionText reads AppInformation but is a plain computed property, so its change is
    /// raised here by hand.
    /// </summary>
    private static void AppInformationPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
        if (dependencyObject is TipFunctionLimitationScreen screen)
        {
            screen.OnPropertyChanged(nameof(screen.DescriptionText));
            screen.OnPropertyChanged(nameof(screen.AppInformation));
        }
    }
    
    public AppInformation AppInformation
    {
        get => (AppInformation)GetValue(AppInformationProperty);
        set => SetValue(AppInformationProperty, value);
    }
    
    public static readonly DependencyProperty WebsiteUrlProperty = DependencyProperty.Register("WebsiteUrl", typeof(string), typeof(TipFunctionLimitationScreen));

    public string WebsiteUrl
    {
        get => (string)GetValue(WebsiteUrlProperty);
        set => SetValue(WebsiteUrlProperty, value);
    }

    public event EventHandler OnClose;

    private void Close()
    {
        OnClose?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// WebsiteUrl takes precedence; only when it is empty is an offer URL requested for the
    /// DonationFunctioUpgrade dialog, and an empty result opens nothing. Close runs in every case.
    /// </summary>
    private void OnYesClick(object sender, RoutedEventArgs e)
    {
        if(!string.IsNullOrEmpty(WebsiteUrl))
            InternetHelper.OpenUrl(WebsiteUrl);
        else
        {
            var offerUrl = DiscountAndUrlHelper.GetOfferUrl(AppInformation, Dialog.DonationFunctioUpgrade);
            if (!string.IsNullOrEmpty(offerUrl))
                InternetHelper.OpenUrl(offerUrl);
        }
        Close();
    }

    private void OnNoClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
