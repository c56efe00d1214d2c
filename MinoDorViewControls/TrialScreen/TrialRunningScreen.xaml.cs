/*
 * Shows a running trial with the days left, the maximum days, up to three features, an optional
 * testimonial and an introduction text. IntroductionText prefers AdditionalText over an
 * application-level resource, and IntroductionTextVisibility becomes Collapsed when that text is
 * blank. Both are computed when read, so PropertyChanged is raised for them when AdditionalText
 * changes or when the attached Language raises LanguageChanged. Either button raises OnClose, and
 * the Yes button first opens WebsiteUrl or a trial offer URL.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using AbCommons.Helper;
using AbCommons.Models;
using MinoDor.Helper;
using MinoDor.Model.Pricing.Remote.Enums;
using AbLanguage;
using AbLanguage.Model;

namespace MinoDor.View.Controls.TrialScreen;

public partial class TrialRunningScreen : UserControl, INotifyPropertyChanged
{
    private Language _language;

    public TrialRunningScreen()
    {
        InitializeComponent();
        ((FrameworkElement)Content).DataContext = this;
    }

    /// <summary>
    /// The fallback resource can differ per language, so both derived properties are raised for
    /// bindings to read them again.
    /// </summary>
    private void Instance_LanguageChanged(LanguageMeta newLanguage)
    {
        OnPropertyChanged(nameof(IntroductionTextVisibility));
        OnPropertyChanged(nameof(IntroductionText));
    }

    public Language Language
    {
        get => _language;
        set
        {
            // The previous Language is unhooked before the new one is hooked, so a replaced
            // instance no longer triggers refreshes.
            if (_language != null)
                _language.LanguageChanged -= Instance_LanguageChanged;
            _language = value;
            if (_language != null)
                _language.LanguageChanged += Instance_LanguageChanged;
        }
    }

    public Visibility IntroductionTextVisibility
    {
        get
        {
            // IntroductionText never returns null, so Trim always has a string; text of only
            // spaces, such as "   ", counts as blank and gives Collapsed.
            if (string.IsNullOrEmpty(IntroductionText.Trim()))
                return Visibility.Collapsed;
            return Visibility.Visible;
        }
    }
    
    public string IntroductionText
    {
        get
        {
            // The lookup goes through Application.Current rather than this control, so only
            // application-level resources are searched; with no current application the resource
            // is null.
            var resource = Application.Current?.TryFindResource("MinoDor.TrialRunningScreen.AdditionalText") as string;
            // A non-empty AdditionalText wins even when it is only whitespace, which hides the
            // resource fallback and collapses the text. With neither value the result is an empty
            // string.
            if (!string.IsNullOrEmpty(AdditionalText))
                return AdditionalText;
            if (!string.IsNullOrEmpty(resource))
                return resource;
            return String.Empty;
        }
    }
    
    /// <summary>
    /// The default is an empty string. The callback runs on every change, including changes that
    /// come through a resource reference set by the hosting window.
    /// </summary>
    public static readonly DependencyProperty AdditionalTextProperty = DependencyProperty.Register("AdditionalText", typeof(string), typeof(TrialRunningScreen), new PropertyMetadata(String.Empty, AdditionalTextChangedCallback));

    private static void AdditionalTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var screen = d as TrialRunningScreen;
        screen.OnPropertyChanged(nameof(IntroductionTextVisibility));
        screen.OnPropertyChanged(nameof(IntroductionText));
    }
    
    public string AdditionalText
    {
        get => (string)GetValue(AdditionalTextProperty);
        set => SetValue(AdditionalTextProperty, value);
    }

    public static readonly DependencyProperty HasTestimonialProperty = DependencyProperty.Register("HasTestimonial", typeof(bool), typeof(TrialRunningScreen), new PropertyMetadata(false));

    public bool HasTestimonial
    {
        get => (bool)GetValue(HasTestimonialProperty);
        set => SetValue(HasTestimonialProperty, value);
    }
    
    /// <summary>
    /// This class only stores the two day counts for bindings; both default to 0.
    /// </summary>
    public static readonly DependencyProperty DaysLeftProperty = DependencyProperty.Register("DaysLeft", typeof(int), typeof(TrialRunningScreen));

    public int DaysLeft
    {
        get => (int)GetValue(DaysLeftProperty);
        set => SetValue(DaysLeftProperty, value);
    }

    public static readonly DependencyProperty MaxDaysProperty = DependencyProperty.Register("MaxDays", typeof(int), typeof(TrialRunningScreen));

    public int MaxDays
    {
        get => (int)GetValue(MaxDaysProperty);
        set => SetValue(MaxDaysProperty, value);
    }

    public static readonly DependencyProperty PriceProperty = DependencyProperty.Register("Price", typeof(double), typeof(TrialRunningScreen));

    public double Price
    {
        get => (double)GetValue(PriceProperty);
        set => SetValue(PriceProperty, value);
    }

    public static readonly DependencyProperty AppInformationProperty = DependencyProperty.Register("AppInformation", typeof(AppInformation), typeof(TrialRunningScreen));
    
    public AppInformation AppInformation
    {
        get => (AppInformation)GetValue(AppInformationProperty);
        set => SetValue(AppInformationProperty, value);
    }

    public static readonly DependencyProperty WebsiteUrlProperty = DependencyProperty.Register("WebsiteUrl", typeof(string), typeof(TrialRunningScreen));

    public string WebsiteUrl
    {
        get => (string)GetValue(WebsiteUrlProperty);
        set => SetValue(WebsiteUrlProperty, value);
    }

    public static readonly DependencyProperty Feature1Property = DependencyProperty.Register("Feature1", typeof(string), typeof(TrialRunningScreen));

    public string Feature1
    {
        get => (string)GetValue(Feature1Property);
        set => SetValue(Feature1Property, value);
    }

    public static readonly DependencyProperty Feature2Property = DependencyProperty.Register("Feature2", typeof(string), typeof(TrialRunningScreen));

    public string Feature2
    {
        get => (string)GetValue(Feature2Property);
        set => SetValue(Feature2Property, value);
    }

    public static readonly DependencyProperty Feature3Property = DependencyProperty.Register("Feature3", typeof(string), typeof(TrialRunningScreen));

    public string Feature3
    {
        get => (string)GetValue(Feature3Property);
        set => SetValue(Feature3Property, value);
    }

    public event EventHandler OnClose;

    private void Close()
    {
        OnClose?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// WebsiteUrl takes precedence; otherwise an offer URL for the TrialWithin dialog opens if it
    /// is non-empty. The screen closes either way.
    /// </summary>
    private void OnYesClick(object sender, RoutedEventArgs e)
    {
        if(!string.IsNullOrEmpty(WebsiteUrl))
            InternetHelper.OpenUrl(WebsiteUrl);
        else
        {
            var offerUrl = DiscountAndUrlHelper.GetOfferUrl(AppInformation, Dialog.TrialWithin);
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
