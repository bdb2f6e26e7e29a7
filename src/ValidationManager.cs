/*
 * Runs every detector in a fixed list over one assembly file and merges their hits into a
 * manifest. Identical hits from a detector collapse into one counted record. Each detector that
 * fires ORs its exit flag into the result and appends its non-empty recommendation. A detector
 * that finds nothing leaves no manifest entry and adds no flag.
 */
namespace BelveFen
{
  using APIUsageDetectors;

  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  public class ValidationManager
  {
    /// <summary>
    /// The list order sets the order of manifest entries and recommendations; each detector is
    /// handed only the file path.
    /// </summary>
    private static readonly List<IAPIUsageDetector> bannedUsageDetectors = new List<IAPIUsageDetector>()
    {
      new CryptographyUsageCecilDetector(),
      new DynamicCodeCompilationUsageCecilDetector(),
      new NativeInteropUsageCecilDetector(),
      new ProcessExecutionUsageCecilDetector(),
      new ReflectionUsageCecilDetector(),
      new RegistryUsageCecilDetector(),
      new SystemInfoUsageCecilDetector(),
      new FileIOUsageCecilDetector(),
      new SerializationUsageCecilDetector(),
      new PersistenceUsageCecilDetector(),
      new UnityUsageCecilDetector(),
      new UIPrivacyUsageCecilDetector(),
      new NetworkingUsageCecilDetector(),
      new DatabaseUsageCecilDetector()
    };

    public static ValidationResult Validate(string assemblyFileName)
    {
      ApiUsageFlags exit = ApiUsageFlags.None;
      string recommendation = string.Empty;

      ScriptingManifest manifest = new ScriptingManifest
      {
        AssemblyName = Path.GetFileNameWithoutExtension(assemblyFileName),
        FlaggedApis = new List<FlaggedApi>()
      };

      foreach (var detector in bannedUsageDetectors)
      {
        var usages = detector.RelevantDetections(assemblyFileName);

        if (usages.Length > 0)
        {
          var flaggedApi = new FlaggedApi
          {
            ApiDetector = detector.DetectorType,
            ApiDescription = detector.Description,
            Records = new List<Record>()
          };

          foreach (var usage in usages)
          {
            // A hit duplicates a record when both label and source text match, so one line flagged
            // three times becomes one record with DetectionCount 3.
            Record found = flaggedApi.Records.FirstOrDefault(r => r.ApiCall == usage.Item1 && r.EscapedApiBody == usage.Item2);

            if (found != null)
              found.DetectionCount++;
            else
            {
              flaggedApi.Records.Add(new Record()
              {
                ApiCall = usage.Item1,
                EscapedApiBody = usage.Item2,
                DetectionCount = 1
              });
            }
          }
          exit |= detector.ExitCode;

          if (!string.IsNullOrEmpty(detector.Recommendation))
            recommendation += Keywords.NewLine + detector.Recommendation;

          manifest.FlaggedApis.Add(flaggedApi);
        }
      }

      return new ValidationResult
      {
        ExitCode = (int)exit,
        Recommendation = recommendation,
        Manifest = manifest
      };
    }

    public struct ValidationResult
    {
      public int ExitCode;
      public string Recommendation;
      public ScriptingManifest Manifest;
    }
  }
}
