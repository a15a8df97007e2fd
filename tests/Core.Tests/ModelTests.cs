/*
 * Feeds hand-written JSON into the API model parsers and pins down how they read loose input.
 * Wrong-typed values, numbers or booleans sent as strings, non-object entries in arrays and absent
 * fields all appear in the cases, each with the value or label the model is expected to end up
 * with. J turns a JSON literal into its root element, so each test reads as an input literal
 * followed by the expected record or labels. The error cases go through ApiException.FromBody,
 * which picks the message shown to the user from a response body and its status.
 */
using System.Text.Json;
using ObveMex.Core.Api;

namespace ObveMex.Core.Tests;

public class ModelTests
{
    /// <summary>
    /// Gives the parsers a JsonElement, as ApiClient does after parsing a response body.
    /// </summary>
    private static JsonElement J(string json) => JsonDocument.Parse(json).RootElement;

    /// <summary>
    /// Rows trace the message choice: a string detail wins over message; a detail array joins its
    /// text items and msg fields and drops blank ones ("a b"); a detail object comes back as raw
    /// JSON; trimmed plain text is kept; an empty body uses the fallback if given, else the status
    /// text, and "Ошибка запроса" for a JSON array or an unknown status like 418.
    /// </summary>
    [Theory]
    [InlineData("""{"detail":"Недостаточно символов","message":"ignored"}""", 402, null, "Недостаточно символов")]
    [InlineData("""{"detail":["a",{"msg":"b"},"  "]}""", 422, null, "a b")]
    [InlineData("""{"detail":{"code":7}}""", 400, null, """{"code":7}""")]
    [InlineData("""{"message":"Неверный пароль"}""", 400, null, "Неверный пароль")]
    [InlineData("Bad Gateway ", 502, null, "Bad Gateway")]
    [InlineData("", 401, "Сессия истекла", "Сессия истекла")]
    [InlineData("""{"message":5}""", 404, null, "Не найдено")]
    [InlineData("""["oops"]""", 400, null, "Ошибка запроса")]
    [InlineData("", 503, null, "Сервер временно недоступен")]
    [InlineData("", 418, null, "Ошибка запроса")]
    public void Error_body_becomes_a_user_message(string body, int status, string? fallback, string expected)
    {
        var e = ApiException.FromBody(body, status, fallback);
        Assert.Equal(expected, e.Message);
        // The status code is kept as given, whatever message was chosen.
        Assert.Equal(status, e.StatusCode);
    }

    /// <summary>
    /// A long HTML body is not shown to the user; the 500 status text replaces it.
    /// </summary>
    [Fact]
    public void Long_plain_text_error_is_replaced_by_the_status_text()
        => Assert.Equal("Сервер временно недоступен",
            ApiException.FromBody("<html>" + new string('x', 200) + "</html>", 500).Message);

    [Fact]
    public void Voice_catalog_reads_voices_roles_labels_and_pro_ai_options()
    {
        // The display name is cut before " · ", and a role label written like "{id: good}" is
        // replaced by the known Russian name, the same as a role given only by its "role" key.
        var voice = VoiceModel.FromJson(J("""
            {"id":"alena","display_name":"Алёна · премиум","gender":"female","tier":"premium",
             "char_multiplier":3,"yandex_roles":[{"id":"good","label":"{id: good}"},{"role":"neutral"}],
             "yandex_default_role":"good"}
            """));
        // The non-object style entry 5 is skipped, a pace without a label shows its id with a null
        // hint, and missing accents give an empty list.
        var options = ProAiOptions.FromJson(J("""
            {"styles":[{"id":"calm","label":"Спокойно","hint":"ровно"},5],"paces":[{"id":"fast"}]}
            """));
        var catalog = new VoicesCatalog([voice], options);

        var v = Assert.Single(catalog.Voices);
        Assert.Equal("Алёна", v.ShortName);
        Assert.True(v.IsFemale);
        Assert.Equal("Премиум", v.TierLabel);
        // CostHint joins the tier label with the multiplier 3 as "×3".
        Assert.Equal("Премиум · ×3", v.CostHint);
        Assert.True(v.ShowStress);
        Assert.Equal([new YandexRole("good", "Добрый"), new YandexRole("neutral", "Нейтральный")], v.YandexRoles);
        Assert.Equal(new ProAiOption("calm", "Спокойно", "ровно"), Assert.Single(catalog.ProAiOptions.Styles));
        Assert.Equal(new ProAiOption("fast", "fast", null), Assert.Single(catalog.ProAiOptions.Paces));
        Assert.Empty(catalog.ProAiOptions.Accents);
    }

    /// <summary>
    /// Each row carries one different Pro AI signal; the third also says premium, yet the Pro AI
    /// label still wins.
    /// </summary>
    [Theory]
    [InlineData("""{"id":"a","pro_ai":true}""")]
    [InlineData("""{"id":"a","tier":"pro_ai"}""")]
    [InlineData("""{"id":"a","engine":"proai","premium":true}""")]
    public void Any_pro_ai_signal_marks_the_voice_and_turns_stress_off(string json)
    {
        var v = VoiceModel.FromJson(J(json));
        Assert.True(v.ProAi);
        Assert.False(v.SupportsStress);
        Assert.Equal("Pro AI", v.TierLabel);
    }

    [Fact]
    public void Voice_roles_as_text_and_explicit_stress_off_are_read()
    {
        // Roles may come as plain strings: the "id: " prefix is dropped, and the empty string
        // yields no role.
        var v = VoiceModel.FromJson(J("""
            {"id":"b","name":"Борис","supports_stress":false,"char_multiplier":1,
             "yandex_roles":["id: whisper","evil",""]}
            """));
        Assert.Equal([new YandexRole("whisper", "Шёпот"), new YandexRole("evil", "Строгий")], v.YandexRoles);
        Assert.False(v.ProAi);
        Assert.False(v.SupportsStress);
        // With multiplier 1 and no tier, the hint is just the base label with no "×1".
        Assert.Equal("Базовый", v.CostHint);
    }

    [Fact]
    public void Synthesis_results_are_read()
    {
        // history_id arrives as the string "41" and is read as the number 41; a blank share_url
        // becomes null.
        var tts = TtsResult.FromJson(J("""
            {"audio_url":"/media/1.mp3","chars_spent":12,"balance_left":988,"history_id":"41","share_url":" "}
            """));
        Assert.Equal(new TtsResult("/media/1.mp3", 12, 988, 41, null, "mp3"), tts);

        var rep = ReplicasResult.FromJson(J("""
            {"audio_url":"/media/2.wav","chars_spent":30,"balance_left":958,"lines_count":3,
             "share_url":"https://s/x","duration_ms":4200.7,"format":"wav"}
            """));
        // duration_ms 4200.7 is truncated to 4200, not rounded.
        Assert.Equal(new ReplicasResult("/media/2.wav", 30, 958, 3, null, "https://s/x", 4200, "wav"), rep);
    }

    [Fact]
    public void History_page_folders_and_storage_are_read()
    {
        // The "junk" string in items is skipped, so two items remain, and page, pages and per-page
        // fall back to 1, 1 and 15.
        var page = HistoryPage.FromJson(J("""
            {"items":[{"id":7,"text_preview":"  Диалог:\n\nПривет,   мир","speaker":"alena","share_token":"tok",
                       "folder_id":2},
                      "junk",
                      {"id":8,"text_preview":"Диалог:"}],
             "total":2}
            """));
        Assert.Equal((1, 1, 2, 15), (page.Page, page.Pages, page.Total, page.PerPage));
        Assert.Equal(2, page.Items.Count);
        var item = page.Items[0];
        // The leading "Диалог:" is removed and runs of whitespace collapse, so "
        // Диалог:\n\nПривет,   мир" becomes "Привет, мир".
        Assert.Equal("Привет, мир", item.Title);
        Assert.Equal(("alena", "wav", 2), (item.SpeakerLabel, item.Format, item.FolderId));
        // The site url is joined with "/s/" and the token using one slash, whether or not the site
        // ends with "/".
        Assert.Equal("https://site/s/tok", item.ShareUrl("https://site/"));
        // A preview that is only the prefix falls back to "Озвучка", and with no share token there
        // is no share url.
        Assert.Equal("Озвучка", page.Items[1].Title);
        Assert.Null(page.Items[1].ShareUrl("https://site"));
        // Six repeats make a 66-character preview; the title is cut short and ends with an
        // ellipsis.
        Assert.Equal("Привет мир Привет мир Привет мир Привет мир Привет м…",
            (item with { TextPreview = string.Concat(Enumerable.Repeat("Привет мир ", 6)) }).Title);

        // is_default given as the string "true" is read as true.
        Assert.Equal(new FolderModel(2, "Работа", true, 5),
            FolderModel.FromJson(J("""{"id":2,"name":"Работа","is_default":"true","items_count":5}""")));

        // 1610612736 bytes is 1.5 × 2^30 and 21474836480 is 20 × 2^30, so labels count gigabytes
        // of 2^30 bytes with a comma decimal separator.
        var storage = StorageInfo.FromJson(J("""{"used_bytes":1610612736,"quota_bytes":21474836480,"percent":7.5}"""));
        Assert.Equal(("1,5 ГБ", "20 ГБ", 7.5), (storage.UsedLabel, storage.QuotaLabel, storage.Percent));
    }

    [Fact]
    public void Storage_falls_back_to_a_positive_quota_and_clamps_its_values()
    {
        // No storage object at all gives a 10 × 2^30 quota with nothing used.
        Assert.Equal(new StorageInfo(0, 10L << 30, 0), StorageInfo.FromJson(null));
        // Negative used bytes clamp to 0, a zero quota falls back to quota_gb (2.5 GB is 5 << 29
        // bytes), and percent 140 clamps to 100.
        var s = StorageInfo.FromJson(J("""{"used_bytes":-5,"quota_bytes":0,"quota_gb":2.5,"percent":140}"""));
        Assert.Equal(new StorageInfo(0, 5L << 29, 100), s);
        // The quota label shows whole gigabytes, so 2.5 reads "3 ГБ".
        Assert.Equal(("0,00 ГБ", "3 ГБ"), (s.UsedLabel, s.QuotaLabel));
        Assert.Equal(10L << 30, StorageInfo.FromJson(J("""{"quota_gb":-1}""")).QuotaBytes);
        Assert.Equal("0,50 ГБ", new StorageInfo(1L << 29, 1L << 30, 50).UsedLabel);
    }

    [Fact]
    public void Billing_answers_are_read()
    {
        // The price string "199" is parsed, the missing name falls back to the id, and the empty
        // badge stays empty.
        Assert.Equal(new MicPackage("mic_s", "mic_s", 199, 50, null, ""),
            MicPackage.FromJson(J("""{"id":"mic_s","price_rub":"199","credits":50,"badge":""}""")));

        // The payment_post form takes priority over payment_url, its field values become strings
        // ("100"), the amount string becomes 100.5 and launch_url is trimmed.
        var pay = PaymentCreateResult.FromJson(J("""
            {"payment_post":{"action":"https://pay/form","fields":{"sum":100,"label":"u1"}},
             "payment_url":"https://pay/old","label":"u1","amount":"100.5","launch_url":" https://pay/go "}
            """));
        Assert.Equal("https://pay/form", pay.Action);
        Assert.Equal(new Dictionary<string, string> { ["sum"] = "100", ["label"] = "u1" }, pay.Fields);
        Assert.Equal(("u1", 100.5, "https://pay/go"), (pay.Label, pay.Amount, pay.LaunchUrl));

        // completed sent as 1 is read as true.
        Assert.Equal(new PaymentStatus(true, false, 1500, 3, 500, 0),
            PaymentStatus.FromJson(J("""{"completed":1,"balance":1500,"mic_credits":3,"chars_added":500}""")));

        // The null entry is dropped; a transaction without description or status gets "—" and
        // "pending", and pages hold 10.
        var tx = TransactionPage.FromJson(J("""
            {"transactions":[{"id":1,"amount":99.0,"chars_added":1000,"created_at":"2026-12-01"},null],"total":1}
            """));
        Assert.Equal(new TransactionItem(1, "—", 99.0, 1000, 0, "pending", "2026-12-01"), Assert.Single(tx.Items));
        Assert.Equal((1, 1, 1, 10), (tx.Page, tx.Pages, tx.Total, tx.PerPage));
    }

    [Fact]
    public void Payment_without_post_form_uses_payment_url_and_drops_a_non_https_launch_url()
    {
        // With no post form the action is payment_url with no fields, and only an https launch url
        // is kept.
        var pay = PaymentCreateResult.FromJson(J("""
            {"payment_url":"https://pay/old","launch_url":"http://pay/go"}
            """));
        Assert.Equal("https://pay/old", pay.Action);
        Assert.Empty(pay.Fields);
        Assert.Null(pay.LaunchUrl);
    }

    [Fact]
    public void Support_tickets_and_thread_are_read()
    {
        // The entry 1 is dropped, pages hold 8, and a ticket without status counts as "open".
        var page = SupportTicketPage.FromJson(J("""
            {"tickets":[{"id":3,"subject":"Оплата","status":"closed","has_reply":true},{"id":4},1],"total":2}
            """));
        Assert.Equal((1, 1, 2, 8), (page.Page, page.Pages, page.Total, page.PerPage));
        Assert.Equal(("Закрыто", true), (page.Tickets[0].StatusLabel, page.Tickets[0].HasReply));
        Assert.Equal(("open", "В работе"), (page.Tickets[1].Status, page.Tickets[1].StatusLabel));

        var thread = SupportThread.FromJson(J("""
            {"id":3,"subject":"Оплата","status":"Closed",
             "messages":[{"id":1,"body":"Не прошёл платёж"},{"id":2,"author":"support","body":"Вернули"},"x"]}
            """));
        // Status labels match only the lowercase value, so "Closed" still reads as in progress
        // while "closed" reads as closed.
        Assert.Equal("В работе", thread.StatusLabel);
        // A message without author is taken as the user's, and the "x" entry is skipped.
        Assert.Equal(["user", "support"], thread.Messages.Select(m => m.Author));
        Assert.Equal("Закрыто", (thread with { Status = "closed" }).StatusLabel);
    }
}
