/*
 * Hosts a TrialRunningScreen for a TrialScreenParameter and can point its AdditionalText at a
 * resource key. It closes on the screen's OnClose and sizes itself to the screen after it loads.
 */
using System;
using System.Windows;
using AbCommons.Helper;
using AbCommons.Models;
using MinoDor.Model.TrialScreen;

namespace MinoDor.View.Controls.TrialScreen;

public partial class TrialRunningScreenWindow : Window
{
    /// <summary>
    /// These feature strings are registered on the window itself and default to null.
    /// </summary>
    public static readonly DependencyProperty Feature1Property =
        DependencyProperty.Register("Feature1", typeof(string), typeof(TrialRunningScreenWindow));

    public static readonly DependencyProperty Feature2Property =
        DependencyProperty.Register("Feature2", typeof(string), typeof(TrialRunningScreenWindow));

    public static readonly DependencyProperty Feature3Property =
        DependencyProperty.Register("Feature3", typeof(string), typeof(TrialRunningScreenWindow));

    public TrialRunningScreenWindow(TrialScreenParameter parameter)
    {
        Width = int.MaxValue;
        Height = int.MaxValue;
        DataContext = parameter;
        // The parameter becomes DataContext before the XAML loads. The named screen exists only
        // after InitializeComponent, so it is configured afterwards.
        InitializeComponent();
        if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // With a key present, AdditionalText becomes a dynamic resource reference to it and
        // follows later changes of that resource. An empty key keeps the screen's own default.
        if (!string.IsNullOrEmpty(parameter?.OptionalIntroductionKey))
            TrialRunningScreen.SetResourceReference(Controls.TrialScreen.TrialRunningScreen.AdditionalTextProperty,parameter.OptionalIntroductionKey);
        TrialRunningScreen.Language = parameter?.Language;
    }

    private void TrialRunningScreen_OnOnClose(object sender, EventArgs e)
    {
        Close();
    }

    private void TrialRunningScreen_OnLoaded(object sender, RoutedEventArgs e)
    {
        WindowHelper.ResizeToContent(this, TrialRunningScreen,false);
    }
}
