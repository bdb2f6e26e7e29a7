/*
 * Lists the SqlClient and OleDb database APIs this detector flags, reported under the
 * DatabaseAccess flag with the tag "DATABASE". It overrides four lookup tables of
 * BaseAPIUsageCecilDetector: whole namespaces, and methods, properties and constructors per type,
 * each keyed by a full type name. Every getter builds a new collection on each read, so a caller
 * that edits a returned set changes nothing for the next read.
 */
using System.Collections.Generic;
using Mono.Cecil;

namespace BelveFen.APIUsageDetectors;

/// <summary>
/// Concrete detector for direct database access and management.
/// Detects connection establishment, command execution, readers and transactions.
/// </summary>
public class DatabaseUsageCecilDetector : BaseAPIUsageCecilDetector
{
	public override string DetectorType => "DATABASE";
	public override ApiUsageFlags ExitCode => ApiUsageFlags.DatabaseAccess;
	public override string Description => "Direct database access and management operations";
	/// <summary>
	/// Covers the two provider namespaces whose types fill most of the tables below.
	/// System.Transactions is not in this set and appears only as the Transaction key in
	/// BlockedMethods.
	/// </summary>
	protected override HashSet<string> BlockedNamespaces => new HashSet<string>
	{
		"System.Data.SqlClient",
		"System.Data.OleDb"
	};

	/// <summary>
	/// Keys are full type names and values are metadata method names. ".ctor" names an instance
	/// constructor, and "set_Current" is the setter the compiler emits for the Transaction.Current
	/// property, so assignment to that property is listed here as a method rather than in
	/// BlockedProperties. SqlConnection and OleDbConnection constructors appear here as ".ctor",
	/// while command, adapter and reader constructors are listed in BlockedConstructors under their
	/// short type names.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedMethods => new()
	{
		["System.Data.SqlClient.SqlConnection"] = new HashSet<string> { ".ctor", "CreateCommand", "EnlistDistributedTransaction" },
		["System.Data.OleDb.OleDbConnection"] = new HashSet<string> { ".ctor", "CreateCommand", "EnlistDistributedTransaction", "Open", "OpenAsync" },
		["System.Data.SqlClient.SqlCommand"] = new HashSet<string> { "ExecuteNonQuery", "ExecuteScalar" },
		["System.Data.OleDb.OleDbCommand"] = new HashSet<string> { "ExecuteNonQuery", "ExecuteScalar", "ExecuteReader" },
		["System.Data.SqlClient.SqlDataReader"] = new HashSet<string> { "Read", "ReadAsync" },
		["System.Data.OleDb.OleDbDataReader"] = new HashSet<string> { "Read", "ReadAsync" },
		["System.Data.SqlClient.SqlTransaction"] = new HashSet<string> { ".ctor", "Save" },
		["System.Data.OleDb.OleDbTransaction"] = new HashSet<string> { ".ctor" },
		["System.Transactions.Transaction"] = new HashSet<string> { "set_Current" }
	};

	/// <summary>
	/// Property authority for database objects.
	/// Blocks command Connection and ConnectionString (credential exposure).
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedProperties => new()
	{
		["System.Data.SqlClient.SqlCommand"] = new HashSet<string> { "Connection" },
		["System.Data.OleDb.OleDbCommand"] = new HashSet<string> { "Connection" },
		["System.Data.SqlClient.SqlConnection"] = new HashSet<string> { "ConnectionString" },
		["System.Data.OleDb.OleDbConnection"] = new HashSet<string> { "ConnectionString" }
	};

	/// <summary>
	/// Constructor authority for core database capabilities.
	/// Blocks command/adapter initialization, reader factories and bulk-copy setups.
	/// </summary>
	protected override Dictionary<string, HashSet<string>> BlockedConstructors => new()
	{
		["System.Data.SqlClient.SqlCommand"] = new HashSet<string> { "SqlCommand" },
		["System.Data.OleDb.OleDbCommand"] = new HashSet<string> { "OleDbCommand" },
		["System.Data.SqlClient.SqlDataAdapter"] = new HashSet<string> { "SqlDataAdapter" },
		["System.Data.OleDb.OleDbDataAdapter"] = new HashSet<string> { "OleDbDataAdapter" },
		["System.Data.SqlClient.SqlBulkCopy"] = new HashSet<string> { "SqlBulkCopy" },
		["System.Data.SqlClient.SqlClientFactory"] = new HashSet<string> { "InstanceField" },
		["System.Data.OleDb.OleDbDataReader"] = new HashSet<string> { "OleDbDataReader" },
		["System.Data.SqlClient.SqlDataReader"] = new HashSet<string> { "SqlDataReader" }
	};
}
