/*
 * Declares shared enums: bit-flag categories of detected API usage, C# tiers ordered from Blocked
 * to FullyUnlocked, and process exit codes where zero means success and failures are negative.
 */
using System;
using System.Text.Json.Serialization;

namespace BelveFen
{
    /// <summary>
    /// Each member is a distinct power of two, so findings combine with bitwise OR; for example
    /// Cryptography with Registry gives 1 + 32 = 33.
    /// </summary>
    [Flags]
    public enum ApiUsageFlags
    {
        None = 0,
        Cryptography = 1,
        DynamicCompilation = 2,
        NativeInterop = 4,
        ProcessExecution = 8,
        Reflection = 16,
        Registry = 32,
        SystemInfo = 64,
        FileIO = 128,
        Networking = 256,
        DatabaseAccess = 512,
        Serialization = 1024,
        Persistence = 2048,
        Unity = 4096,
        UIPrivacy = 8192
    }

    [Serializable]
    public enum CSharpTierType
    {
        Blocked = 0,
        Restricted = 1,
        Unrestricted = 2,
        FullyUnlocked = 3
    }
    public enum StandardExitCodes
    {
        Success = 0,
        UnknownError = -1,
        ExceptionError = -2,
        DataError = -3,
        FreeTierUsage = -4,
        MissingsArguments = -5,
        MissingProjectForBuild = -6
    }
}
