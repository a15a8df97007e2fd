/*
 * Builds immutable records from JSON API responses for storage usage, text-to-speech output,
 * multi-line replica output and payment creation. Each record has a static FromJson that reads
 * fields through JsonUtil helpers, supplying defaults where a field may be absent. StorageInfo
 * also formats its byte counts as gigabyte labels using Russian number formatting.
 */
using System.Globalization;
using System.Text.Json;

namespace ObveMex.Core.Api;

public sealed record StorageInfo(long UsedBytes, long QuotaBytes, double Percent)
{
    public string UsedLabel
    {
        get
        {
            // 1073741824 is 1024³, so bytes become binary gigabytes; below 1 GB two decimals are
            // shown, e.g. 536870912 bytes gives "0,50 ГБ" with the ru-RU comma.
            double gb = UsedBytes / 1073741824.0;
            return gb.ToString(gb >= 1 ? "0.0" : "0.00", CultureInfo.GetCultureInfo("ru-RU")) + " ГБ";
        }
    }

    public string QuotaLabel =>
        (QuotaBytes / 1073741824.0).ToString("0", CultureInfo.GetCultureInfo("ru-RU")) + " ГБ";

    public static StorageInfo FromJson(JsonElement? j)
    {
        // A null or non-object element yields zero usage against a 10 GB quota.
        if (j is not { ValueKind: JsonValueKind.Object } o)
            return new StorageInfo(0, 10L * 1024 * 1024 * 1024, 0);

        long quota = JsonUtil.L(o, "quota_bytes", 0);
        // If quota_bytes is missing or not positive, quota_gb is used instead, falling back to 10;
        // e.g. quota_gb 2.5 gives 2684354560 bytes.
        if (quota <= 0)
        {
            double quotaGb = JsonUtil.D(o, "quota_gb", 10);
            if (quotaGb <= 0) quotaGb = 10;
            quota = (long)Math.Round(quotaGb * 1024 * 1024 * 1024);
        }
        // Negative used bytes are raised to zero and percent is clamped to 0–100.
        return new StorageInfo(
            Math.Max(0, JsonUtil.L(o, "used_bytes", 0)),
            quota,
            Math.Clamp(JsonUtil.D(o, "percent", 0), 0, 100));
    }
}

public sealed record TtsResult(
    string AudioUrl, int CharsSpent, int BalanceLeft,
    int? HistoryId, string? ShareUrl, string Format)
{
    public static TtsResult FromJson(JsonElement j) => new(
        JsonUtil.S(j, "audio_url"), JsonUtil.I(j, "chars_spent"), JsonUtil.I(j, "balance_left"),
        JsonUtil.IOrNull(j, "history_id"), JsonUtil.SOrNull(j, "share_url"),
        JsonUtil.S(j, "format", "mp3"));
}

public sealed record ReplicasResult(
    string AudioUrl, int CharsSpent, int BalanceLeft, int LinesCount,
    int? HistoryId, string? ShareUrl, int? DurationMs, string Format)
{
    public static ReplicasResult FromJson(JsonElement j) => new(
        JsonUtil.S(j, "audio_url"), JsonUtil.I(j, "chars_spent"), JsonUtil.I(j, "balance_left"),
        JsonUtil.I(j, "lines_count"), JsonUtil.IOrNull(j, "history_id"),
        JsonUtil.SOrNull(j, "share_url"), JsonUtil.IOrNull(j, "duration_ms"),
        JsonUtil.S(j, "format", "mp3"));
}

public sealed record PaymentCreateResult(
    string Action, Dictionary<string, string> Fields, string Label, double Amount, string? LaunchUrl)
{
    public static PaymentCreateResult FromJson(JsonElement j)
    {
        JsonElement? post = JsonUtil.Obj(j, "payment_post");
        Dictionary<string, string> fields = post is { } p && JsonUtil.TryGet(p, "fields", out var f)
            ? JsonUtil.StringMap(f) : new();

        var launch = JsonUtil.S(j, "launch_url").Trim();
        // The action comes from payment_post.action when payment_post exists, falling back to
        // payment_url.
        return new PaymentCreateResult(
            post is { } q ? JsonUtil.S(q, "action", JsonUtil.S(j, "payment_url")) : JsonUtil.S(j, "payment_url"),
            fields,
            JsonUtil.S(j, "label"),
            JsonUtil.D(j, "amount"),
            launch.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? launch : null);
    }
}
