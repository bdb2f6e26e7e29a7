using System.Collections.Generic;
using Mono.Cecil;

namespace BelveFen.APIUsageDetectors;

/// <summary>
/// Detector for native interop and unmanaged memory operations
/// These APIs bridge managed and unmanaged code, enabling direct memory manipulation and OS calls
/// </summary>
public class NativeInteropUsageCecilDetector : BaseAPIUsageCecilDetector
{
	/// <summary>
	/// Reported detector category label for native interop.
	/// </summary>
	public override string DetectorType => "NATIVE_INTEROP";
	public override ApiUsageFlags ExitCode => ApiUsageFlags.NativeInterop;
	/// <summary>
	/// The only detector in this set that overrides IsPInvoke to true.
	/// </summary>
	public override bool IsPInvoke => true;
	public override string Description => "Native interop and unmanaged memory access detected - system-level risk";

	/// <summary>
	/// Both interop namespaces are matched whole. System.Runtime.InteropServices also appears in
	/// the process execution detector, so one reference can raise both flags.
	/// </summary>
	protected override HashSet<string> BlockedNamespaces => new()
	{
		"System.Runtime.InteropServices",
		"System.Runtime.CompilerServices"
	};

	/// <summary>
	/// Names ending in a backtick and number follow metadata generic-arity notation, so generic and
	/// non-generic overloads are listed as separate strings.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
	{
		// Marshal class - memory operations, pointer manipulation
		["System.Runtime.InteropServices.Marshal"] = new HashSet<string>
		{
			"AllocHGlobal", "FreeHGlobal", "AllocCoTaskMem", "FreeCoTaskMem",
			"ReAllocCoTaskMem", "PtrToStructure", "StructureToPtr",
			"Copy", "WriteByte", "ReadByte", "WriteInt32", "ReadInt32",
			"WriteInt64", "ReadInt64", "WriteIntPtr", "ReadIntPtr",
			"Copy`2", "WriteByte`2", "ReadByte`2", "WriteInt32`2", "ReadInt32`2",
			"WriteInt64`2", "ReadInt64`2", "WriteIntPtr`2", "ReadIntPtr`2",
			"GetFunctionPointerForDelegate", "GetDelegateForFunctionPointer",
			"PtrToStringAuto", "PtrToStringUni", "PtrToStringAnsi",
			"StringToBSTR", "StringToCoTaskMemAuto", "StringToCoTaskMemUni",
			"StringToCoTaskMemAnsi", "GetLastWin32Error",
			"XorEncryptWithEntropy", "XorDecryptWithEntropy"
		},

		// NativeLibrary - loading and calling native functions
		["System.Runtime.InteropServices.NativeLibrary"] = new HashSet<string>
		{
			"Load", "LoadLibrary", "FreeLibrary", "GetFunctionPointer",
			"GetExport", "TryGetExport", "TryLoad"
		},

		// Unsafe methods - bypass managed safety checks
		["System.Runtime.CompilerServices.Unsafe"] = new HashSet<string>
		{
			"AsRef", "AsPointer", "AsRef`2", "AsPointer`2", "AsPointer`3",
			"ReadUnaligned", "WriteUnaligned", "ReadUnaligned`2", "WriteUnaligned`2",
			"CopyBlock", "CopyBlockUnaligned", "CopyBlock`2", "CopyBlockUnaligned`2",
			"InitBlock", "InitBlockUnaligned", "InitBlock`2", "InitBlockUnaligned`2",
			"Read", "Write", "Read`2", "Write`2",
			"AreSame", "IsAddressGreaterThan", "IsAddressLessThan",
			"Add", "AddByteOffset", "Add`2", "AddByteOffset`2",
			"Subtract", "SubtractByteOffset", "Subtract`2", "SubtractByteOffset`2"
		}
	};

	/// <summary>
	/// P/Invoke authority for native interop.
	/// Blocks HandleRefs, SafeHandle factories, and SafeHandle raw assignments.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
	{
		// Native memory handles and transient shell containers
		["System.Runtime.InteropServices.HandleRef"] = new HashSet<string> { "HandleRef" },
		["System.Runtime.InteropServices.SafeHandle"] = new HashSet<string> { "set_handle", "InheritHandle", ".ctor" },
		["System.Runtime.InteropServices.SafeHandleMinusOneIsInvalid"] = new HashSet<string> { ".ctor" },
		["System.Runtime.InteropServices.SafeHandleZeroOrMinusOneIsInvalid"] = new HashSet<string> { ".ctor" }
	};
}
