/*
 * JSON shape of one flagged API in the manifest: its detector, its description and the matching
 * call records.
 */
using System.Text.Json.Serialization;

namespace BelveFen;

[Serializable]
public class FlaggedApi
{
    #region Public Properties

    [JsonPropertyName("api_detector")]
    public string ApiDetector { get; set; }

    [JsonPropertyName("api_description")]
    public string ApiDescription { get; set; }

    [JsonPropertyName("records")]
    public List<Record> Records { get; set; }

    #endregion
}
