/*
 * Root of the manifest saved to the .smat file and sent in the upload, with snake_case JSON names.
 */
using System.Text.Json.Serialization;

namespace BelveFen;

[Serializable]
public class ScriptingManifest
{
    #region Public Properties

    [JsonPropertyName("assembly_name")]
    public string AssemblyName { get; set; }

    [JsonPropertyName("flagged_apis")]
    public List<FlaggedApi> FlaggedApis { get; set; }

    #endregion
}
