/*
 * Offers a paid option with up to three features, an optional testimonial, and a tooltip that
 * names the app and its offer price. ToolTipText is built from a string resource each time it is
 * read. It is refreshed by raising PropertyChanged on Loaded, when AppInformation changes, and
 * when the attached Language raises LanguageChanged. Either button raises OnClose, and the Yes
 * button first opens WebsiteUrl or a donation offer URL.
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

public partial class TipScreen : UserControl, INotifyPropertyChanged
{
    public event EventHandler OnClose;
    private Language _language;
    
    public TipScreen()
    {
        InitializeComponent();
        ((FrameworkElement)Content).DataContext = this;
        // TryFindResource searches from the control's place in the element tree, so the text is
        // raised again once the control is loaded and its parents' resources can be reached.
        Loaded += TipScreen_OnLoaded;
    }
    
    private void TipScreen_OnLoaded(object sender, RoutedEventArgs e)
    {
        OnPropertyChanged(nameof(ToolTipText));
    }

    private void Instance_LanguageChanged(LanguageMeta newLanguage)
    {
        OnPropertyChanged(nameof(ToolTipText));
    }
    
    public Language Language {
        get => _language;
        // The previous Language is unhooked before the new one is hooked, so only the current
        // instance refreshes the tooltip.
        set {
            if(_language != null)
                _language.LanguageChanged -= Instance_LanguageChanged;
            _language = value; 
            if(_language != null)
                _language.LanguageChanged += Instance_LanguageChanged;
        }
    }

    public string ToolTipText
    {
        get
        {
            var text = TryFindResource("MinoDor.TipScreen.BuyWebsite") as string;
            // The resource text, AppInformation and a positive Price must all be present; if any
            // is missing the result is null, so a Price of 0 gives no tooltip.
            if (!string.IsNullOrEmpty(text) && AppInformation != null && Price > 0)
            {
                var nameAndYear = AppInformation.AppName;
                // With Year at zero or less only the app name is used; otherwise the name and year
                // are joined by a space.
                if (AppInformation.Year > 0)
                    nameAndYear = nameAndYear + " " + AppInformation.Year;
                // The Donation offer price is formatted as de-DE currency, so 4.99 appears as 4,99
                // € in every UI language.
                var price = DiscountAndUrlHelper.GetOfferPrice(Dialog.Donation, Price);
                //--Param 1 = AppName, Param2 = Preis
                return string.Format(text, nameAndYear, price.ToString("C", new CultureInfo("de-DE")));
            }
            return null;
        }
    }

    public static readonly DependencyProperty SizeToContentProperty = DependencyProperty.Register("SizeToContent", typeof(bool), typeof(TipScreen), new PropertyMetadata(SizeToContentChangedCallback));

    public bool SizeToContent
    {
        get => (bool)GetValue(SizeToContentProperty);
        set => SetValue(SizeToContentProperty, value);
    }

    private static void SizeToContentChangedCallback(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
    }

    public static readonly DependencyProperty PriceProperty = DependencyProperty.Register("Price", typeof(double), typeof(TipScreen));

    public double Price
    {
        get => (double)GetValue(PriceProperty);
        set => SetValue(PriceProperty, value);
    }
    
    public static readonly DependencyProperty WebsiteUrlProperty = DependencyProperty.Register("WebsiteUrl", typeof(string), typeof(TipScreen));

    public string WebsiteUrl
    {
        get => (string)GetValue(WebsiteUrlProperty);
        set => SetValue(WebsiteUrlProperty, value);
    }
    
    public static readonly DependencyProperty AppInformationProperty = DependencyProperty.Register("AppInformation", typeof(AppInformation), typeof(TipScreen), new PropertyMetadata(AppInformationPropertyChanged));

    /// <summary>
    /// ToolTipText reads AppInformation, but WPF cannot track that dependency, so it is raised here
    /// together with AppInformation itself.
    /// </summary>
    private static void AppInformationPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
        if (dependencyObject is TipScreen tipScreen)
        {
            tipScreen.OnPropertyChanged(nameof(tipScreen.ToolTipText));
            tipScreen.OnPropertyChanged(nameof(tipScreen.AppInformation));
        }
    }
    
    public AppInformation AppInformation
    {
        get => (AppInformation)GetValue(AppInformationProperty);
        set => SetValue(AppInformationProperty, value);
    }

    public static readonly DependencyProperty Feature1Property = DependencyProperty.Register("Feature1", typeof(string), typeof(TipScreen));

    public string Feature1
    {
        get => (string)GetValue(Feature1Property);
        set => SetValue(Feature1Property, value);
    }

    public static readonly DependencyProperty Feature2Property = DependencyProperty.Register("Feature2", typeof(string), typeof(TipScreen));

    public string Feature2
    {
        get => (string)GetValue(Feature2Property);
        set => SetValue(Feature2Property, value);
    }

    public static readonly DependencyProperty Feature3Property = DependencyProperty.Register("Feature3", typeof(string), typeof(TipScreen));

    public string Feature3
    {
        get => (string)GetValue(Feature3Property);
        set => SetValue(Feature3Property, value);
    }

    public static readonly DependencyProperty ShowTestimonialProperty =
        DependencyProperty.Register(nameof(ShowTestimonial), typeof(bool), typeof(TipScreen), new PropertyMetadata(false));

    public bool ShowTestimonial
    {
        get => (bool)GetValue(ShowTestimonialProperty);
        set => SetValue(ShowTestimonialProperty, value);
    }

    private void Close()
    {
        OnClose?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// WebsiteUrl wins over the offer URL for the Donation dialog, an empty offer URL opens
    /// nothing, and Close runs in every case.
    /// </summary>
    private void OnYesClick(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(WebsiteUrl))
            InternetHelper.OpenUrl(WebsiteUrl);
        else
        {
            var offerUrl = DiscountAndUrlHelper.GetOfferUrl(AppInformation, Dialog.Donation);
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
