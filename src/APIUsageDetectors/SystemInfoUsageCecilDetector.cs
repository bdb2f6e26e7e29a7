/*
 * Supplies one of the Cecil-based API usage detectors with tables of namespaces, methods,
 * properties and constructors for process, environment, URI, registry and Unity SystemInfo types.
 * The inherited base class reads these tables, and this class adds only data and identity values.
 * Each table property is expression-bodied with new(), so every read builds a fresh collection and
 * changes made by a caller do not carry over to later reads.
 */
using System.Collections.Generic;
using Mono.Cecil;
using static BelveFen.Config;

namespace BelveFen.APIUsageDetectors;

public class SystemInfoUsageCecilDetector : BaseAPIUsageCecilDetector
{
    public override string DetectorType => "SystemInfo";
    /// <summary>
    /// Flag value that marks this detector's findings; the UIPrivacy and Unity detectors return
    /// other members of the same enum.
    /// </summary>
    public override ApiUsageFlags ExitCode => ApiUsageFlags.SystemInfo;
    public override string Description => JPMessage.APIUsageDetectSystemInfo;
    
    /// <summary>
    /// The first three entries are namespace strings, but "System.Diagnostics.Process" is a type
    /// name, which also appears as a key in the method, property and constructor tables.
    /// </summary>
    protected override HashSet<string> BlockedNamespaces => new()
    {
        "System.Net",
        "System.Web",
        "System.Diagnostics.Process"
    };

    /// <summary>
    /// Keys are full type names and values are member names as compiled metadata spells them:
    /// getters appear as get_ names and the URI constructor as .ctor. MachineName is therefore
    /// listed here as a getter and again in BlockedProperties under its plain name.
    /// </summary>
    protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
    {
        {
            "System.Diagnostics.Process", new HashSet<string>
            {
                "Start", "Kill", "get_StartInfo", "get_MachineName"
            }
        },
        {
            "System.Environment", new HashSet<string>
            {
                "get_MachineName"
            }
        },
        {
            "System.Uri", new HashSet<string>
            {
                ".ctor"
            }
        },
        {
            "Microsoft.Win32.RegistryKey", new HashSet<string>
            {
                "GetValue"
            }
        }
    };
    
    /// <summary>
    /// Names here are plain property names without accessor prefixes, and UnityEngine.SystemInfo
    /// appears only in this table.
    /// </summary>
    protected override Dictionary<string, HashSet<string>> BlockedProperties => new()
    {
        {
            "System.Diagnostics.Process", new HashSet<string>
            {
                "MachineName", "StartInfo", "ProcessName", "Id", "SessionId", "StartTime", "BasePriority", "HandleCount", "WorkingSet64", "Responding"
            }
        },
        {
            "System.Uri", new HashSet<string>
            {
                "Host", "Port", "Scheme"
            }
        },
        {
            "System.Environment", new HashSet<string>
            {
                "MachineName", "UserName", "UserDomainName", "StackTrace"
            }
        },
        {
            "UnityEngine.SystemInfo", new HashSet<string>
            {
                "deviceName", "deviceType", "deviceUniqueIdentifier",
            }
        }
    };
    
    /// <summary>
    /// Constructors are listed by their type's name, so any new System.Uri or Process is caught
    /// whatever its arguments.
    /// </summary>
    protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
    {
        {
            "System.Uri", new HashSet<string>
            {
                "Uri"
            }
        },
        {
            "System.Diagnostics.Process", new HashSet<string>
            {
                "Process", "Start", "Kill", "get_StartInfo", "get_MachineName"
            }
        }
    };
}
