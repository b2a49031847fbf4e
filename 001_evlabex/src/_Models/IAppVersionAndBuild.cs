/*
 * Declares a source that returns the app's version and build numbers as strings.
 */
namespace evlabex._Models
{
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();
        string GetBuildNumber();
    }
}
