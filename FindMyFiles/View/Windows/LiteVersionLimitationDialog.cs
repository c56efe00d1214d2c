/*
 * The notice shown when the lite version reaches one of its limits: the tip screen window of
 * MinoDorViewControls with this program's information.
 */
using System.Windows;
using MinoDor.Model.TipScreen;
using MinoDor.View.Controls.TipScreen;

namespace FindMyFiles.View.Windows
{
    public class LiteVersionLimitationDialog : TipFunctionLimitationWindow
    {
        public LiteVersionLimitationDialog() : base(new TipScreenParameter
        {
            AppInformation = App.AppInformation,
            Language = App.Language,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            WebsiteUrl = App.AppInformation.WebsiteUrl
        })
        {
        }
    }
}
