using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using ObveMex.Core.Update;

namespace ObveMex.Core.Api;

/// <summary>Клиент бэкенда: адрес и секрет приложения из AppConfig, токен входа из ITokenStore.</summary>
public sealed class ApiClient
{
    private static readonly HttpClient Http = new();
    private readonly ITokenStore _tokens;

    public ApiClient(ITokenStore tokens) => _tokens = tokens;

    /// <summary>
    /// Asks for the installer manifest of this platform; an empty answer gives null, an error status
    /// throws <see cref="ApiException"/>.
    /// </summary>
    public async Task<DesktopManifest?> DesktopUpdateCheckAsync(string currentVersion, CancellationToken ct = default)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, AppConfig.BaseUrl
            + $"/api/desktop/update?platform={AppConfig.Platform}&version={Uri.EscapeDataString(currentVersion)}");
        req.Headers.Add("X-App-Secret", AppConfig.AppSecret);
        if (_tokens.Read() is { } token)
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using var res = await Http.SendAsync(req, ct);
        var body = await res.Content.ReadAsStringAsync(ct);
        if (!res.IsSuccessStatusCode) throw ApiException.FromBody(body, (int)res.StatusCode);
        if (string.IsNullOrWhiteSpace(body)) return null;
        using var doc = JsonDocument.Parse(body);
        return DesktopManifest.FromJson(doc.RootElement);
    }
}
