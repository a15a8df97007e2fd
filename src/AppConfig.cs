/*
 * Holds application-wide constants. It also resolves the service base URL and app secret, where a
 * non-blank environment variable overrides the built-in default.
 */
namespace ObveMex.Core;

public static class AppConfig
{
    public const string DefaultBaseUrl = "https://speech-app.example";
    public const string DefaultAppSecret = "YOUR_APP_SECRET";
    public const string AppVersion = "1.0.7";
    public const string Platform = "windows";

    public const int MaxChars = 1000;
    public const int ProAiMaxChars = 1500;
    public const int MaxReplicaLines = 4;

    public static string BaseUrl => FirstNonEmpty(
        Environment.GetEnvironmentVariable("OBVEMEX_BASE_URL"), DefaultBaseUrl);

    public static string AppSecret => FirstNonEmpty(
        Environment.GetEnvironmentVariable("OBVEMEX_APP_SECRET"), DefaultAppSecret);

    private static string FirstNonEmpty(string? a, string b)
        => !string.IsNullOrWhiteSpace(a) ? a.Trim().TrimEnd('/') : b;

    public static readonly int[] PauseMs = [300, 550, 1000, 1500];
    public static readonly double[] Speeds = [0.8, 0.9, 1.0, 1.1, 1.25, 1.5];
}
