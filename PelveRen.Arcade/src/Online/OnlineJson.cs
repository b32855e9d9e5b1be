using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PelveRen.Arcade.Online;

/// <summary>
/// JSON-Konventionen des Vertrags: alle Server-Felder
/// sind snake_case.
/// </summary>
public static class OnlineJson
{
    /// <summary>
    /// Server rows use snake_case names, e.g. AvgWatts becomes "avg_watts" and GroupCode becomes
    /// "group_code". Null fields are left out when writing.
    /// </summary>
    public static readonly JsonSerializerOptions Rows = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>Voreinstellung ohne SnakeCase: menschenlesbare Anfrage-Argumente.</summary>
    public static readonly JsonSerializerOptions Arguments = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>Offline-Queue: wie <see cref="Rows"/>, aber ohne SnakeCase.
    /// Null-Felder werden nicht geschrieben: das Objekt soll knapp bleiben,
    /// und ein fehlender Key deserialisiert auf dem Weg zurück genau wie ein
    /// null-Wert auf seinen Default (null bzw. false).</summary>
    public static readonly JsonSerializerOptions Queue = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// Any value other than Day or Week, including an undefined cast value, maps to "all".
    /// </summary>
    public static string PeriodName(Period period) => period switch
    {
        Period.Day => "day",
        Period.Week => "week",
        _ => "all",
    };

    /// <summary>
    /// Any value other than Kj or Minutes, Streak included, maps to "streak".
    /// </summary>
    public static string MetricName(TrainingMetric metric) => metric switch
    {
        TrainingMetric.Kj => "kj",
        TrainingMetric.Minutes => "minutes",
        _ => "streak",
    };
}
