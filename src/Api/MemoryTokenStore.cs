namespace ObveMex.Core.Api;

/// <summary>Токен только в памяти процесса (логин на каждый запуск). Для постоянного входа — своё хранилище через ITokenStore.</summary>
public sealed class MemoryTokenStore : ITokenStore
{
    private string? _token;

    public string? Read() => _token;
    /// <summary>
    /// An empty string is stored as null, so Read never returns "".
    /// </summary>
    public void Write(string? token) => _token = string.IsNullOrEmpty(token) ? null : token;
}
