/*
 * Turns loosely typed JSON from a catalog payload into voice, role and ProAI option records.
 * JsonUtil reads named properties leniently: it coerces strings, numbers and booleans, and it
 * returns a caller-supplied fallback when a property is absent or of an unusable kind, so none of
 * its readers throw on a non-object or a missing key. VoiceModel.FromJson builds each voice and
 * calls YandexRole.FromJson on every entry of "yandex_roles". ProAiOptions collects its three
 * option lists through JsonUtil.Arr. The records share no state, and their computed properties
 * derive labels from the stored fields.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ObveMex.Core.Api;

internal static class JsonUtil
{
    /// <summary>
    /// Strings come back unchanged, numbers as their raw JSON text and booleans as lowercase
    /// "true"/"false". Null, objects and arrays yield the fallback.
    /// </summary>
    public static string S(JsonElement e, string name, string fallback = "")
    {
        if (!TryGet(e, name, out var v)) return fallback;
        return v.ValueKind switch
        {
            JsonValueKind.String => v.GetString() ?? fallback,
            JsonValueKind.Number => v.ToString(),
            JsonValueKind.True => "true",
            JsonValueKind.False => "false",
            JsonValueKind.Null => fallback,
            _ => fallback,
        };
    }

    /// <summary>
    /// Unlike S, this turns an empty or whitespace-only string into null. Objects and arrays, which
    /// S maps to "", also become null.
    /// </summary>
    public static string? SOrNull(JsonElement e, string name)
    {
        if (!TryGet(e, name, out var v) || v.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            return null;
        var s = S(e, name);
        return string.IsNullOrWhiteSpace(s) ? null : s;
    }

    /// <summary>
    /// An exact int32 is tried first. A fractional or larger number falls through to the double
    /// cast, which truncates, so 2.9 gives 2. Strings parse with NumberStyles.Any under the
    /// invariant culture, so " 1,000 " gives 1000.
    /// </summary>
    public static int I(JsonElement e, string name, int fallback = 0)
    {
        if (!TryGet(e, name, out var v)) return fallback;
        if (v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var n)) return n;
        if (v.ValueKind == JsonValueKind.Number && v.TryGetDouble(out var d)) return (int)d;
        if (v.ValueKind == JsonValueKind.String && int.TryParse(v.GetString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var s)) return s;
        return fallback;
    }

    public static long L(JsonElement e, string name, long fallback = 0)
    {
        if (!TryGet(e, name, out var v)) return fallback;
        if (v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out var n)) return n;
        if (v.ValueKind == JsonValueKind.Number && v.TryGetDouble(out var d)) return (long)d;
        if (v.ValueKind == JsonValueKind.String && long.TryParse(v.GetString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var s)) return s;
        return fallback;
    }

    /// <summary>
    /// A missing or JSON-null property gives null. A property that is present but unparsable gives
    /// 0, the default fallback of I.
    /// </summary>
    public static int? IOrNull(JsonElement e, string name)
    {
        if (!TryGet(e, name, out var v) || v.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            return null;
        return I(e, name);
    }

    public static double D(JsonElement e, string name, double fallback = 0)
    {
        if (!TryGet(e, name, out var v)) return fallback;
        if (v.ValueKind == JsonValueKind.Number && v.TryGetDouble(out var n)) return n;
        if (v.ValueKind == JsonValueKind.String && double.TryParse(v.GetString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var s)) return s;
        return fallback;
    }

    /// <summary>
    /// Strings count as true only when they are exactly "true", "1" or "True". "TRUE" or "yes" give
    /// false, not the fallback. Numbers are true only when they fit int32 and are nonzero, so 0.5
    /// gives false.
    /// </summary>
    public static bool B(JsonElement e, string name, bool fallback = false)
    {
        if (!TryGet(e, name, out var v)) return fallback;
        return v.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.String => v.GetString() is "true" or "1" or "True",
            JsonValueKind.Number => v.TryGetInt32(out var n) && n != 0,
            _ => fallback,
        };
    }

    public static JsonElement? Obj(JsonElement e, string name) =>
        TryGet(e, name, out var v) && v.ValueKind == JsonValueKind.Object ? v : null;

    /// <summary>
    /// A missing or non-array property gives an empty sequence, so callers can enumerate without
    /// checks.
    /// </summary>
    public static IEnumerable<JsonElement> Arr(JsonElement e, string name) =>
        TryGet(e, name, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray() : [];

    /// <summary>
    /// The object-kind check must come first, because TryGetProperty throws
    /// InvalidOperationException on a non-object element. The out value is set to default because
    /// the short-circuit can skip TryGetProperty.
    /// </summary>
    public static bool TryGet(JsonElement e, string name, out JsonElement value)
    {
        value = default;
        return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out value);
    }

    /// <summary>
    /// Keys are compared case-sensitively, and a repeated property name overwrites the earlier one.
    /// Non-string values are stored as their JSON text, so 5 becomes "5".
    /// </summary>
    public static Dictionary<string, string> StringMap(JsonElement e)
    {
        var d = new Dictionary<string, string>(StringComparer.Ordinal);
        if (e.ValueKind != JsonValueKind.Object) return d;
        foreach (var p in e.EnumerateObject())
            d[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() ?? "" : p.Value.ToString();
        return d;
    }
}

public sealed record YandexRole(string Id, string Label)
{
    /// <summary>
    /// Lookup ignores case. "evil" and "strict" map to the same label.
    /// </summary>
    static readonly Dictionary<string, string> Labels = new(StringComparer.OrdinalIgnoreCase)
    {
        ["neutral"] = "Нейтральный",
        ["strict"]  = "Строгий",
        ["good"]    = "Добрый",
        ["friendly"] = "Дружелюбный",
        ["whisper"] = "Шёпот",
        ["evil"]    = "Строгий",
    };

    public static YandexRole FromJson(JsonElement raw)
    {
        if (raw.ValueKind == JsonValueKind.Object)
        {
            var id = JsonUtil.S(raw, "id");
            if (string.IsNullOrEmpty(id))
                id = JsonUtil.S(raw, "role");
            var label = JsonUtil.S(raw, "label");
            if (string.IsNullOrEmpty(label))
                label = JsonUtil.S(raw, "name");
            // A label that looks like serialized text is discarded. The table lookup then supplies
            // the label, or the id itself. For example, {"id":"good","label":"{id: good}"} gives
            // "Добрый".
            if (string.IsNullOrWhiteSpace(label) || label.Contains('{') || label.Contains("id:"))
                label = Labels.GetValueOrDefault(id, id);
            return new YandexRole(id, string.IsNullOrEmpty(label) ? id : label);
        }

        // A non-object entry is read as text. If it contains "id:", the captured token becomes the
        // id, so "{id: whisper}" gives id "whisper" with label "Шёпот". Otherwise the whole
        // trimmed text is the id.
        var text = raw.ToString().Trim();
        var m = Regex.Match(text, @"id:\s*([a-zA-Z0-9_]+)");
        if (m.Success)
        {
            var id = m.Groups[1].Value;
            return new YandexRole(id, Labels.GetValueOrDefault(id, id));
        }
        return new YandexRole(text, Labels.GetValueOrDefault(text, text));
    }
}

public sealed record VoiceModel(
    string Id,
    string Name,
    string Gender,
    string Tier,
    string Engine,
    string Tag,
    int CharMultiplier,
    bool DemoAvailable,
    bool Premium,
    bool Aimy,
    bool ProAi,
    bool SupportsStress,
    IReadOnlyList<YandexRole> YandexRoles,
    string? YandexDefaultRole)
{
    public bool IsFemale => string.Equals(Gender, "female", StringComparison.OrdinalIgnoreCase);
    public bool IsMale => string.Equals(Gender, "male", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// ProAI voices never show stress controls, even when SupportsStress is true.
    /// </summary>
    public bool ShowStress => SupportsStress && !ProAi;

    /// <summary>Короткое имя для строки в списке: без «· премиум» (тариф уже в бейдже).</summary>
    public string ShortName =>
        Name.Replace(" · премиум", "", StringComparison.OrdinalIgnoreCase).Trim();

    /// <summary>
    /// ProAi takes precedence over Premium and Aimy.
    /// </summary>
    public string TierLabel =>
        ProAi ? "Pro AI" : Premium || Aimy ? "Премиум" : "Базовый";

    /// <summary>
    /// For example, a premium voice with multiplier 3 gives "Премиум · ×3". A multiplier of 1 or
    /// less shows only the tier.
    /// </summary>
    public string CostHint =>
        CharMultiplier > 1 ? $"{TierLabel} · ×{CharMultiplier}" : TierLabel;

    public static VoiceModel FromJson(JsonElement j)
    {
        // Any one of the three signals marks the voice as ProAI.
        var proAi = JsonUtil.B(j, "pro_ai")
                    || JsonUtil.S(j, "tier") == "pro_ai"
                    || JsonUtil.S(j, "engine") == "proai";
        // Roles whose resolved id is empty are dropped.
        var roles = new List<YandexRole>();
        if (JsonUtil.TryGet(j, "yandex_roles", out var ra) && ra.ValueKind == JsonValueKind.Array)
        {
            foreach (var r in ra.EnumerateArray())
            {
                var role = YandexRole.FromJson(r);
                if (!string.IsNullOrEmpty(role.Id))
                    roles.Add(role);
            }
        }

        // An explicit "supports_stress" is read as a bool, so a JSON null gives false. When the
        // key is absent, stress defaults to true for every voice except ProAI ones.
        var stress = JsonUtil.TryGet(j, "supports_stress", out _)
            ? JsonUtil.B(j, "supports_stress")
            : !proAi;

        // The display name falls back from "display_name" to "name" to "id".
        var displayName = JsonUtil.S(j, "display_name");
        if (string.IsNullOrEmpty(displayName))
            displayName = JsonUtil.S(j, "name");
        if (string.IsNullOrEmpty(displayName))
            displayName = JsonUtil.S(j, "id");

        // The tier defaults to "free" only when it is absent or null. Premium is also set when
        // tier equals "premium".
        return new VoiceModel(
            JsonUtil.S(j, "id"),
            displayName,
            JsonUtil.S(j, "gender"),
            JsonUtil.S(j, "tier", "free"),
            JsonUtil.S(j, "engine"),
            JsonUtil.S(j, "tag"),
            JsonUtil.I(j, "char_multiplier", 1),
            JsonUtil.B(j, "demo_available"),
            JsonUtil.B(j, "premium") || JsonUtil.S(j, "tier") == "premium",
            JsonUtil.B(j, "aimy"),
            proAi,
            stress,
            roles,
            JsonUtil.SOrNull(j, "yandex_default_role"));
    }
}

public sealed record ProAiOption(string Id, string Label, string? Hint)
{
    /// <summary>
    /// The label falls back to the id when it is missing or null. An empty hint becomes null.
    /// </summary>
    public static ProAiOption FromJson(JsonElement j) =>
        new(JsonUtil.S(j, "id"), JsonUtil.S(j, "label", JsonUtil.S(j, "id")), JsonUtil.SOrNull(j, "hint"));
}

/// <summary>Таксономия ProAI: стили, темпы и акценты, из которых выбирает реплика диалога.</summary>
public sealed record ProAiOptions(
    IReadOnlyList<ProAiOption> Styles,
    IReadOnlyList<ProAiOption> Paces,
    IReadOnlyList<ProAiOption> Accents)
{
    /// <summary>
    /// Non-object entries of "styles", "paces" and "accents" are dropped; a missing array gives an
    /// empty list.
    /// </summary>
    public static ProAiOptions FromJson(JsonElement j) => new(
        Options(j, "styles"), Options(j, "paces"), Options(j, "accents"));

    /// <summary>
    /// Entries that are not objects are skipped.
    /// </summary>
    private static List<ProAiOption> Options(JsonElement j, string name) =>
        JsonUtil.Arr(j, name).Where(e => e.ValueKind == JsonValueKind.Object)
            .Select(ProAiOption.FromJson).ToList();
}
