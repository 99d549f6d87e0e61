namespace Selrodex.UnifiedClient.Utility.AppEnvironment;

/// <summary>The back-end environments the app can be switched between.</summary>
public static class AppEnvironmentHelper
{
    public enum AppEnvironment
    {
        Unknown,
        Development,
        Test,
        ProductionPublic,
        ProductionGov,
        Dev = Development,
        Demo = Test,
        Prod = ProductionPublic,
        Gov = ProductionGov
    }

    /// <summary>Parses a stored environment name; an empty or unknown name gives <see cref="AppEnvironment.Unknown"/>.</summary>
    public static AppEnvironment ParseToAppEnvironment(string? value)
    {
        return Enum.TryParse<AppEnvironment>(value, ignoreCase: true, out var appEnvironment) && Enum.IsDefined(appEnvironment)
            ? appEnvironment
            : AppEnvironment.Unknown;
    }

    /// <summary>The short name of the environment, as used in the names of its settings files.</summary>
    public static string GetEnvironmentString(AppEnvironment appEnvironment)
    {
        return appEnvironment switch
        {
            AppEnvironment.Development => "dev",
            AppEnvironment.Test => "demo",
            AppEnvironment.ProductionPublic => "prod",
            AppEnvironment.ProductionGov => "gov",
            _ => string.Empty
        };
    }
}
