using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BelveFen;

namespace DorranixScriptTool.Tests;

/// <summary>
/// Runs the built tool as a process, the way the platform starts it, and reads its log.
/// </summary>
public static class ToolRun
{
    public const ApiUsageFlags ExampleFlags = ApiUsageFlags.Cryptography | ApiUsageFlags.Reflection | ApiUsageFlags.Registry
        | ApiUsageFlags.SystemInfo | ApiUsageFlags.FileIO | ApiUsageFlags.Networking | ApiUsageFlags.Unity | ApiUsageFlags.UIPrivacy
        | ApiUsageFlags.Persistence;

    public static readonly string Root = FindRoot();
    public static readonly string ExampleProject = Path.Combine(Root, "tests", "Sources", "Sources.csproj");
    public static readonly string BlockedToken = Token("{\"CSharpTier\":\"Blocked\"}");

    public static string Token(string payload)
    {
        var body = Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return "eyJhbGciOiJub25lIn0." + body + ".signature";
    }

    public static (int ExitCode, string Log) Run(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { ArgumentList = { Path.Combine(AppContext.BaseDirectory, "DorranixScriptTool.dll") } };
        foreach (var arg in args)
            psi.ArgumentList.Add(arg);

        // The exit code reaches the shell as a byte: -4 arrives as 252.
        using var process = Process.Start(psi)!;
        process.WaitForExit();
        return (unchecked((sbyte)process.ExitCode), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "scripting_logs.txt")));
    }

    /// <summary>
    /// The six options, with the output directory and the package inside <paramref name="workDir"/>. The flags
    /// are in mixed case, which Parse matches, while the values (the token, the paths) keep theirs.
    /// </summary>
    public static string[] Options(string project, string workDir, string server, string token = null)
    {
        return ["--Input-Project", project, "--OUTPUT-DIRECTORY", Path.Combine(workDir, "out"),
                "--package-PATH", Path.Combine(workDir, "out", "SampleScript.zip"), "--Token", token ?? BlockedToken,
                "--Server-For-Items", server, "--ADDITIONAL-INFO", "test run"];
    }

    public static string NewDirectory()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dorranix-" + Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>
    /// Writes a script project that prints the output-library line after its build, as the tool needs.
    /// </summary>
    public static string WriteProject(string dir, string fileName, string source, string warningsAsErrors = "")
    {
        File.WriteAllText(Path.Combine(dir, "Script.cs"), source);
        var project = Path.Combine(dir, fileName);
        File.WriteAllText(project, $"""
            <Project Sdk="Microsoft.NET.Sdk">
              <PropertyGroup>
                <TargetFrameworks>net9.0</TargetFrameworks>
                <AssemblyName>SampleScript</AssemblyName>
                <WarningsAsErrors>{warningsAsErrors}</WarningsAsErrors>
              </PropertyGroup>
              <Target Name="PrintOutputLibrary" AfterTargets="Build" Condition="'$(TargetFramework)' != ''">
                <Message Importance="high" Text="Name of the output library: $(TargetPath)" />
              </Target>
            </Project>
            """);
        return project;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "DorranixScriptTool.sln")))
            dir = dir.Parent!;
        return dir.FullName;
    }
}

/// <summary>
/// An audit-log server of the test's own on 127.0.0.1: it keeps every request and answers 200.
/// </summary>
public sealed class AuditListener : IDisposable
{
    private readonly HttpListener _listener = new();

    public AuditListener()
    {
        Url = $"http://127.0.0.1:{ToolRun.FreePort()}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        Task.Run(Serve);
    }

    public string Url { get; }
    public ConcurrentQueue<(string Method, string Path, string Authorization, string Body)> Requests { get; } = new();

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            Requests.Enqueue((context.Request.HttpMethod, context.Request.Url!.AbsolutePath, context.Request.Headers["Authorization"], body));
            context.Response.StatusCode = 200;
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

/// <summary>
/// One whole run of the tool on the example script project, shared by the tests that read it.
/// </summary>
public sealed class ExampleRun : IDisposable
{
    public ExampleRun()
    {
        WorkDir = ToolRun.NewDirectory();
        // A package left by an earlier run into the same folder, which this run replaces.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(WorkDir, "out")).FullName, "SampleScript.zip"), "earlier");
        using var listener = new AuditListener();
        (ExitCode, Log) = ToolRun.Run(ToolRun.Options(ToolRun.ExampleProject, WorkDir, listener.Url));
        Requests = listener.Requests.ToArray();
    }

    public string WorkDir { get; }
    public int ExitCode { get; }
    public string Log { get; }
    public (string Method, string Path, string Authorization, string Body)[] Requests { get; }
    public string Assembly => Path.Combine(Path.GetDirectoryName(ToolRun.ExampleProject)!, "bin", "Debug", "net8.0", "SampleScript.dll");

    public void Dispose() => Directory.Delete(WorkDir, true);
}

[CollectionDefinition("ToolRuns")]
public class ToolRunsCollection : ICollectionFixture<ExampleRun>
{
}
