// Stand-in for the licence server the app's licence check asks: it never grants a licence.
namespace LicenceService
{
    public static class LicenceChecker
    {
        public static bool Check(string packageName, string deviceId)
        {
            return false;
        }
    }
}
