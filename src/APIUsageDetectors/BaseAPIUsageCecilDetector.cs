/*
 * Scans a compiled assembly with Mono.Cecil for references to APIs named in overridable block
 * tables, and reports each hit with the source line it came from. RelevantDetections walks every
 * module, every type including nested ones, every method and every IL instruction.
 * ResolveTypeMetadata reduces each referenced member to a namespace, a type name and a member
 * name. That triple is tested against the namespace set, against the constructor table on newobj,
 * or through IsBlocked for other methods. FindSequencePoint and GetSourceLineFromDisk locate the
 * hit, and they need symbols loaded when the assembly is opened.
 */
namespace BelveFen.APIUsageDetectors
{
  using Mono.Cecil;
  using Mono.Cecil.Cil;

  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  public class BaseAPIUsageCecilDetector : IAPIUsageDetector
  {
    public virtual string DetectorType => string.Empty;
    public virtual ApiUsageFlags ExitCode => ApiUsageFlags.None;
    public virtual bool IsPInvoke => false;
    public virtual string Description => string.Empty;
    public virtual string Recommendation => string.Empty;

    /// <summary>
    /// Each table property builds a new collection on every read, and BlockedNamespaces is read
    /// once per member-referencing instruction.
    /// </summary>
    protected virtual HashSet<string> BlockedNamespaces => new HashSet<string>();
    protected virtual Dictionary<string, HashSet<string>> BlockedConstructors => new Dictionary<string, HashSet<string>>();
    protected virtual Dictionary<string, HashSet<string>> BlockedMethods => new Dictionary<string, HashSet<string>>();
    protected virtual Dictionary<string, HashSet<string>> BlockedProperties => new Dictionary<string, HashSet<string>>();

    public virtual Tuple<string, string>[] RelevantDetections(string assemblyPath)
    {
      var detections = new List<Tuple<string, string>>();
      // Symbols are read only when a Keywords.PDB file sits beside the assembly; without them,
      // hits are reported by method name.
      var readerParameters = new ReaderParameters { ReadSymbols = File.Exists(Path.ChangeExtension(assemblyPath, Keywords.PDB)) };

      using (var assembly = AssemblyDefinition.ReadAssembly(assemblyPath, readerParameters))
      {
        foreach (var module in assembly.Modules)
        {
          foreach (var type in GetAllTypes(module))
          {
            foreach (var method in type.Methods)
            {
              // P/Invoke declarations have no body, so they are detected from the method's
              // metadata, once per declaring method.
              if (IsPInvoke && method.HasPInvokeInfo)
              {
                detections.Add(new Tuple<string, string>(
                    $"// Flagged for the use of {method.Name}",
                    $" inside types {type.FullName}"
                ));
              }

              if (method.HasBody)
              {
                foreach (var instr in method.Body.Instructions)
                {
                  string violationName = null;

                  // Only operands that reference a type or member are checked; constants, branch
                  // targets and locals are skipped.
                  if (instr.Operand is MemberReference memberRef)
                  {
                    ResolveTypeMetadata(memberRef, out string ns, out string fullName, out string name);

                    // The namespace rule runs first and wins, so the constructor and method tables
                    // are consulted only for references it did not match. Requiring Keywords.Dot
                    // after the entry stops it from matching a namespace that merely shares
                    // leading characters.
                    if (BlockedNamespaces.Any(b => ns == b || ns.StartsWith(b + Keywords.Dot)))
                    {
                      violationName = $"// Usage of banned Namespace {ns}";
                    }
                    else if (instr.OpCode == OpCodes.Newobj)
                    {
                      // For constructors ResolveTypeMetadata supplies the type's short name, so
                      // the set is compared against that name.
                      if (BlockedConstructors.TryGetValue(fullName, out var blockedCtors) && blockedCtors.Contains(name))
                        violationName = $"// Instantiating banned Constructor {name}";
                    }
                    else if (memberRef is MethodReference methodRef)
                    {
                      if (IsBlocked(methodRef, out string blockedMethodName))
                        violationName = blockedMethodName;
                    }
                  }

                  if (violationName != null)
                  {
                    SequencePoint sp = FindSequencePoint(method, instr);
                    string exactLine = sp != null
                        ? GetSourceLineFromDisk(sp)
                        : $"// Found somewhere in method: {method.FullName}";

                    detections.Add(new Tuple<string, string>(violationName, exactLine));
                  }
                }
              }
            }
          }
        }
      }

      return detections.ToArray();
    }

    protected void ResolveTypeMetadata(MemberReference member, out string ns, out string fullName, out string name)
    {
      // A type operand, as from ldtoken or castclass, is used as is; a method or field reference
      // uses its declaring type.
      TypeReference typeRef = member as TypeReference ?? member.DeclaringType;
      fullName = typeRef.FullName;

      // A constructor reports the type name instead of .ctor, so new Foo() gives Foo.
      if (member is MethodReference m && m.Name == ".ctor")
        name = typeRef.Name;
      else
        name = member.Name;

      TypeReference declaring = typeRef;
      // A nested type takes its namespace from its outermost declaring type, so Outer/Inner is
      // walked up to Outer.
      while (declaring.IsNested)
        declaring = declaring.DeclaringType;

      ns = declaring.Namespace;
    }

    protected IEnumerable<TypeDefinition> GetAllTypes(ModuleDefinition module)
    {
      List<TypeDefinition> allTypes = new List<TypeDefinition>();

      foreach (var type in module.Types)
        GetNestedTypesRecursive(type, allTypes);

      return allTypes;
    }

    private void GetNestedTypesRecursive(TypeDefinition type, List<TypeDefinition> list)
    {
      list.Add(type);
      foreach (var nested in type.NestedTypes)
        GetNestedTypesRecursive(nested, list);
    }

    protected bool IsBlocked(MethodReference methodRef, out string apiName)
    {
      apiName = null;

      string typeName = methodRef.DeclaringType.FullName;
      string methodName = methodRef.Name;

      if (BlockedMethods.TryGetValue(typeName, out var methods) && methods.Contains(methodName))
      {
        apiName = methodRef.DeclaringType.Name + Keywords.Dot + methodName;
        return true;
      }

      string propName = null;
      // Strips the four-character accessor prefix, so get_HashSize becomes HashSize, the form the
      // property table stores.
      if (methodName.StartsWith("get_") || methodName.StartsWith("set_"))
        propName = methodName.Substring(4);

      if (propName != null && BlockedProperties.TryGetValue(typeName, out var props) && props.Contains(propName))
      {
        apiName = methodRef.DeclaringType.Name + Keywords.Dot + propName;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Walks back to the nearest earlier instruction that has a sequence point, because only a
    /// statement's first instruction carries one. Returns null when none is found, as when no
    /// symbols were loaded.
    /// </summary>
    protected SequencePoint FindSequencePoint(MethodDefinition method, Instruction instruction)
    {
      Instruction current = instruction;

      while (current != null)
      {
        SequencePoint sp = method.DebugInformation.GetSequencePoint(current);
        if (sp != null)
          return sp;

        current = current.Previous;
      }

      return null;
    }

    protected string GetSourceLineFromDisk(SequencePoint sp)
    {
      string sourceLine;

      try
      {
        if (File.Exists(sp.Document.Url))
        {
          string[] lines = File.ReadAllLines(sp.Document.Url);
          int lineIndex = sp.StartLine - 1;

          if (lineIndex >= 0 && lineIndex < lines.Length)
            return lines[lineIndex].Trim();
        }

        sourceLine = $"{Path.GetFileName(sp.Document.Url)}: Line {sp.StartLine}";
      }
      catch
      {
        sourceLine = "And it used to try to load the referenced file from disk.";
      }

      return sourceLine;
    }
  }
}
