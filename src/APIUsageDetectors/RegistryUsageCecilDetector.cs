using System.Collections.Generic;
using Mono.Cecil;

namespace BelveFen.APIUsageDetectors;

/// <summary>
/// Detector for Windows Registry access APIs
/// These APIs can read and modify Windows registry data, potentially affecting system configuration
/// </summary>
public class RegistryUsageCecilDetector : BaseAPIUsageCecilDetector
{
	/// <summary>
	/// Reported detector category label for Windows Registry access.
	/// </summary>
	public override string DetectorType => "REGISTRY_ACCESS";
	public override ApiUsageFlags ExitCode => ApiUsageFlags.Registry;
	public override string Description => "Windows Registry access detected - system configuration risk";

	/// <summary>
	/// All of Microsoft.Win32 is matched, so non-registry types in that namespace also raise the
	/// flag.
	/// </summary>
	protected override HashSet<string> BlockedNamespaces => new()
	{
		"Microsoft.Win32"
	};

	/// <summary>
	/// The Registry base keys are static fields but are listed as methods, and OpenSubKey and
	/// CreateSubKey repeat, which the set ignores.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
	{
		// Registry key operations
		["Microsoft.Win32.RegistryKey"] = new HashSet<string>
		{
			"Open", "Create", "OpenRemoteBaseKey", "OpenSubKey", "CreateSubKey",
			"DeleteSubKey", "DeleteSubKeyTree", "DeleteValue", "SetValue",
			"GetValue", "GetValueNames", "GetSubKeyNames",
			"Close", "Flush", "OpenSubKey", "CreateSubKey"
		},

		// Registry class access to base keys
		["Microsoft.Win32.Registry"] = new HashSet<string>
		{
			"CurrentUser", "LocalMachine", "ClassesRoot", "CurrentConfig", "Users"
		}
	};

	/// <summary>
	/// RegistryPermission members are flagged as properties alongside the key info properties.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedProperties => new()
	{
		// Registry security and key info properties
		["Microsoft.Win32.RegistryKey"] = new HashSet<string>
		{
			"Name", "SubKeyCount", "ValueCount", "View", "GetAccessControl", "SetAccessControl"
		},

		// Security settings
		["System.Security.Permissions.RegistryPermission"] = new HashSet<string>
		{
			"AccessRestriction", "Assert", "Demand", "Deny"
		}
	};

	/// <summary>
	/// Constructor authority for registry permission elevation.
	/// Blocks creation of custom registry permission structures.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
	{
		["System.Security.Permissions.RegistryPermission"] = new HashSet<string> { "RegistryPermission" }
	};
}
