namespace BelveFen;

/// <summary>
/// Shared text pieces used when building paths and messages.
/// </summary>
public static class Keywords
{
    public const string PDB = ".pdb";
    public const string Dot = ".";
    public static readonly string NewLine = Environment.NewLine;
}
