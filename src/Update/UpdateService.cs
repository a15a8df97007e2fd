/*
 * Checks for and downloads desktop installer updates. FromJson parses a manifest, and CheckAsync
 * keeps it only when its version is newer than the running one. DownloadAsync then streams the
 * installer into a per-user updates folder and reports progress. Finally, VerifySha256 compares
 * the file's hash with the manifest and the file is deleted on a mismatch.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using ObveMex.Core.Api;

namespace ObveMex.Core.Update;

public sealed record DesktopManifest(
    string Version,
    string MinOs,
    bool Mandatory,
    string Notes,
    string Url,
    string Sha256,
    long Size,
    string Arch,
    string? Feed)
{
    public static DesktopManifest? FromJson(System.Text.Json.JsonElement j)
    {
        var version = JsonUtil.S(j, "version");
        // A manifest without a version is rejected as null. The min_os and arch fields get
        // explicit fallback values when absent.
        if (string.IsNullOrWhiteSpace(version)) return null;
        return new DesktopManifest(
            version,
            JsonUtil.S(j, "min_os", "10.0.17763"),
            JsonUtil.B(j, "mandatory"),
            JsonUtil.S(j, "notes"),
            JsonUtil.S(j, "url"),
            JsonUtil.S(j, "sha256"),
            JsonUtil.I(j, "size"),
            JsonUtil.S(j, "arch", "x64"),
            JsonUtil.SOrNull(j, "feed"));
    }

    public bool IsNewerThan(string current)
    {
        // An unparsable current version counts as 0.0.0, so any parsable manifest version beats
        // it. An unparsable manifest version is never newer.
        if (!System.Version.TryParse(Normalize(current), out var c)) c = new System.Version(0, 0, 0);
        if (!System.Version.TryParse(Normalize(Version), out var b)) return false;
        return b > c;
    }

    private static string Normalize(string v)
    {
        // Drops any suffix after '-', pads to at least three parts and keeps at most four. For
        // example, "1.2-beta" becomes "1.2.0".
        var p = (v ?? "0").Split('-')[0].Split('.');
        while (p.Length < 3) p = [..p, "0"];
        return string.Join('.', p.Take(4));
    }
}

public sealed class UpdateService
{
    public async Task<DesktopManifest?> CheckAsync(ApiClient api, string currentVersion,
        CancellationToken ct = default)
    {
        var m = await api.DesktopUpdateCheckAsync(currentVersion, ct);
        return m is not null && m.IsNewerThan(currentVersion) ? m : null;
    }

    public async Task<string> DownloadAsync(DesktopManifest manifest,
        IProgress<double>? progress = null, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(manifest.Url))
            throw new InvalidOperationException("В манифесте нет ссылки на установщик.");
        if (string.IsNullOrWhiteSpace(manifest.Sha256))
            throw new InvalidOperationException("В манифесте нет контрольной суммы установщика.");

        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ObveMex", "updates");
        Directory.CreateDirectory(dir);
        var dest = Path.Combine(dir, Path.GetFileName(new Uri(manifest.Url).AbsolutePath));
        if (string.IsNullOrEmpty(Path.GetExtension(dest))) dest += ".exe";

        using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(15) };
        using var res = await http.GetAsync(manifest.Url, HttpCompletionOption.ResponseHeadersRead, ct);
        res.EnsureSuccessStatusCode();
        // Without a Content-Length header, the manifest size is used. When both are unknown, total
        // stays 0 and no intermediate progress is reported.
        var total = res.Content.Headers.ContentLength ?? Math.Max(manifest.Size, 0);
        await using var input = await res.Content.ReadAsStreamAsync(ct);
        await using var output = File.Create(dest);
        var buf = new byte[64 * 1024];
        long read = 0;
        for (int n; (n = await input.ReadAsync(buf, ct)) > 0;)
        {
            await output.WriteAsync(buf.AsMemory(0, n), ct);
            read += n;
            if (total > 0) progress?.Report(Math.Min(1, (double)read / total));
        }

        // The output stream is closed before hashing so the file is complete on disk and can be
        // reopened for reading.
        output.Dispose();
        if (!VerifySha256(dest, manifest.Sha256))
        {
            File.Delete(dest);
            throw new InvalidOperationException("Контрольная сумма обновления не совпала. Попробуйте ещё раз.");
        }
        progress?.Report(1);
        return dest;
    }

    public static bool VerifySha256(string path, string expected)
    {
        using var fs = File.OpenRead(path);
        var hash = Convert.ToHexString(SHA256.HashData(fs));
        // The comparison ignores hex letter case and surrounding whitespace in the expected value.
        return hash.Equals(expected.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
