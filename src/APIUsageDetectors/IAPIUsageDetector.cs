using System;

namespace BelveFen.APIUsageDetectors
{
    public interface IAPIUsageDetector
    {
        /// <summary>
        /// Returns one pair per finding in the assembly at the given path.
        /// </summary>
        public Tuple<string, string>[] RelevantDetections(string assemblyPath);
        public string DetectorType { get; }
        /// <summary>
        /// Holds the flag this detector reports, combined into the overall mask.
        /// </summary>
        public ApiUsageFlags ExitCode { get; }
        public bool IsPInvoke { get; }
        public string Description { get; }
        public string Recommendation { get; }
    }
}
