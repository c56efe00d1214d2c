// Stand-in for the maker's AbRegistration library (licence check). It has no licence server and
// always refuses: the program stays in its trial.
namespace AbRegistration
{
    public static class AbRegistrationFacade
    {
        public static bool IsRegistered() => false;

        public static string GetUserEmail() => null;
    }
}
