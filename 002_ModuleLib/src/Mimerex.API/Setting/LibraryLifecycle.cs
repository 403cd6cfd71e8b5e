namespace Mimerex.API.Setting;

/// <summary>
/// Start and end of the library: its state is the providers in ProviderSetting
/// </summary>
public static class LibraryLifecycle
{
    /// <summary>
    /// Starts the library with no providers
    /// </summary>
    public static void Init()
    {
        DisposeLibrary();
    }

    /// <summary>
    /// Releases the providers
    /// </summary>
    public static void DisposeLibrary()
    {
        ProviderSetting.ApplicationContextProvider = null;
        ProviderSetting.ConnectionProvider = null;
        ProviderSetting.BackgroundJobClientProvider = null;
    }
}
