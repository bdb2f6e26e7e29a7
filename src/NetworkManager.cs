/*
 * Posts the scan report as JSON to the server's scripting-audit log endpoint. The token is sent as
 * the raw Authorization header value.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace BelveFen;

public class NetworkManager
{
    #region Public Static Methods

    /// <summary>
    /// The message is Base64-encoded so it can sit inside the hand-built JSON string without
    /// quoting. additionalInfo is JSON-escaped.
    /// </summary>
    public static async Task LogUpload(int code, string additionalInfo, string message, string token, string server)
    {
        var data = Encoding.UTF8.GetBytes(message);
        // JsonEncodedText escapes quotes and control characters, so additionalInfo cannot end the
        // string early. code is written as a bare number.
        var jsonContent = $"{{\"code\": {code}, \"additional_info\": \"{JsonEncodedText.Encode(additionalInfo)}\", \"message\": \"{Convert.ToBase64String(data)}\"}}";

        using var response = await SendPostRequest(server + "/api/scripting-audit/logs",
                                                   jsonContent,
                                                   token);

        Console.WriteLine("logging response status code: " + response.StatusCode.ToString());
    }

    #endregion

    #region Private Static Methods

    /// <summary>
    /// Each call creates and disposes its own HttpClient. SendAsync does not throw on an error
    /// status, so a failed upload only shows up as the logged status code.
    /// </summary>
    private static async Task<HttpResponseMessage> SendPostRequest(string url, string jsonContent, string authToken)
    {
        using var httpClient = new HttpClient();

        using var request = new HttpRequestMessage(HttpMethod.Post, url);
        request.Headers.Add("Accept", "application/json");
        request.Headers.Add("Authorization", authToken);

        request.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

        var response = await httpClient.SendAsync(request);

        return response;
    }

    #endregion
}
