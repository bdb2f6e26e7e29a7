/*
 * Runs the built tool as a process and checks its exit codes, package, manifest, audit upload and
 * temporary project copy. Every test in the ToolRuns collection shares one ExampleRun, which runs
 * the tool once on the example project before any test reads it. The other tests build their own
 * project in a fresh temp directory and delete it at the end.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using BelveFen;

namespace DorranixScriptTool.Tests;

[Collection("ToolRuns")]
public class JobTests(ExampleRun example)
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RunWithAMissingOrEmptyOptionExitsWithMissingsArguments(bool empty)
    {
        var options = ToolRun.Options(ToolRun.ExampleProject, Path.GetTempPath(), "http://127.0.0.1:1", token: "");
        // Options gives twelve strings. With empty false, [..6] keeps the input, output and
        // package pairs and [8..] keeps the server and info pairs, so --Token and its value are
        // dropped. With empty true the flag stays with an empty value, because "" is not replaced
        // by the blocked token.
        var args = empty ? options : [.. options[..6], .. options[8..]];

        Assert.Equal((int)StandardExitCodes.MissingsArguments, ToolRun.Run(args).ExitCode);
    }

    [Fact]
    public void WholeRunOnTheExamplePackagesScansSavesUploadsAndEndsOnTheTier()
    {
        // The fixture ran with the blocked-tier token. The run ends on FreeTierUsage even though
        // the outputs checked below were produced.
        Assert.Equal((int)StandardExitCodes.FreeTierUsage, example.ExitCode);

        var outDir = Path.Combine(example.WorkDir, "out");
        // The fixture first wrote a text file at this path, so a single dll entry shows that the
        // run replaced it.
        using (var zip = ZipFile.OpenRead(Path.Combine(outDir, "SampleScript.zip")))
            Assert.Equal(["SampleScript.dll"], zip.Entries.Select(e => e.FullName));

        var manifest = JsonSerializer.Deserialize<ScriptingManifest>(File.ReadAllText(Path.Combine(outDir, "SampleScript.smat")));
        var detectors = manifest.FlaggedApis.ToDictionary(f => f.ApiDetector);
        Assert.Contains(detectors["FILE_IO"].Records, r => r.ApiCall == "// Instantiating banned Constructor FileStream");
        // SampleScript calls File.ReadAllText twice on one line, which gives one record counted
        // twice.
        Assert.Contains(detectors["FILE_IO"].Records, r => r.ApiCall == "File.ReadAllText" && r.DetectionCount == 2);
        Assert.Contains("NETWORKING", detectors.Keys);
        Assert.Contains("UnityResource", detectors.Keys);

        var request = Assert.Single(example.Requests);
        Assert.Equal(("POST", "/api/scripting-audit/logs", ToolRun.BlockedToken), (request.Method, request.Path, request.Authorization));
        using var body = JsonDocument.Parse(request.Body);
        Assert.Equal((int)ToolRun.ExampleFlags, body.RootElement.GetProperty("code").GetInt32());
        Assert.Equal("test run", body.RootElement.GetProperty("additional_info").GetString());
        // The message is base64 of UTF-8 text made of a fixed prefix followed by the manifest as
        // JSON.
        var message = Encoding.UTF8.GetString(Convert.FromBase64String(body.RootElement.GetProperty("message").GetString()));
        Assert.StartsWith("Sample scan: ", message);
        var uploaded = JsonSerializer.Deserialize<ScriptingManifest>(message["Sample scan: ".Length..]);
        Assert.Equal(detectors.Keys, uploaded.FlaggedApis.Select(f => f.ApiDetector));

        Assert.Contains("Output library: " + example.Assembly, example.Log);
        Assert.True(File.Exists(ToolRun.ExampleProject));
        Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(ToolRun.ExampleProject)!, "_tmpSources.csproj")));
    }

    [Fact]
    public void CompileErrorExitsWithDotnetsCodeAndPrintsEachMessageOnce()
    {
        var dir = ToolRun.NewDirectory();
        // Both fields give error CS0029. The warnings list mixes MSBuild property references with
        // codes.
        var project = ToolRun.WriteProject(dir, "Sources.csproj", "class Broken { int a = \"x\"; int b = \"y\"; }",
                                           "$(WarningsAsErrors);CA1416;CS0168;$(InformationalAboutObsoletes)");

        var (exitCode, log) = ToolRun.Run(ToolRun.Options(project, dir, "http://127.0.0.1:1"));

        Assert.Equal(1, exitCode);
        // Split yields two parts only when the text occurs exactly once, so the two identical
        // errors must appear once in the log.
        Assert.Equal(2, log.Split("Error Code: error CS0029").Length);
        Assert.Equal(2, log.Split("Message: Cannot implicitly convert type 'string' to 'int'").Length);
        Assert.Contains("Error: 1. The assembly was not created.", log);

        // After a failed build the temporary copy stays, retargeted to net8.0 and with
        // WarningsAsErrors cut down to CS0168.
        var copy = System.Xml.Linq.XDocument.Load(Path.Combine(dir, "_tmpSources.csproj"));
        Assert.Equal("net8.0", copy.Descendants("TargetFrameworks").Single().Value);
        Assert.Equal("CS0168", copy.Descendants("WarningsAsErrors").Single().Value);
        Directory.Delete(dir, true);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FailedUploadExitsWithExceptionErrorAndRemovesTheOutputOnlyIfTheRunCreatedIt(bool outputExists)
    {
        var dir = ToolRun.NewDirectory();
        var project = ToolRun.WriteProject(dir, "MyMod.csproj", "public class Mod { public string Read(string p) => System.IO.File.ReadAllText(p); }");
        var earlier = Path.Combine(dir, "out", "Earlier.smat");
        if (outputExists)
        {
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            File.WriteAllText(earlier, "{}");
        }

        // FreePort releases the port it found, so nothing should be listening there and the upload
        // fails.
        var (exitCode, _) = ToolRun.Run(ToolRun.Options(project, dir, "http://127.0.0.1:" + ToolRun.FreePort()));

        Assert.Equal((int)StandardExitCodes.ExceptionError, exitCode);
        // The run removes the output directory only if the run created it. A directory that
        // already existed keeps its earlier files.
        Assert.Equal(outputExists, File.Exists(earlier));
        Assert.Equal(outputExists, Directory.Exists(Path.Combine(dir, "out")));
        Assert.True(File.Exists(project));
        Assert.False(File.Exists(Path.Combine(dir, "_tmpMyMod.csproj")));
        Directory.Delete(dir, true);
    }
}
