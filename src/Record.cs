/*
 * One detected call within a flagged API: the call text, its escaped body and its detection count.
 */
using System.Text.Json.Serialization;

namespace BelveFen;

[Serializable]
public class Record
{
    #region Public Properties

    [JsonPropertyName("api_call")]
    public string ApiCall { get; set; }

    [JsonPropertyName("escaped_api_body")]
    public string EscapedApiBody { get; set; }

    [JsonPropertyName("detection_count")]
    public int DetectionCount { get; set; }

    #endregion
}
