/*
 * Hosts a TipFunctionLimitationScreen for a TipScreenParameter, closes when the screen raises
 * OnClose, and sizes itself to the screen after it loads.
 */
using System;
using System.Windows;
using AbCommons.Helper;
using AbCommons.Models;
using MinoDor.Model.TipScreen;

namespace MinoDor.View.Controls.TipScreen;

public partial class TipFunctionLimitationWindow : Window
{
    public TipFunctionLimitationWindow(TipScreenParameter parameter)
    {
        Width = int.MaxValue;
        Height = int.MaxValue;
        DataContext = parameter;
        // The named screen exists only after this call, so Language is assigned afterwards.
        InitializeComponent();
        if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        TipFunctionLimitationScreen.Language = parameter?.Language;
    }

    private void TipFunctionLimitationScreen_OnOnClose(object sender, EventArgs e)
    {
        Close();
    }

    private void TipFunctionLimitationScreen_OnLoaded(object sender, RoutedEventArgs e)
    {
        WindowHelper.ResizeToContent(this, TipFunctionLimitationScreen,false);
    }
}
