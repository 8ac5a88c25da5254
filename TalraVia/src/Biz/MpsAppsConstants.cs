/*
 * Holds the agent version string used when no installed agent version is recorded.
 */
namespace TalraVia.Biz
{
    public class MpsAppsConstants
    {
        public MpsAppsConstants() { }
        public static string latestVersion = "3.0.0.2";
    }

}
