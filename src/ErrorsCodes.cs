namespace BelveFen;

/// <summary>
/// Texts printed with the run's result, as in "Error: 1. The assembly was not created."
/// </summary>
public static class ErrorsCodes
{
    public const string Error = "Error: ";
    public const string AssemblyNotCreated = "The assembly was not created.";
    public const string Success = "Success.";
}
