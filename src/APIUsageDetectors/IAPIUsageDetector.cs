using System;

namespace BelveFen.APIUsageDetectors
{
    public interface IAPIUsageDetector
    {
        /// <summary>
        /// Returns one pair per finding in the given source text.
        /// </summary>
        public Tuple<string, string>[] RelevantDetections(string code);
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
