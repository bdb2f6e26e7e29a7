using System.Collections.Generic;
using Mono.Cecil;

namespace BelveFen.APIUsageDetectors;

/// <summary>
/// Detector for file persistence and data storage operations
/// These APIs can persistently store data to the filesystem, potentially corrupting or leaving traces
/// </summary>
public class PersistenceUsageCecilDetector : BaseAPIUsageCecilDetector
{
	/// <summary>
	/// Reported detector category label for stored data.
	/// </summary>
	public override string DetectorType => "FILE_PERSISTENCE";
	public override ApiUsageFlags ExitCode => ApiUsageFlags.Persistence;
	public override string Description => "File persistence and data storage detected - data corruption/forensic risk";

	/// <summary>
	/// Isolated storage is matched by its namespace, System.IO.IsolatedStorage, and the ones below it.
	/// </summary>
	protected override HashSet<string> BlockedNamespaces => new()
	{
		"System.IO.IsolatedStorage"
	};

	/// <summary>
	/// Intentionally empty: this detector relies on namespace and constructor matches only.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
	{
	};

	/// <summary>
	/// Memory-mapped file creation counts as persistence here, not as file access.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
	{
		// Memory mapped file creation
		["System.IO.MemoryMappedFiles.MemoryMappedFile"] = new HashSet<string> { "MemoryMappedFile" },
	};
}
