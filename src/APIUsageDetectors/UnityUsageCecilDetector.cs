/*
 * Declares the name tables for a detector of Unity resource handling: object instantiation and
 * destruction, Resources and AssetBundle loading, scene loading, and the editor, addressables,
 * resource-provider and U2D namespaces. The inherited base class interprets the tables. Every
 * property here returns a newly built set or dictionary on each access.
 */
using System.Collections.Generic;
using Mono.Cecil;
using static BelveFen.Config;

namespace BelveFen.APIUsageDetectors;

public class UnityUsageCecilDetector : BaseAPIUsageCecilDetector
{
    public override string DetectorType => "UnityResource";
    public override ApiUsageFlags ExitCode => ApiUsageFlags.Unity;
    public override string Description => JPMessage.APIUsageDetectUnity;
    
    /// <summary>
    /// Unlike the tables below, these entries are not keyed by type and carry no member names.
    /// </summary>
    protected override HashSet<string> BlockedNamespaces => new()
    {
        "UnityEditor",
        "UnityEngine.AddressableAssets",
        "UnityEngine.ResourceManagement.ResourceProviders",
        "UnityEngine.U2D"
    };
    
    /// <summary>
    /// The System.Uri constructor and the SceneManager entries also appear in the SystemInfo and
    /// UIPrivacy detectors, so a single new Uri or LoadScene call matches the lists of more than
    /// one detector.
    /// </summary>
    protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
    {
        {
            "UnityEngine.Object", new HashSet<string>
            {
                "Instantiate", "Destroy", "DontDestroyOnLoad", "DestroyImmediate"
            }
        },
        {
            "UnityEngine.Resources", new HashSet<string>
            {
                "Load", "LoadAll", "LoadAsync", "LoadAsyncAll", "UnloadAsset", "UnloadUnusedAssets"
            }
        },
        {
            "UnityEngine.AssetBundle", new HashSet<string>
            {
                "LoadAssetAsync", "LoadAsset", "LoadAssetWithSubAssets", "LoadAssetWithSubAssetsAsync"
            }
        },
        {
            "System.Uri", new HashSet<string>
            {
                ".ctor"
            }
        },
        {
            "UnityEngine.SceneManagement.SceneManager", new HashSet<string>
            {
                "LoadSceneAsync", "LoadScene",
                "UnloadSceneAsync", "LoadSceneAsyncByBuildIndex", "LoadSceneByBuildIndex", "UnloadScene"
            }
        },
        {
            "UnityEngine.Application", new HashSet<string>
            {
                "CanStreamedLevelBeLoaded"
            }
        }
    };
    
    /// <summary>
    /// Only name and hideFlags of UnityEngine.Object are listed, by plain property name rather than
    /// by get_ or set_ accessor names.
    /// </summary>
    protected override Dictionary<string, HashSet<string>> BlockedProperties => new()
    {
        {
            "UnityEngine.Object", new HashSet<string>
            {
                "name", "hideFlags"
            }
        }
    };
}
