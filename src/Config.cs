namespace BelveFen;

/// <summary>
/// Texts shown to the user, read through "using static BelveFen.Config".
/// </summary>
public static class Config
{
    public static class JPMessage
    {
        public const string APIUsageDetectUnity = "Unity object creation or destruction, asset and scene loading, or editor and addressable API usage detected";
        public const string APIUsageDetectSystemInfo = "Machine, process, network or user identity information access detected";
        public const string APIUsageDetectUIPrivacy = "Screen capture, scene change, or cursor, canvas, display or button handler change detected";
    }
}
