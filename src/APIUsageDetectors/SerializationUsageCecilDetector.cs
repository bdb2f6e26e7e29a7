using System.Collections.Generic;
using Mono.Cecil;

namespace BelveFen.APIUsageDetectors;

/// <summary>
/// Detector for binary serialization and deserialization APIs
/// These APIs can enable code execution, data tampering, or deserialization attacks
/// </summary>
public class SerializationUsageCecilDetector : BaseAPIUsageCecilDetector
{
	/// <summary>
	/// Reported detector category label for serialization.
	/// </summary>
	public override string DetectorType => "SERIALIZATION";
	public override ApiUsageFlags ExitCode => ApiUsageFlags.Serialization;
	public override string Description => "Binary serialization and deserialization detected - deserialization attack risk";

	/// <summary>
	/// The parent System.Runtime.Serialization namespace is listed next to the Binary child, so
	/// each is matched as its own string.
	/// </summary>
	protected override HashSet<string> BlockedNamespaces => new()
	{
		// Binary formatter namespace (vulnerable to deserialization attacks)
		"System.Runtime.Serialization.Formatters.Binary",

		// Other serialization mechanisms
		"System.Runtime.Serialization"
	};

	/// <summary>
	/// The backtick entries cover generic overloads. The XmlSerializer key is outside every blocked
	/// namespace, so it is caught only through this list.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
	{
		// Binary formatter (primary deserialization attack vector)
		["System.Runtime.Serialization.Formatters.Binary.BinaryFormatter"] = new HashSet<string>
		{
			"Serialize", "Deserialize", "SerializeAsync", "DeserializeAsync",
			"Serialize`2", "Deserialize`2"
		},
		["System.Runtime.Serialization.IFormatter"] = new HashSet<string>
		{
			"Serialize", "Deserialize", "SerializeAsync", "DeserializeAsync",
		},

		// Legacy remoting serialization format for WCF
		["System.Runtime.Serialization.NetDataContractSerializer"] = new HashSet<string>
		{
			"WriteObject", "ReadObject"
		},

		// Obsolete .NET serialization mechanism for storing object graphs
		["System.Web.UI.ObjectStateFormatter"] = new HashSet<string>
		{
			"Serialize", "Deserialize"
		},

		// XML serialization for untrusted input allows type spoofing
		["System.Xml.Serialization.XmlSerializer"] = new HashSet<string>
		{
			"Serialize", "Deserialize"
		}
	};

	/// <summary>
	/// Constructor authority for deserialization formatters.
	/// Blocks manual construction of vulnerable binary formatters.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
	{
		["System.Runtime.Serialization.Formatters.Binary.BinaryFormatter"] = new HashSet<string> { "BinaryFormatter" }
	};
}
