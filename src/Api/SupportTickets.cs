/*
 * Turns support-API JSON into immutable records for tickets, message threads and paged ticket
 * lists, reading fields through JsonUtil helpers and passing fallback values such as "open",
 * "user", 1 and 8. Thread and page parsing keep only the object elements of their arrays and hand
 * each one to the item record's FromJson. Closed and StatusLabel are worked out from Status each
 * time they are read.
 */
using System.Linq;
using System.Text.Json;

namespace ObveMex.Core.Api;

/// <summary>Представление обращения в техподдержку.</summary>
public sealed record SupportTicket(
    int    Id,
    string Subject,
    string Message,
    string Status,
    bool   WantReply,
    bool   HasReply,
    string CreatedAt)
{
    public static SupportTicket FromJson(JsonElement j) => new(
        JsonUtil.I(j, "id"),
        JsonUtil.S(j, "subject"),
        JsonUtil.S(j, "message"),
        JsonUtil.S(j, "status", "open"),
        JsonUtil.B(j, "want_reply"),
        JsonUtil.B(j, "has_reply"),
        JsonUtil.S(j, "created_at"));

    /// <summary>
    /// The comparison is exact and case-sensitive, so "Closed" or any unknown status reads as not
    /// closed and is labelled "В работе".
    /// </summary>
    public bool   Closed      => Status == "closed";
    public string StatusLabel => Closed ? "Закрыто" : "В работе";
}

/// <summary>Сообщение ветки: автор (по умолчанию user — клиент).</summary>
public sealed record SupportMessage(int Id, string Author, string Body, string CreatedAt)
{
    public static SupportMessage FromJson(JsonElement j) => new(
        JsonUtil.I(j, "id"),
        JsonUtil.S(j, "author", "user"),
        JsonUtil.S(j, "body"),
        JsonUtil.S(j, "created_at"));
}

/// <summary>Ветка с перепиской по тикету.</summary>
public sealed record SupportThread(
    int                       Id,
    string                    Subject,
    string                    Status,
    IReadOnlyList<SupportMessage> Messages)
{
    public bool   Closed      => Status == "closed";
    public string StatusLabel => Closed ? "Закрыто" : "В работе";

    public static SupportThread FromJson(JsonElement j)
    {
        // Non-object elements such as nulls or strings are dropped before SupportMessage.FromJson
        // runs, so a mixed array yields fewer messages rather than reaching FromJson.
        var msgs = JsonUtil.Arr(j, "messages").Where(e => e.ValueKind == JsonValueKind.Object)
            .Select(SupportMessage.FromJson).ToList();
        return new SupportThread(
            JsonUtil.I(j, "id"),
            JsonUtil.S(j, "subject"),
            JsonUtil.S(j, "status", "open"),
            msgs);
    }
}

/// <summary>Страница списка обращений (пагинация по 8 шт.).</summary>
public sealed record SupportTicketPage(
    IReadOnlyList<SupportTicket> Tickets,
    int Page,
    int Pages,
    int Total,
    int PerPage)
{
    /// <summary>
    /// Page, Pages and PerPage are taken as given and are not checked against each other or against
    /// the ticket count.
    /// </summary>
    public static SupportTicketPage FromJson(JsonElement j) => new(
        JsonUtil.Arr(j, "tickets").Where(e => e.ValueKind == JsonValueKind.Object)
            .Select(SupportTicket.FromJson).ToList(),
        JsonUtil.I(j, "page", 1),
        JsonUtil.I(j, "pages", 1),
        JsonUtil.I(j, "total"),
        JsonUtil.I(j, "per_page", 8));
}
