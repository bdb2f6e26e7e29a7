/*
 * Holds one run's command-line options in static properties. Main calls Parse to fill them, then
 * calls IsValid before anything reads them. Parse reads the arguments in pairs: a recognised flag
 * takes the next argument as its value, and any other token is skipped.
 */
namespace BelveFen;

public static class Arguments
{
    #region Properties

    public static string InputProject { get; private set; }
    public static string OutputDirectory { get; private set; }
    public static string PackagePath { get; private set; }
    public static string Token { get; private set; }
    public static string ServerForItems { get; private set; }
    public static string AdditionalInfo { get; private set; }

    #endregion

    #region Public Static Methods

    /// <summary>
    /// Nothing is reset first, so properties keep any values set by an earlier call. If a flag
    /// appears twice, the later value wins, because each match simply reassigns the property.
    /// </summary>
    public static void Parse(string[] args)
    {
        if (args == null || args.Length == 0)
            return;

        for (var i = 0; i < args.Length; i++)
        {
            // Only the flag is lowercased, and values keep their case. A flag therefore matches
            // only when the text from GetValue is itself lowercase.
            var arg = args[i].ToLower();

            if (arg == ScriptingToolArgument.InputProject.GetValue())
            {
                // A flag given as the last argument has no value and leaves its property
                // unchanged. The ++i consumes the value so the loop does not test it as a flag.
                if (i + 1 < args.Length)
                    InputProject = args[++i];
            }
            else
            if (arg == ScriptingToolArgument.OutputDirectory.GetValue())
            {
                if (i + 1 < args.Length)
                    OutputDirectory = args[++i];
            }
            else
            if (arg == ScriptingToolArgument.PackagePath.GetValue())
            {
                if (i + 1 < args.Length)
                    PackagePath = args[++i];
            }
            else
            if (arg == ScriptingToolArgument.Token.GetValue())
            {
                if (i + 1 < args.Length)
                    Token = args[++i];
            }
            else
            if (arg == ScriptingToolArgument.ServerForItems.GetValue())
            {
                if (i + 1 < args.Length)
                    ServerForItems = args[++i];
            }
            else
            if (arg == ScriptingToolArgument.AdditionalInfo.GetValue())
            {
                if (i + 1 < args.Length)
                    AdditionalInfo = args[++i];
            }
        }
    }

    /// <summary>
    /// All six options are required. A value made only of spaces still passes, since only null and
    /// empty strings are rejected.
    /// </summary>
    public static bool IsValid()
    {
        return !string.IsNullOrEmpty(InputProject)
                && !string.IsNullOrEmpty(OutputDirectory)
                && !string.IsNullOrEmpty(PackagePath)
                && !string.IsNullOrEmpty(Token)
                && !string.IsNullOrEmpty(ServerForItems)
                && !string.IsNullOrEmpty(AdditionalInfo);
    }

    #endregion
}
