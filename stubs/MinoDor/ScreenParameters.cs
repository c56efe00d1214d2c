// Stand-in for MinoDor's screen parameters: what the trial and tip windows of
// MinoDorViewControls show. The window takes it as its DataContext; its screen binds to it.
using System.Windows;
using AbCommons.Models;
using AbLanguage;

namespace MinoDor.Model.TrialScreen
{
    public class TrialScreenParameter
    {
        public AppInformation AppInformation { get; set; }
        public Language Language { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; }
        /// <summary>Resource key of an introduction text shown above the features; optional.</summary>
        public string OptionalIntroductionKey { get; set; }
        public int DaysLeft { get; set; }
        public int MaxDays { get; set; }
        public double Price { get; set; }
        /// <summary>Opened by the buy button instead of the offer URL when set.</summary>
        public string WebsiteUrl { get; set; }
    }
}

namespace MinoDor.Model.TipScreen
{
    public class TipScreenParameter
    {
        public AppInformation AppInformation { get; set; }
        public Language Language { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; }
        public double Price { get; set; }
        /// <summary>Opened by the yes button instead of the offer URL when set.</summary>
        public string WebsiteUrl { get; set; }
        public string Feature1 { get; set; }
        public string Feature2 { get; set; }
        public string Feature3 { get; set; }
    }
}
