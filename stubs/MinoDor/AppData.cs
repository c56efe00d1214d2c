// Stand-in for MinoDor's AppData namespace: the program imports it (using MinoDor.AppData) but uses
// nothing from it, so it holds only this placeholder that makes the namespace exist.
namespace MinoDor.AppData
{
    internal static class AppDataNamespace
    {
    }
}
