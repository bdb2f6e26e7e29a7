/*
 * Supplies the name tables for a detector of Unity calls that capture the screen, load or unload
 * scenes, or change cursor, canvas and display state. The shared base class reads these tables,
 * and this class holds no logic of its own. No BlockedNamespaces override appears here, so the
 * base class's own value for that table stays in effect.
 */
using System.Collections.Generic;
using Mono.Cecil;
using static BelveFen.Config;

namespace BelveFen.APIUsageDetectors;

public class UIPrivacyUsageCecilDetector : BaseAPIUsageCecilDetector
{
    public override string DetectorType => "UIPrivacy";
    public override ApiUsageFlags ExitCode => ApiUsageFlags.UIPrivacy;
    public override string Description => JPMessage.APIUsageDetectUIPrivacy;
    
    /// <summary>
    /// set_visible, set_enabled and set_sortingOrder are compiled setter names, so this table
    /// targets assignments. Cursor.visible and Canvas.enabled/sortingOrder are also listed under
    /// their plain names in BlockedProperties.
    /// </summary>
    protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
    {
        {
            "UnityEngine.Application", new HashSet<string>
            {
                "CaptureScreenshot", "LoadLevelAsync"
            }
        },
        {
            "UnityEngine.SceneManagement.SceneManager", new HashSet<string>
            {
                "LoadSceneAsync", "LoadScene", "UnloadSceneAsync", "UnloadScene"
            }
        },
        {
            "UnityEngine.Cursor", new HashSet<string>
            {
                "set_visible"
            }
        },
        {
            "UnityEngine.Canvas", new HashSet<string>
            {
                "set_enabled", "set_sortingOrder"
            }
        },
        {
            "UnityEngine.Display", new HashSet<string>
            {
                "SetParams"
            }
        }
    };
    
    /// <summary>
    /// Button.onClick and Display.main appear only here and have no accessor-named counterpart in
    /// BlockedMethods.
    /// </summary>
    protected override Dictionary<string, HashSet<string>> BlockedProperties => new()
    {
        {
            "UnityEngine.Display", new HashSet<string>
            {
                "main"
            }
        },
        {
            "UnityEngine.Canvas", new HashSet<string>
            {
                "enabled", "sortingOrder", "sortingLayerID", "vertexColorAlwaysGammaSpace", "planeDistance"
            }
        },
        {
            "UnityEngine.Cursor", new HashSet<string>
            {
                "visible"
            }
        },
        {
            "UnityEngine.UI.Button", new HashSet<string>
            {
                "onClick"
            }
        }
    };
    
    protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
    {
        {
            "System.Uri", new HashSet<string>
            {
                "Start", "Kill"
            }
        }
    };
}
