/*
 * Maps JSON elements from the web API onto immutable records for micro-balance packages, history
 * cards, paged history and folders. Each record's static FromJson reads fields through JsonUtil
 * helpers, sometimes handing one key's value as the extra argument for another key. HistoryPage
 * builds its items through HistoryItem.FromJson, and HistoryItem derives its display title and
 * share link from stored fields.
 */
using System.Text.Json;

namespace ObveMex.Core.Api;

/// <summary>Micro-balance package from /api/packages.</summary>
public sealed record MicPackage(
    string Id,
    string Name,
    int PriceRub,
    int Mics,
    string? Badge,
    string Tagline)
{
    /// <summary>
    /// The id read is the extra argument for name, and the credits read is the extra argument for
    /// mics.
    /// </summary>
    public static MicPackage FromJson(JsonElement j) => new(
        Id: JsonUtil.S(j, "id"),
        Name: JsonUtil.S(j, "name", JsonUtil.S(j, "id")),
        PriceRub: JsonUtil.I(j, "price_rub"),
        Mics: JsonUtil.I(j, "mics", JsonUtil.I(j, "credits")),
        Badge: JsonUtil.SOrNull(j, "badge"),
        Tagline: JsonUtil.S(j, "tagline"));
}

/// <summary>History card. Title: strip "Диалог:" prefix, first 52 chars.</summary>
public sealed record HistoryItem(
    int Id,
    string TextPreview,
    int CharsSpent,
    string AudioPath,
    string Speaker,
    string SpeakerLabel,
    string Format,
    string CreatedAt,
    string? ShareToken,
    int? FolderId)
{
    /// <summary>History title exactly as web client does.</summary>
    public string Title
    {
        get
        {
            // Whitespace is collapsed before the prefix check, so leading spaces or newlines
            // cannot hide the prefix.
            var t = string.Join(' ', TextPreview.Split(new[] { ' ', '\t', '\r', '\n', '\u2028', '\u2029' }, StringSplitOptions.RemoveEmptyEntries));
            // Example: "Диалог:  Привет\nмир" becomes "Диалог: Привет мир", then "Привет мир".
            if (t.StartsWith("Диалог:", StringComparison.OrdinalIgnoreCase))
                t = t["Диалог:".Length..].Trim();
            // Longer titles are cut to 52 characters, trimmed at the end, then given an ellipsis,
            // so they have at most 53 characters.
            if (t.Length > 52) t = t[..52].TrimEnd() + "…";
            // A preview that was blank, or only the prefix, gets the fixed fallback label.
            return string.IsNullOrEmpty(t) ? "Озвучка" : t;
        }
    }

    /// <summary>Share URL (site/s/token) or null if no token.</summary>
    public string? ShareUrl(string siteBase)
        => string.IsNullOrEmpty(ShareToken) ? null : siteBase.TrimEnd('/') + "/s/" + ShareToken;

    public static HistoryItem FromJson(JsonElement j) => new(
        Id: JsonUtil.I(j, "id"),
        TextPreview: JsonUtil.S(j, "text_preview"),
        CharsSpent: JsonUtil.I(j, "chars_spent"),
        AudioPath: JsonUtil.S(j, "audio_path"),
        Speaker: JsonUtil.S(j, "speaker"),
        SpeakerLabel: JsonUtil.S(j, "speaker_label", JsonUtil.S(j, "speaker")),
        Format: JsonUtil.S(j, "format", "wav"),
        CreatedAt: JsonUtil.S(j, "created_at"),
        ShareToken: JsonUtil.SOrNull(j, "share_token"),
        FolderId: JsonUtil.IOrNull(j, "folder_id"));
}

/// <summary>История с пагинацией (ответ GET /api/history): items + page/pages/total.</summary>
public sealed record HistoryPage(
    IReadOnlyList<HistoryItem> Items,
    int Page,
    int Pages,
    int Total,
    int PerPage)
{
    /// <summary>
    /// Non-object entries in items are skipped rather than parsed; page and pages pass 1 as the
    /// extra argument, and per_page passes 15.
    /// </summary>
    public static HistoryPage FromJson(JsonElement j) => new(
        Items: JsonUtil.Arr(j, "items")
            .Where(e => e.ValueKind == JsonValueKind.Object)
            .Select(HistoryItem.FromJson).ToList(),
        Page: JsonUtil.I(j, "page", 1),
        Pages: JsonUtil.I(j, "pages", 1),
        Total: JsonUtil.I(j, "total"),
        PerPage: JsonUtil.I(j, "per_page", 15));
}

/// <summary>User folder: id, name, is_default, items_count.</summary>
public sealed record FolderModel(int Id, string Name, bool IsDefault, int ItemsCount)
{
    /// <summary>
    /// is_default is read as a boolean through JsonUtil.B.
    /// </summary>
    public static FolderModel FromJson(JsonElement j) => new(
        Id: JsonUtil.I(j, "id"),
        Name: JsonUtil.S(j, "name"),
        IsDefault: JsonUtil.B(j, "is_default"),
        ItemsCount: JsonUtil.I(j, "items_count"));
}
