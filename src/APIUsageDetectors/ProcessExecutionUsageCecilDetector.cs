/*
 * Lists process-launch and P/Invoke APIs, reported under the ProcessExecution flag, through
 * namespace, method and constructor tables that are rebuilt on every read.
 * System.Runtime.InteropServices is also in NativeInteropUsageCecilDetector's namespace set, so
 * both detectors list that namespace.
 */
using System.Collections.Generic;
using Mono.Cecil;

namespace BelveFen.APIUsageDetectors;

/// <summary>
/// Detector for process execution and native interop APIs
/// These APIs can execute arbitrary system commands or interact with native code
/// </summary>
public class ProcessExecutionUsageCecilDetector : BaseAPIUsageCecilDetector
{
	public override string DetectorType => "PROCESS_EXECUTION";
	public override ApiUsageFlags ExitCode => ApiUsageFlags.ProcessExecution;
	public override string Description => "Process execution and native interop detected";
	protected override HashSet<string> BlockedNamespaces => new()
	{
		"System.Diagnostics",
		"System.Runtime.InteropServices"
	};
    
	/// <summary>
	/// The DllImportAttribute and ProcessStartInfo constructors are given here as ".ctor".
	/// BlockedConstructors names DllImportAttribute again by its short type name, so that
	/// constructor is listed in both forms.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
	{
		// Process creation
		["System.Diagnostics.Process"] = new HashSet<string> { "Start", "Kill", "KillAsync", "WaitForExit", "WaitForExitAsync", "BeginErrorReadLine", 
		                                                       "BeginOutputReadLine", "CancelErrorRead", "CancelOutputRead", 
		                                                       "RefreshCurrentDirectory", "RefreshOwner", "RefreshHasExited",
                                                               "InitializeAndRunSelectProcess", "InitializeAndRunProcess", "OutOfProcessSelectProcess", "OutOfProcessStart",
		                                                       "CreateElevated" },
        
		// P/Invoke
		["System.Runtime.InteropServices.DllImportAttribute"] = new HashSet<string> { ".ctor" },
        
		// Process/System info
		["System.Diagnostics.ProcessStartInfo"] = new HashSet<string> { ".ctor" }
	};
    
	/// <summary>
	/// "set_StartInfo" is the compiler's setter name for Process.StartInfo, and it is listed in
	/// this constructor table under the Process key.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
	{
		["System.Runtime.InteropServices.DllImportAttribute"] = new HashSet<string> { "DllImportAttribute" },
		["System.Diagnostics.Process"] = new HashSet<string> { "Process", "set_StartInfo" },

	};
}
