/*
 * Lists reflection and expression-tree APIs, reported under the Reflection flag. It is the only
 * detector in the document that overrides Recommendation. Its namespace, method, property and
 * constructor tables each come back as a new collection on every read.
 */
using System.Collections.Generic;
using Mono.Cecil;

namespace BelveFen.APIUsageDetectors;

/// <summary>
/// Detector for reflection-based API usage
/// These APIs can bypass normal access controls and invoke arbitrary code
/// </summary>
public class ReflectionUsageCecilDetector : BaseAPIUsageCecilDetector
{
	public override string DetectorType => "REFLECTION";
	public override ApiUsageFlags ExitCode => ApiUsageFlags.Reflection;
	public override string Description => "Reflection-based API usage detected";
	public override string Recommendation => "Review reflection usage for necessity and security implications";
	protected override HashSet<string> BlockedNamespaces => new()
	{
		"System.Reflection",
		"System.Linq.Expressions"
	};
    
	/// <summary>
	/// The sets hold bare method names with no signature, so every overload of a listed name, such
	/// as the several Type.GetType overloads, falls under one entry. RuntimeHelpers belongs to
	/// System.Runtime.CompilerServices, which is outside this detector's namespace set, so it is
	/// listed only here by type.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
	{
		// Assembly operations
		["System.Reflection.Assembly"] = new HashSet<string>
		{
			"Load", "LoadFrom", "LoadFile", "LoadWithPartialName",
			"ReflectionOnlyLoad", "ReflectionOnlyLoadFrom",
			"CreateInstance", "CreateQualifiedName",
			"GetType", "GetExecutingAssembly", "GetEntryAssembly",
			"GetFile", "GetFiles", "GetModule", "GetModules",
			"GetSatelliteAssembly"
		},

		// Type and member access
		["System.Type"] = new HashSet<string>
		{
			"GetType", "GetTypeFromHandle", "GetTypeCode", "GetTypeArray",
			"GetMethod", "GetMethods", "GetProperty", "GetProperties",
			"GetField", "GetFields", "GetMember", "GetMembers",
			"GetConstructor", "GetConstructors", "GetEvent", "GetEvents",
			"GetInterface", "GetInterfaces", "GetInterfaceMap",
			"GetMemberWithSameMetadataDefinitionAs",
			"InvokeMember", "CreateInstance"
		},

		// Runtime support
		["System.Runtime.CompilerServices.RuntimeHelpers"] = new HashSet<string>
		{
			"RunClassConstructor", "RunModuleConstructor", "PrepareMethod",
			"EnsureSufficientExecutionStack", "TryEnsureSufficientExecutionStack"
		},
		["System.Reflection.MethodInfo"] = new HashSet<string> { "Invoke" }
	};
    
	/// <summary>
	/// Property names are given without the get_ prefix, for example Location and ReturnType.
	/// "Invoke" for MethodInfo appears both here and in BlockedMethods.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedProperties => new()
	{
		["System.Reflection.MethodInfo"] = new HashSet<string> { "Invoke", "MethodHandle", "ReflectedType", "ReturnType" },
		["System.Reflection.Assembly"] = new HashSet<string> { "Location", "ReflectionOnly" },
	};
    
	/// <summary>
	/// The key Expression`1 is the metadata name of the generic Expression&lt;TDelegate&gt;; the
	/// backtick followed by 1 marks its single type parameter.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
	{
		["System.Linq.Expressions.Expression`1"] = new HashSet<string> { "Expression" },
	};
}
