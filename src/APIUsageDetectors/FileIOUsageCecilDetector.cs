/*
 * Lists file-system APIs from System.IO, reported under the FileIO flag: the static File,
 * Directory and Path helpers, FileInfo and DirectoryInfo instance members, and reader, writer and
 * stream calls. It is the only detector in the document without a BlockedNamespaces override, so
 * all its entries are per-type method or constructor names. Both getters allocate new collections
 * on every read.
 */
using System.Collections.Generic;
using Mono.Cecil;

namespace BelveFen.APIUsageDetectors;

/// <summary>
/// Detects usage of FileIO
/// </summary>
public class FileIOUsageCecilDetector : BaseAPIUsageCecilDetector
{
	public override string DetectorType => "FILE_IO";
	public override ApiUsageFlags ExitCode => ApiUsageFlags.FileIO;
	public override string Description => "File input and output (read and write)";

	/// <summary>
	/// FileStream appears in both tables: its construction is listed here under its short type
	/// name, and its Dispose method is listed in BlockedMethods.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
	{
		["System.IO.FileStream"] = new HashSet<string> { "FileStream" },
	};

	/// <summary>
	/// Async variants are listed under their own names, for example ReadAllTextAsync next to
	/// ReadAllText, because each is a distinct method name. The Path entries include string-only
	/// helpers such as Combine and GetExtension alongside calls that reach the disk. StreamWriter's
	/// WriteAsync, WriteLineAsync and FlushAsync are also listed by NetworkingUsageCecilDetector,
	/// so the same call names appear in the tables of two detectors.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
	{
		// File operations (full access to file system)
		["System.IO.File"] = new HashSet<string>
		{
			"Copy", "Move", "Delete", "WriteAllText", "WriteAllBytes",
			"AppendText", "Create", "CreateText",
			"ReadAllText", "ReadAllBytes", "ReadAllLines", "ReadLines",
			"WriteAllLines", "WriteAllLinesAsync",
			"AppendAllText", "AppendAllLines", "AppendAllBytes",
			"CopyAsync", "MoveAsync", "DeleteAsync",
			"WriteAllTextAsync", "WriteAllBytesAsync",
			"AppendTextAsync", "AppendAllTextAsync",
			"AppendAllLinesAsync", "AppendAllBytesAsync",
			"CreateAsync", "CreateTextAsync",
			"ReadAllTextAsync", "ReadAllBytesAsync", "ReadAllLinesAsync",
			"OpenRead", "OpenText", "OpenWrite", "Open",
		},

		// Directory operations
		["System.IO.Directory"] = new HashSet<string>
		{
			"CreateDirectory", "Delete", "Move",
			"CreateDirectoryAsync", "DeleteAsync", "MoveAsync",
			"GetFiles", "GetFilesAsync", "GetDirectories",
			"GetDirectoriesAsync",
			"CreateEmptyDirectory"
		},

		// Full File instance access
		["System.IO.FileInfo"] = new HashSet<string>
		{
			"Delete", "CopyTo", "MoveTo", "Open", "OpenRead", "OpenText", "OpenWrite",
			"Create", "CreateText", "Append"
		},

		// Full Directory instance access
		["System.IO.DirectoryInfo"] = new HashSet<string>
		{
			"Create", "Delete", "MoveTo", "GetFiles", "GetDirectories"
		},

		// Path operations
		["System.IO.Path"] = new HashSet<string>
		{
			"Combine", "GetFullPath", "GetDirectoryName", "GetFileName",
			"GetExtension", "ChangeExtension", "Join",
			"GetTempFileName", "GetTempPath", "Exists",
			"GetFileNameWithoutExtension",
			"GetPathRoot", "GetRelativePath", "GetTempPath",
			"GetRandomFileName", "IsPathRooted", "HasValidPath"
		},

		// Stream operations
		["System.IO.FileStream"] = new HashSet<string> { "Dispose" },
		["System.IO.StreamReader"] = new HashSet<string>
		{
			"ReadLine", "ReadToEnd", "Read", "ReadLines",
			"ReadAsync", "ReadLineAsync", "ReadToEndAsync"
		},
		["System.IO.StreamWriter"] = new HashSet<string>
		{
			"Write", "WriteLine", "Flush", "WriteAsync", "WriteLineAsync", "FlushAsync"
		},
		["System.IO.Stream"] = new HashSet<string>
		{
			"ReadAsync", "WriteAsync", "CopyToAsync", "CopyAsync"
		}
	};
}
