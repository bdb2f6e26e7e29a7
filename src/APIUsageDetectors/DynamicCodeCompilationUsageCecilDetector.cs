/*
 * Lists runtime code-generation APIs, namely CodeDom compilation and System.Reflection.Emit, and
 * reports them under the DynamicCompilation flag. It overrides the namespace, method and
 * constructor tables of BaseAPIUsageCecilDetector and leaves the property table to the base class.
 * Each getter allocates a new collection on every read.
 */
using System.Collections.Generic;
using Mono.Cecil;

namespace BelveFen.APIUsageDetectors;

/// <summary>
/// Detector for dynamic code compilation and execution risks
/// These APIs allow runtime generation and execution of arbitrary code
/// </summary>
public class DynamicCodeCompilationUsageCecilDetector : BaseAPIUsageCecilDetector
{
	public override string DetectorType => "DYNAMIC_CODE_COMPILATION";
	public override ApiUsageFlags ExitCode => ApiUsageFlags.DynamicCompilation;
	public override string Description => "Dynamic code compilation and runtime execution detected";
	protected override HashSet<string> BlockedNamespaces => new()
	{
		"System.CodeDom",
		"System.CodeDom.Compiler",
		"System.Reflection.Emit"
	};
    
	/// <summary>
	/// Each key is a full type name and each value a set of bare method names.
	/// CompileAssemblyFromSource is listed under both CSharpCodeProvider and CodeDomProvider, and
	/// GenerateCodeFromCompileUnit under both CodeDomProvider and CodeGenerator, because each type
	/// is its own key.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
	{
		// Compilation
		["Microsoft.CSharp.CSharpCodeProvider"] = new HashSet<string> { "CompileAssemblyFromSource" },
        
		// Code generation
		["System.CodeDom.Compiler.CodeDomProvider"] = new HashSet<string>
		{
			"CompileAssemblyFromSource",
			"CompileAssemblyFromFile", 
			"GenerateCodeFromCompileUnit",
			"GenerateCodeFromStatement"
		},
        
		["System.CodeDom.Compiler.CodeGenerator"] = new HashSet<string>
		{
			"GenerateCodeFromCompileUnit",
			"GenerateCodeFromStatement",
			"GenerateCodeFromNamespace"
		},
        
		// Reflection emit
		["System.Reflection.Emit.ILGenerator"] = new HashSet<string> { "Emit" },
		["System.Reflection.Emit.AssemblyBuilder"] = new HashSet<string> { "DefineDynamicAssembly" },
		["System.Reflection.Emit.TypeBuilder"] = new HashSet<string> { "CreateType" },
		["System.Reflection.Emit.MethodBuilder"] = new HashSet<string> { "GetILGenerator" }
	};
    
	/// <summary>
	/// Constructor entries use the type's short name rather than ".ctor". DynamicMethod appears
	/// only here and not in BlockedMethods.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
	{
		// Reflection emit
		["System.Reflection.Emit.AssemblyBuilder"] = new HashSet<string> { "AssemblyBuilder" },
		["System.Reflection.Emit.TypeBuilder"] = new HashSet<string> { "TypeBuilder" },
		["System.Reflection.Emit.DynamicMethod"] = new HashSet<string> { "DynamicMethod" },

		// Code generation
		["System.CodeDom.Compiler.CodeDomProvider"] = new HashSet<string> { "CodeDomProvider" }
	};
}
