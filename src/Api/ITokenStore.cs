namespace ObveMex.Core.Api;

/// <summary>Хранилище токена авторизации.</summary>
public interface ITokenStore
{
    /// <summary>
    /// Returns null when no token has been stored.
    /// </summary>
    string? Read();
    void Write(string token);
}
