// Stand-in for the audit-log server, which can't be had here: it takes the scan reports that the
// tool posts, appends each to audit_logs.txt in its working directory and prints it.
using System.Net;
using System.Text;
using System.Text.Json;

var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
if (!prefix.EndsWith('/'))
    prefix += "/";

var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine("Audit-log stand-in listening on " + prefix);

while (true)
{
    var context = listener.GetContext();
    var request = context.Request;

    if (request.HttpMethod != "POST" || request.Url?.AbsolutePath != "/api/scripting-audit/logs")
        context.Response.StatusCode = 404;
    else if (string.IsNullOrEmpty(request.Headers["Authorization"]))
        context.Response.StatusCode = 401;
    else
        context.Response.StatusCode = Append(new StreamReader(request.InputStream).ReadToEnd()) ? 200 : 400;

    context.Response.Close();
}

static bool Append(string body)
{
    try
    {
        using var json = JsonDocument.Parse(body);
        var root = json.RootElement;
        var code = root.GetProperty("code").GetInt32();
        var additionalInfo = root.GetProperty("additional_info").GetString();
        var message = Encoding.UTF8.GetString(Convert.FromBase64String(root.GetProperty("message").GetString()!));

        var entry = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC, code: {code}, additional_info: {additionalInfo}{Environment.NewLine}{message}{Environment.NewLine}";
        File.AppendAllText("audit_logs.txt", entry);
        Console.WriteLine(entry);
        return true;
    }
    catch (Exception)
    {
        return false;
    }
}
