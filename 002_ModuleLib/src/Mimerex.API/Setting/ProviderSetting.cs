using Mimerex.API.Context;

namespace Mimerex.API.Setting;

/// <summary>
/// Providers the API works through, set by the program that uses the library
/// </summary>
public static class ProviderSetting
{
    public static IApplicationContextProvider ApplicationContextProvider { get; set; }
    public static IDbConnectionProvider ConnectionProvider { get; set; }
    public static IBackgroundJobClientProvider BackgroundJobClientProvider { get; set; }
}
