namespace evlabex.Services
{
    /// <summary>
    /// Closes the app; each platform head implements it and registers it with DependencyService.
    /// </summary>
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
