/*
 * Builds a user project with the dotnet CLI, then packages, validates and reports the result. Main
 * sends console output to a log file, parses the arguments, writes a temporary copy of the project
 * with its target framework and warning list adjusted, and runs `dotnet build`. It scans the build
 * output for the path of the built library and for compiler error codes. After a successful build
 * it zips the library to the package path, saves the ValidationManager manifest beside it, uploads
 * a scan report through NetworkManager, and takes the exit code from the token's tier.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Ionic.Zip;

namespace BelveFen;

internal class DorranixScriptToolProgram
{
    #region Private Static Fields

    /// <summary>
    /// SetupLogs opens this file with FileMode.Create, so each run starts the log over.
    /// </summary>
    private static readonly string _logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripting_logs.txt");
    #endregion

    #region Private Static Fields

    private static FileStream _logStream;
    private static StreamWriter _logWriter;
    /// <summary>
    /// Staging folder for the zip. Every top-level file in it is packed, which is why Main empties
    /// it before and after packaging.
    /// </summary>
    private static string _tempPackagePath = "/root/d_dir";
    #endregion

    #region Public Static Methods

    public static async Task<int> Main(string[] args)
    {
        // This runs first so that all later Console output, including argument and build messages,
        // goes to the log file.
        SetupLogs();

        Arguments.Parse(args);
        if (!Arguments.IsValid())
            return Convert.ToInt32(StandardExitCodes.MissingsArguments);

        var exitCode = Convert.ToInt32(StandardExitCodes.UnknownError);
        // Only the build output handler fills this. If no output line carries the marker text, it
        // stays empty.
        var finalAssemblyPath = string.Empty;

        var outputPath = ResolveOutputDirectory(Arguments.OutputDirectory);
        var outputCreated = false;
        if (!string.IsNullOrEmpty(outputPath))
        {
            // Records whether this run made the folder, so the catch block knows whether to remove
            // it.
            outputCreated = !Directory.Exists(outputPath);
            Directory.CreateDirectory(outputPath);
        }


        Console.WriteLine("Input project: " + Arguments.InputProject);
        var csproj = CreateProjectForBuild();
        // An empty project path ends the run with MissingProjectForBuild before any build starts.
        if (string.IsNullOrEmpty(csproj))
            return Convert.ToInt32(StandardExitCodes.MissingProjectForBuild);

        var psi = new ProcessStartInfo
                  {
                      FileName = "/usr/bin/dotnet",
                      ArgumentList = { "build", csproj },
                      RedirectStandardOutput = true,
                      RedirectStandardError = true,
                      UseShellExecute = false,
                      CreateNoWindow = true
                  };

        // These variables are set only for the child build process, not for this process.
        psi.EnvironmentVariables["MSBuildEnableWorkloadResolver"] = "false";
        psi.EnvironmentVariables["DOTNET_HOST_PATH"] = "/usr/bin";
        psi.EnvironmentVariables["DOTNET_ROOT"] = "/usr/bin";
        var process = new Process
                      {
                          StartInfo = psi
                      };
        var outputBuilder = new StringBuilder();
        var errorBuilder  = new StringBuilder();
        // Runs once for each output line. For "Name of the output library: /p/bin/A.dll" the text
        // after the marker is trimmed, giving "/p/bin/A.dll". If the marker appears more than
        // once, the last line wins.
        process.OutputDataReceived += (sender, e) =>
                                      {
                                          if (!string.IsNullOrEmpty(e.Data))
                                          {
                                              outputBuilder.AppendLine(e.Data);

                                              if (e.Data.Contains("Name of the output library: "))
                                              {
                                                  finalAssemblyPath = e.Data.Split("Name of the output library: ")[1].Trim();
                                                  Console.WriteLine("Output library: " + finalAssemblyPath);
                                              }
                                          }
                                      };

        process.ErrorDataReceived += (sender, e) =>
                                     {
                                         if (!string.IsNullOrEmpty(e.Data))
                                             errorBuilder.AppendLine(e.Data);
                                     };

        process.Start();
        // Both streams are read asynchronously, so a full pipe on either one cannot stall the
        // child process.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // WaitForExit with no timeout also waits for the redirected streams to finish, so both
        // builders are complete afterwards.
        process.WaitForExit();

        var buildResult = outputBuilder.ToString() + "\n" + errorBuilder.ToString();

        exitCode = process.ExitCode;

        // For the line "error CS1002: ; expected", the error group is "error CS1002" and the
        // message group is "; expected". The message runs to the end of the line.
        MatchCollection matches = Regex.Matches(buildResult, @"(?<error>error CS\d+): *(?<message>[^\n\r]*)");
        HashSet<string> messagesToPrint = new HashSet<string>();

        foreach (Match match in matches)
        {
            string errorCode    = match.Groups["error"].Value;
            string errorMessage = match.Groups["message"].Value;

            // Duplicates are detected by message text. The same text repeated in the output prints
            // once, while two different messages with the same code both print.
            if (messagesToPrint.Add(errorMessage))
            {
                Console.WriteLine($"Error Code: {errorCode}");
                Console.WriteLine($"Message: {errorMessage}");
                // The lookup uses the exact string "error CSnnnn". When an entry matches, its code
                // replaces the process exit code, so the last recognised error decides the result.
                var errorInfo = ExitCodesHandler.GetErrorInfo(errorCode);
                if (errorInfo != null)
                {
                    Console.WriteLine("Recommendation: " + errorInfo.Recommendation);
                    Console.WriteLine();
                    exitCode = errorInfo.ReturnErrorCode;
                }
            }
        }


        // Any non-zero code stops the run here, before packaging or validation.
        if (exitCode != 0)
        {
            Console.WriteLine($"{ErrorsCodes.Error}{exitCode}. {ErrorsCodes.AssemblyNotCreated}");
            return exitCode;
        }

        try
        {
            // Remove the tmp project file
            if (File.Exists(csproj))
                File.Delete(csproj);

            // Cleanup and prepare package directory
            CleanDirectory(_tempPackagePath);
            // The folder is recreated empty so the zip holds only this run's library.
            Directory.CreateDirectory(_tempPackagePath);

            // Create package file
            if (!string.IsNullOrEmpty(Arguments.PackagePath))
            {
                // The package entry is named after the library's file name without its extension.
                // For example, "/p/A.dll" gives "A", which is stored as "A.dll".
                PackageAssembly(finalAssemblyPath, Arguments.PackagePath, Path.GetFileNameWithoutExtension(finalAssemblyPath));
            }

            // Blocked is the default, so a token lookup that throws leads to the FreeTierUsage
            // exit code.
            var userTier = CSharpTierType.Blocked;
            try
            {
                userTier = TokenHelper.GetCSharpTier(Arguments.Token);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            // Validate the assembly
            var validationResult = ValidationManager.Validate(finalAssemblyPath);

            // Save manifest file
            File.Delete("out.zip");
            // Writes a .smat file into the folder that holds the package.
            await SaveManifest(validationResult.Manifest, finalAssemblyPath);

            // Cleanup package directory
            CleanDirectory(_tempPackagePath);
            Console.WriteLine();
            // The report is uploaded whatever the tier. It is awaited so the response status is
            // logged before Main returns.
            await PrepareAnalytic(validationResult);

            // Restricted uses the validation exit code, and Unrestricted or FullyUnlocked always
            // succeed. A tier value not listed here keeps the build's exit code of 0.
            switch (userTier)
            {
                case CSharpTierType.Blocked:
                    exitCode = Convert.ToInt32(StandardExitCodes.FreeTierUsage);
                    break;
                case CSharpTierType.Restricted:
                    exitCode = validationResult.ExitCode;
                    break;
                case CSharpTierType.Unrestricted:
                case CSharpTierType.FullyUnlocked:
                    exitCode = Convert.ToInt32(StandardExitCodes.Success);
                    break;
            }

            Console.WriteLine("Exit code: " + exitCode);
            if (exitCode == 0)
                Console.WriteLine(ErrorsCodes.Success);

            return exitCode;
        }
        catch (Exception e)
        {
            // This handler covers deleting the temporary project, packaging, validation, saving
            // the manifest and the upload.
            Console.WriteLine($"{ErrorsCodes.Error}{Convert.ToInt32(StandardExitCodes.ExceptionError)}." + e.ToString());
            CleanDirectory(_tempPackagePath);
            // Only an output directory that this run created is removed, so earlier results stay.
            if (outputCreated)
                CleanDirectory(Arguments.OutputDirectory);
            return Convert.ToInt32(StandardExitCodes.ExceptionError);
        }
    }

    #endregion

    #region Private Static Methods

    /// <summary>
    /// From here on, both Console.Out and Console.Error write to the log file instead of the
    /// terminal. AutoFlush makes each write reach the file at once.
    /// </summary>
    private static void SetupLogs()
    {
        _logStream = new FileStream(_logFilePath, FileMode.Create, FileAccess.Write);
        _logWriter = new StreamWriter(_logStream);
        _logWriter.AutoFlush = true;
        Console.SetOut(_logWriter);
        Console.SetError(_logWriter);
        Console.WriteLine($"Logs from {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC");
        Console.WriteLine();
    }

    /// <summary>
    /// Null or blank input returns empty, so Main skips creating a folder. A relative path is
    /// resolved against the current working directory.
    /// </summary>
    private static string ResolveOutputDirectory(string outputDirectory)
    {
        if (string.IsNullOrWhiteSpace(outputDirectory))
            return string.Empty;

        return Path.GetFullPath(outputDirectory);
    }

    /// <summary>
    /// Writes a copy named "_tmp" + the input's file name beside the input, so the input itself is
    /// never overwritten.
    /// </summary>
    private static string CreateProjectForBuild()
    {
        var filePath        = Arguments.InputProject.Trim();
        // For "/w/App.csproj" this gives "/w/_tmpApp.csproj".
        var modifiedCsproj  = Path.Combine(Path.GetDirectoryName(filePath), "_tmp" + Path.GetFileName(filePath));
        var document        = XDocument.Load(filePath);
        if (document == null)
            return string.Empty;

        // Using the root's own default namespace lets element lookups match projects with or
        // without an MSBuild namespace.
        var csprojNamespace = document.Root.GetDefaultNamespace();

        // Only a plural TargetFrameworks element whose value is exactly "net9.0" is changed. A
        // list such as "net8.0;net9.0" is left alone, and the loop stops after the first change.
        foreach (var targetFrameworkElement in document.Descendants(csprojNamespace + "TargetFrameworks"))
        {
            if (targetFrameworkElement.Value == "net9.0")
            {
                targetFrameworkElement.Value = "net8.0";
                break;
            }
        }

        foreach (var propertyGroup in document.Descendants(csprojNamespace + "WarningsAsErrors"))
        {
            // Example: "CA1416; CS0618;$(WarningsAsErrors)" becomes "CS0618". Entries are trimmed
            // before comparison, and empty entries are dropped.
            var warnings = propertyGroup.Value
                                        .Split([';'], StringSplitOptions.RemoveEmptyEntries)
                                        .Select(w => w.Trim())
                                        .Where(w => w != "CA1416" && w != "$(WarningsAsErrors)" && w != "$(InformationalAboutObsoletes)");
            propertyGroup.Value = string.Join(";", warnings);
        }

        document.Save(modifiedCsproj);
        return modifiedCsproj;
    }

    /// <summary>
    /// Deletes the folder recursively. A failure is logged instead of thrown, so calls from the
    /// catch block cannot raise a second exception.
    /// </summary>
    private static void CleanDirectory(string directory)
    {
        if (string.IsNullOrWhiteSpace(directory))
            return;

        if (Directory.Exists(directory))
        {
            try
            {
                Directory.Delete(directory, true);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to clean temp dir: " + directory + ". Error: " + e.Message);
            }
        }
    }

    private static void PackageAssembly(string assemblyPath, string outputPath, string outputName)
    {
        // File.Copy without overwrite throws if the target exists, which is why Main clears the
        // staging folder first.
        File.Copy(assemblyPath, _tempPackagePath + "/" + outputName + ".dll");
        Compress(new DirectoryInfo(_tempPackagePath), _tempPackagePath);
        // Compress saves out.zip in the working directory. A package from an earlier run is replaced.
        File.Copy("out.zip", outputPath, true);
    }

    /// <summary>
    /// Packs only the folder's top-level files, each at the zip root because of the "" entry path.
    /// directoryPath is used only in the log line.
    /// </summary>
    private static void Compress(DirectoryInfo directorySelected, string directoryPath)
    {
        FileInfo[] files = directorySelected.GetFiles();
        Console.WriteLine("packaging: " + directoryPath + "/" + directorySelected.FullName);
        using (ZipFile zip = new ZipFile())
        {
            foreach (FileInfo fileToCompress in files)
            {
                zip.AddFile(fileToCompress.FullName, "");
            }

            // A relative name, so out.zip is written to the current working directory.
            // PackageAssembly and Main depend on that location.
            zip.Save("out.zip");
        }
    }

    private static async Task SaveManifest(ScriptingManifest manifest, string finalAssemblyPath)
    {
        if (string.IsNullOrEmpty(Arguments.PackagePath))
            return;

        // The package's file name is removed to get its folder. For example, "/out/pkg.zip" gives
        // "/out/", and a library A.dll then produces "/out/A.smat".
        var actualPackageFolderPath = Arguments.PackagePath.Replace(Path.GetFileName(Arguments.PackagePath) ?? "", "");
        var outputName = Path.GetFileNameWithoutExtension(finalAssemblyPath);
        var manifestFileName = Path.Combine(actualPackageFolderPath, outputName + ".smat");
        var json = JsonSerializer.Serialize(manifest);
        await File.WriteAllTextAsync(manifestFileName, json);
    }

    /// <summary>
    /// Null fields are omitted and the JSON is indented. The upload carries the validation exit
    /// code, not the tier-based code that Main returns.
    /// </summary>
    private static async Task PrepareAnalytic(ValidationManager.ValidationResult result)
    {
        JsonSerializerOptions options = new ()
                                        {
                                            WriteIndented = true,
                                            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                                        };

        var message = "Sample scan: " + JsonSerializer.Serialize(result.Manifest, options);

        await NetworkManager.LogUpload(result.ExitCode, Arguments.AdditionalInfo, message, Arguments.Token, Arguments.ServerForItems);
    }

    #endregion
}
