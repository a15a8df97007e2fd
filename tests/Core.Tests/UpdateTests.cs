/*
 * Runs the update check and download against the local backend from UpdateServer, serving a random
 * 200 000-byte installer as version 1.0.8. StubBackend starts it once for the class and writes its
 * address into OBVEMEX_BASE_URL, which ApiClient reads through AppConfig. The tests cover a newer
 * version found, a version that is not newer, a checksum mismatch and a wrong base path.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using ObveMex.Core.Api;
using ObveMex.Core.Update;

namespace ObveMex.Core.Tests;

/// <summary>Starts the stand-in backend of stubs/ on a free loopback port with a made-up installer.</summary>
public sealed class StubBackend : IAsyncLifetime
{
    /// <summary>
    /// A fresh temporary folder keeps the installer apart from other runs.
    /// </summary>
    public string Installer { get; } = Path.Combine(Directory.CreateTempSubdirectory().FullName, "ObveMexSetup-1.0.8.exe");
    public string BaseUrl { get; private set; } = "";
    private WebApplication? _app;

    public async Task InitializeAsync()
    {
        // The size here is what the manifest check expects for Size.
        await File.WriteAllBytesAsync(Installer, RandomNumberGenerator.GetBytes(200_000));
        // Port 0 lets the system pick a free port.
        _app = UpdateServer.Build(["--urls", "http://127.0.0.1:0", "--installer", Installer,
            "--version", "1.0.8", "--notes", "Исправления"]);
        await _app.StartAsync();
        // Only one url was given, so the single bound address is the real port.
        BaseUrl = _app.Urls.Single();
    }

    public async Task DisposeAsync() => await _app!.DisposeAsync();
}

public class UpdateTests : IClassFixture<StubBackend>
{
    private readonly StubBackend _server;
    private readonly ApiClient _api = new(new MemoryTokenStore());
    private readonly UpdateService _updates = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts from this address even after
    /// one changes it.
    /// </summary>
    public UpdateTests(StubBackend server)
    {
        _server = server;
        Environment.SetEnvironmentVariable("OBVEMEX_BASE_URL", server.BaseUrl);
    }

    private sealed class Recorder : IProgress<double>
    {
        public List<double> Values { get; } = [];
        public void Report(double value) => Values.Add(value);
    }

    [Fact]
    public async Task Newer_version_is_found_downloaded_and_verified()
    {
        var manifest = await _updates.CheckAsync(_api, "1.0.7");
        Assert.NotNull(manifest);
        Assert.Equal(("1.0.8", "Исправления", 200_000L), (manifest.Version, manifest.Notes, manifest.Size));

        var progress = new Recorder();
        var path = await _updates.DownloadAsync(manifest, progress);
        var expected = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(_server.Installer)));
        Assert.True(UpdateService.VerifySha256(path, expected));
        // The last report must be 1, full progress, and the values must never go down, since
        // sorting must leave them unchanged.
        Assert.Equal(1, progress.Values[^1]);
        Assert.Equal(progress.Values.Order(), progress.Values);
    }

    [Fact]
    public async Task Manifest_not_newer_than_the_current_version_gives_null()
        => Assert.Null(await _updates.CheckAsync(_api, "1.0.8"));

    [Fact]
    public async Task Checksum_mismatch_throws_and_deletes_the_download()
    {
        // The real manifest gets a different 64-digit checksum, so verifying the downloaded file
        // has to fail.
        var manifest = (await _api.DesktopUpdateCheckAsync("1.0.7"))! with { Sha256 = new string('0', 64) };
        var e = await Assert.ThrowsAsync<InvalidOperationException>(() => _updates.DownloadAsync(manifest));
        Assert.Equal("Контрольная сумма обновления не совпала. Попробуйте ещё раз.", e.Message);
        // The failed download must not remain in the updates folder under LocalApplicationData.
        Assert.False(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ObveMex", "updates", Path.GetFileName(_server.Installer))));
    }

    [Fact]
    public async Task Wrong_base_path_gives_a_not_found_api_error()
    {
        // The trailing slash is trimmed, so the check requests /nope/api/desktop/update, which has
        // no route; the 404 turns into the "Не найдено" status text.
        Environment.SetEnvironmentVariable("OBVEMEX_BASE_URL", _server.BaseUrl + "/nope/");
        var e = await Assert.ThrowsAsync<ApiException>(() => _updates.CheckAsync(_api, "1.0.7"));
        Assert.Equal((404, "Не найдено"), (e.StatusCode, e.Message));
    }
}
