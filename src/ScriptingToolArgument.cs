/*
 * Names the tool's command-line options as an enum and maps each one to its double-dash flag text
 * through an extension method, so callers can write argument.GetValue().
 */
namespace BelveFen;

/// <summary>
/// The six options of the tool; GetValue gives each one's flag in lower case.
/// </summary>
public enum ScriptingToolArgument
{
    InputProject,
    OutputDirectory,
    PackagePath,
    Token,
    ServerForItems,
    AdditionalInfo
}

public static class ScriptingToolArgumentExtensions
{
    public static string GetValue(this ScriptingToolArgument argument)
    {
        // Any value outside the six named members, such as (ScriptingToolArgument)9, reaches the
        // discard arm and gives an empty string instead of throwing.
        return argument switch
        {
            ScriptingToolArgument.InputProject => "--input-project",
            ScriptingToolArgument.OutputDirectory => "--output-directory",
            ScriptingToolArgument.PackagePath => "--package-path",
            ScriptingToolArgument.Token => "--token",
            ScriptingToolArgument.ServerForItems => "--server-for-items",
            ScriptingToolArgument.AdditionalInfo => "--additional-info",
            _ => string.Empty
        };
    }
}
