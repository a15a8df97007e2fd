/*
 * Builds a user-facing error from a failed HTTP response. FromBody prefers the backend's own
 * message from the JSON body, then the caller's fallback, then a fixed Russian text for the status
 * code. Extract parses the body, and FlattenDetail turns a "detail" value of any JSON shape into
 * one display line.
 */
using System.Text.Json;

namespace ObveMex.Core.Api;

/// <summary>Ошибка API с расшифровкой по HTTP-статусу (для toast в клиенте).</summary>
public sealed class ApiException : Exception
{
    public ApiException(string message, int? statusCode = null) : base(message) => StatusCode = statusCode;

    public int? StatusCode { get; }

    /// <summary>Разбирает тело ответа: сообщение бэкенда (detail / message) или понятная расшифровка статуса.</summary>
    public static ApiException FromBody(string body, int statusCode, string? fallback = null)
        => new ApiException(Extract(body) ?? fallback ?? StatusFallback(statusCode), statusCode);

    /// <summary>
    /// Example: 502 matches the "&gt;= 500" arm, while 400 or 418 fall through to the default text.
    /// </summary>
    private static string StatusFallback(int status)
        => status switch
        {
            401 => "Войдите в аккаунт",
            403 => "Недостаточно прав или лимит исчерпан",
            404 => "Не найдено",
            429 => "Слишком много запросов. Подождите немного.",
            >= 500 => "Сервер временно недоступен",
            _ => "Ошибка запроса",
        };

    private static string? Extract(string? body)
    {
        if (string.IsNullOrWhiteSpace(body)) return null;
        // A non-JSON body shorter than 180 characters is returned trimmed; a longer one yields
        // null.
        try
        {
            using var doc = JsonDocument.Parse(body);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;
            // "detail" wins over "message" whenever both exist, and a "message" that isn't a
            // string yields null.
            if (root.TryGetProperty("detail", out var detail))
                return FlattenDetail(detail);
            if (root.TryGetProperty("message", out var msg) && msg.ValueKind == JsonValueKind.String)
                return msg.GetString();
        }
        catch (JsonException)
        {
            // HTML / текст вместо JSON: короткую строку показываем в toast, простыню — нет.
            if (body.Length < 180) return body.Trim();
        }
        return null;
    }

    private static string FlattenDetail(JsonElement detail)
    {
        if (detail.ValueKind == JsonValueKind.String) return detail.GetString() ?? "Ошибка";
        if (detail.ValueKind == JsonValueKind.Array)
        {
            var parts = new List<string>();
            foreach (var d in detail.EnumerateArray())
            {
                if (d.ValueKind == JsonValueKind.String) parts.Add(d.GetString() ?? "");
                else if (d.ValueKind == JsonValueKind.Object && d.TryGetProperty("msg", out var m))
                    parts.Add(m.GetString() ?? d.ToString());
            }
            // Blank entries are dropped, so [" ", "bad"] gives "bad"; if nothing remains, the raw
            // JSON text of detail is returned below.
            var joined = string.Join(" ", parts.Where(s => !string.IsNullOrWhiteSpace(s)));
            if (!string.IsNullOrWhiteSpace(joined)) return joined;
        }
        return detail.ToString();
    }
}
