/*
 * Checks two rules directly: a token whose tier can't be read maps to Blocked, and validation of
 * the fixture's built assembly groups its records and forms its exit code.
 */
using BelveFen;

namespace DorranixScriptTool.Tests;

public class TokenRuleTests
{
    [Theory]
    [InlineData("not-a-token")]
    [InlineData("{\"Other\":\"Unrestricted\"}")]
    [InlineData("{\"CSharpTier\":\"Gold\"}")]
    public void MalformedTokenOrMissingOrUnknownTierIsBlocked(string payload)
    {
        // JSON payloads are wrapped into a three-part token with a base64url middle part, while
        // the plain string is passed on with no dots.
        var token = payload.StartsWith('{') ? ToolRun.Token(payload) : payload;

        Assert.Equal(CSharpTierType.Blocked, TokenHelper.GetCSharpTier(token));
    }
}

[Collection("ToolRuns")]
public class ValidationRuleTests(ExampleRun example)
{
    [Fact]
    public void RecordsAreGroupedByCallAndLineAndTheExitCodeOrsTheFindingDetectorsFlags()
    {
        var result = ValidationManager.Validate(example.Assembly);

        var fileIO = result.Manifest.FlaggedApis.Single(f => f.ApiDetector == "FILE_IO").Records;
        Assert.Equal(2, fileIO.Single(r => r.ApiCall == "File.ReadAllText").DetectionCount);
        var unity = result.Manifest.FlaggedApis.Single(f => f.ApiDetector == "UnityResource").Records;
        var instantiate = unity.Single(r => r.ApiCall == "Object.Instantiate");
        var load = unity.Single(r => r.ApiCall == "Resources.Load");
        // Both calls sit on one source line, so they share one escaped body and each is counted
        // once.
        Assert.Equal(instantiate.EscapedApiBody, load.EscapedApiBody);
        Assert.Equal((1, 1), (instantiate.DetectionCount, load.DetectionCount));
        // The exit code ORs the flag of each detector that found something.
        Assert.Equal((int)ToolRun.ExampleFlags, result.ExitCode);
    }
}
