/*
 * Holds one shared instance of each window command as a static read-only field, so every user of
 * these fields works with the same command objects.
 */
using MinoDor.ViewModel.Commands;
using FindMyFiles.ViewModel.Commands;

namespace FindMyFiles.Helper
{
    public static class CommandHelper
    {
        public static readonly CloseApplicationCommand CloseApplication = new CloseApplicationCommand();
        public static readonly ShowApplicationCommand ShowApplication = new ShowApplicationCommand();
        public static readonly MinimizeApplicationCommand MinimizeApplication = new MinimizeApplicationCommand();
        public static readonly ToggleApplicationSizeCommand ToggleApplication = new ToggleApplicationSizeCommand();
    }
}
