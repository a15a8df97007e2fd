/*
 * Immutable records for API data: transaction history items and pages, the last payment's status,
 * dialogue replica lines and a voices catalog. The FromJson factories map snake_case keys of a
 * JsonElement onto positional record fields through JsonUtil helpers, and TransactionPage builds
 * its items by calling TransactionItem.FromJson for each array entry. ReplicaLine and
 * VoicesCatalog have no parser here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace ObveMex.Core.Api;

/// <summary>Элемент истории транзакций.</summary>
public sealed record TransactionItem(
    int Id,
    string TariffName,
    double Amount,
    int CharsAdded,
    int MicsAdded,
    string Status,
    string CreatedAt)
{
    /// <summary>
    /// Each field comes from its snake_case key; tariff_name and status are read with an extra
    /// argument, "—" and "pending" respectively.
    /// </summary>
    public static TransactionItem FromJson(JsonElement j) => new(
        JsonUtil.I(j, "id"),
        JsonUtil.S(j, "tariff_name", "—"),
        JsonUtil.D(j, "amount"),
        JsonUtil.I(j, "chars_added"),
        JsonUtil.I(j, "mics_added"),
        JsonUtil.S(j, "status", "pending"),
        JsonUtil.S(j, "created_at"));
}

/// <summary>Страница истории транзакций.</summary>
public sealed record TransactionPage(
    IReadOnlyList<TransactionItem> Items,
    int Page,
    int Pages,
    int Total,
    int PerPage)
{
    /// <summary>
    /// Array entries that are not JSON objects are skipped before mapping. ToList gives the record
    /// a finished list rather than a lazy query.
    /// </summary>
    public static TransactionPage FromJson(JsonElement j) => new(
        JsonUtil.Arr(j, "transactions").Where(e => e.ValueKind == JsonValueKind.Object)
            .Select(TransactionItem.FromJson).ToList(),
        JsonUtil.I(j, "page", 1),
        JsonUtil.I(j, "pages", 1),
        JsonUtil.I(j, "total"),
        JsonUtil.I(j, "per_page", 10));
}

/// <summary>Статус последнего платежа.</summary>
public sealed record PaymentStatus(
    bool Completed,
    bool Pending,
    int Balance,
    int MicCredits,
    int CharsAdded,
    int MicsAdded)
{
    /// <summary>
    /// Both completed and pending are read as separate flags, so neither is derived from the other.
    /// </summary>
    public static PaymentStatus FromJson(JsonElement j) => new(
        JsonUtil.B(j, "completed"),
        JsonUtil.B(j, "pending"),
        JsonUtil.I(j, "balance"),
        JsonUtil.I(j, "mic_credits"),
        JsonUtil.I(j, "chars_added"),
        JsonUtil.I(j, "mics_added"));
}

/// <summary>
/// Одна реплика монтажа клонированного диалога. Поля озвучки применяются по движку генерации.
/// </summary>
public sealed record ReplicaLine(
    string Text,
    string Speaker,
    int PauseAfterMs,
    double? YandexSpeed = null,
    string? YandexRole = null,
    string? ProAiStyle = null,
    string? ProAiPace = null,
    string? ProAiAccent = null,
    double? ProAiTemperature = null);

/// <summary>
/// Модели тарифов плюс таксономия ProAI — то, чем управляет реплика диалога.
/// </summary>
public sealed record VoicesCatalog(IReadOnlyList<VoiceModel> Voices, ProAiOptions ProAiOptions);
