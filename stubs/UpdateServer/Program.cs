// Stand-in for the backend, which cannot be had here. It serves only the two requests that the
// library makes, the desktop update check and the installer download, for one installer file:
//   dotnet run --project stubs/UpdateServer -- --urls http://127.0.0.1:5077 --installer <file> --version 1.0.8 --notes "..."
using System.Security.Cryptography;

UpdateServer.Build(args).Run();

/// <summary>The stand-in backend, built from its command line.</summary>
public static class UpdateServer
{
    /// <summary>
    /// GET /api/desktop/update answers the manifest of the --installer file: the --version and
    /// --notes it was started with, the file's SHA-256 and size, and a url of its download route on
    /// the host the request came to; GET /download/{name} serves the file.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        string Setting(string key) => app.Configuration[key] ?? throw new ArgumentException($"--{key} is required");
        var installer = Path.GetFullPath(Setting("installer"));
        var version = Setting("version");

        app.MapGet("/api/desktop/update", (HttpRequest req) =>
        {
            using var file = File.OpenRead(installer);
            return Results.Json(new
            {
                version,
                notes = app.Configuration["notes"] ?? "",
                sha256 = Convert.ToHexStringLower(SHA256.HashData(file)),
                size = file.Length,
                url = $"{req.Scheme}://{req.Host}/download/{Uri.EscapeDataString(Path.GetFileName(installer))}",
            });
        });
        app.MapGet("/download/{name}", () => Results.File(installer, "application/octet-stream"));
        return app;
    }
}
