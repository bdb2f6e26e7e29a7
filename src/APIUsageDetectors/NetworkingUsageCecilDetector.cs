/*
 * Lists networking APIs, reported under the Networking flag: HttpClient and its handler chain, raw
 * sockets, WebClient, and ServicePoint settings. It overrides all four tables of
 * BaseAPIUsageCecilDetector (namespaces, methods, constructors and properties), and each is
 * rebuilt as a new collection on every read.
 */
using System.Collections.Generic;
using Mono.Cecil;

namespace BelveFen.APIUsageDetectors;

/// <summary>
/// Detector for networking and external communication
/// These APIs can send data to external servers or receive external commands
/// </summary>
public class NetworkingUsageCecilDetector : BaseAPIUsageCecilDetector
{
	public override string DetectorType => "NETWORKING";
	public override ApiUsageFlags ExitCode => ApiUsageFlags.Networking;
	public override string Description => "Networking and external communication detected";
	protected override HashSet<string> BlockedNamespaces => new()
	{
		"System.Net",
		"System.Net.Http",
		"System.Net.Sockets"
	};
    
	/// <summary>
	/// SendAsync is listed under HttpClient, HttpMessageInvoker and HttpMessageHandler. HttpClient
	/// derives from HttpMessageInvoker, and each of these types has its own key. The StreamWriter
	/// entry repeats names from FileIOUsageCecilDetector's table, and System.IO is not among this
	/// detector's namespaces.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
	{
		// HTTP client
		["System.Net.Http.HttpClient"] = new HashSet<string> { "GetAsync", "PostAsync", "PutAsync", "DeleteAsync", "SendAsync" },
		["System.Net.Http.HttpMessageInvoker"] = new HashSet<string> { "SendAsync", "Send" },
		["System.Net.Http.HttpMessageHandler"] = new HashSet<string> { "SendAsync", "Send" },
		["System.IO.StreamWriter"] = new HashSet<string> { "WriteAsync", "WriteLineAsync", "FlushAsync" },
	};
    
	/// <summary>
	/// Constructor entries use the short type name. HttpClient has no constructor entry here and is
	/// listed only through its methods.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
	{
		// Raw socket initialization
		["System.Net.Sockets.Socket"] = new HashSet<string> { "Socket" },
		["System.Net.Sockets.TcpListener"] = new HashSet<string> { "TcpListener" },
		["System.Net.Sockets.TcpClient"] = new HashSet<string> { "TcpClient" },

		// Web clients
		["System.Net.ServicePoint"] = new HashSet<string> { "ServicePoint" },
		["System.Net.WebClient"] = new HashSet<string> { "WebClient" },
	};

	/// <summary>
	/// Property authority for networking objects.
	/// Blocks infrastructure setup properties (headers, policies, endpoints).
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedProperties => new()
	{
		["System.Net.WebClient"] = new HashSet<string> { "Headers" },
		["System.Net.ServicePointManager"] = new HashSet<string> { "DefaultPersistentConnectionInactivityTimeout", "SecurityProtocol", "ServerCertificateValidationCallback" },
		["System.Net.ServicePoint"] = new HashSet<string> { "RecvWindowSize", "Address", "MaxIdleTime", "PersistentConnectionInactivityTimeout" },
	};
}
