// The library's example: the update check and download, as the desktop program does them.
using ObveMex.Core;
using ObveMex.Core.Api;
using ObveMex.Core.Update;

var api = new ApiClient(new MemoryTokenStore());
var updates = new UpdateService();
try
{
    var manifest = await updates.CheckAsync(api, AppConfig.AppVersion);
    if (manifest is null)
    {
        Console.WriteLine($"Обновлений нет: версия {AppConfig.AppVersion} последняя.");
        return 0;
    }
    Console.WriteLine($"Доступна версия {manifest.Version}: {manifest.Notes}");
    var path = await updates.DownloadAsync(manifest, new ConsoleProgress());
    Console.WriteLine();
    Console.WriteLine($"Установщик сохранён: {path}");
    return 0;
}
catch (Exception e) when (e is ApiException or InvalidOperationException)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}

/// <summary>Prints the download's progress on one line, as it is reported.</summary>
sealed class ConsoleProgress : IProgress<double>
{
    public void Report(double value) => Console.Write($"\rЗагрузка: {value:P0}");
}
