/*
 * Converts between objects, JSON text, byte arrays and Base64 strings in layers. SerializeObject
 * and DeserializeObject handle JSON through Newtonsoft.Json, and GetBytes and GetString turn text
 * into bytes with UTF-8 unless an encoding is given. The Base64 methods wrap Convert, and the
 * composite methods chain these layers: SerialiseToBase64String(object) goes object to JSON to
 * bytes to Base64, and DeserializeFromBase64String<T> reverses that. The conversion methods treat
 * null, empty or blank input as absent and catch every exception, printing it to the console.
 * Either way they return null or default, so a failure reaches the caller only as a missing
 * result.
 */
namespace BelveFen
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Text;

  using Newtonsoft.Json;

  public static class SerializeHelper
  {
    public static string ToBase64String(byte[] data, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        // An empty array gives null, not an empty string.
        if (data == null || data.Length == 0)
          return null;

        return System.Convert.ToBase64String(data);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }

    /// <summary>
    /// Returns the UTF-8 bytes of obj's JSON: it serializes obj, Base64-encodes those bytes and
    /// decodes them again, so an object with CSharpTier "x" yields the bytes of {"CSharpTier":"x"}.
    /// </summary>
    public static byte[] FromBase64String(object obj, bool isCheckSerializable = true, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (obj == null)
          return null;

        string s = SerialiseToBase64String(obj, null, isCheckSerializable, caller, file, sourceLineNumber);
        return FromBase64String(s, caller, file, sourceLineNumber);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }

    public static byte[] FromBase64String(string value, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        // Malformed Base64 throws FormatException, which the catch turns into null.
        if (string.IsNullOrWhiteSpace(value))
          return null;

        return System.Convert.FromBase64String(value);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }
    public static T DeserializeObject<T>(string value, int maxDepth = 7, bool isCheckSerializable = true, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(value))
          return default;

        // Tests the [Serializable] flag on T, not whether JSON.NET can handle T; an unmarked type
        // throws here and the method returns default.
        if (isCheckSerializable && !typeof(T).IsSerializable)
          throw new Exception($"{typeof(T)} is not marked as serializable.");

        // The Error callback leaves errors unhandled, so bad JSON still throws and ends in
        // default. Null JSON values leave members at their defaults, unknown properties are
        // skipped, and $type hints never choose types. Nesting deeper than maxDepth throws.
        return JsonConvert.DeserializeObject<T>(value, new JsonSerializerSettings
        {
          Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs c) { },
          NullValueHandling = NullValueHandling.Ignore,
          MissingMemberHandling = MissingMemberHandling.Ignore,
          TypeNameHandling = TypeNameHandling.None,
          MaxDepth = maxDepth
        });
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return default;
    }
    public static T DeserializeObject<T>(byte[] value, Encoding encoding = null, int maxDepth = 5, bool isCheckSerializable = true, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (value == null || value.Length == 0)
          return default;

        // Decodes the bytes to text first, UTF-8 by default, and passes a default depth of 5
        // against 7 for the string overload.
        return DeserializeObject<T>(GetString(value, encoding, caller, file, sourceLineNumber), maxDepth, isCheckSerializable, caller, file, sourceLineNumber);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return default;
    }

    public static string DeserializeFromBase64String(string value, Encoding encoding = null, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(value))
          return null;

        byte[] data = FromBase64String(value, caller, file, sourceLineNumber);
        // Returns decoded text, not an object; SerialiseFromBase64String performs the same steps.
        return GetString(data, encoding, caller, file, sourceLineNumber);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }

    public static T DeserializeFromBase64String<T>(string value, Encoding encoding = null, int maxDepth = 5, bool isCheckSerializable = true, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(value))
          return default;

        // If the Base64 fails to decode, json is null, which DeserializeObject treats as absent
        // and answers with default.
        string json = DeserializeFromBase64String(value, encoding, caller, file, sourceLineNumber);
        return DeserializeObject<T>(json, maxDepth, isCheckSerializable, caller, file, sourceLineNumber);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return default;
    }

    public static string SerializeObject(object value, bool isCheckSerializable = true, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (value == null)
          return null;

        // Applies the same [Serializable] gate to the runtime type of value; serialization uses
        // Newtonsoft's default settings.
        if (isCheckSerializable && !value.GetType().IsSerializable)
          throw new Exception($"{value?.GetType()} is not marked as serializable.");

        return JsonConvert.SerializeObject(value);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }

    public static string SerialiseToBase64String(object value, Encoding encoding = null, bool isCheckSerializable = true, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (value == null)
          return null;

        // A string whose static type is object takes this path and is JSON-quoted first, whereas
        // the string overload below encodes its text unquoted.
        byte[] data = GetBytes(value, encoding, isCheckSerializable, caller, file, sourceLineNumber);
        return ToBase64String(data, caller, file, sourceLineNumber);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }

    public static string SerialiseToBase64String(string value, Encoding encoding = null, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        // Blank text returns null rather than the Base64 of its bytes.
        if (string.IsNullOrWhiteSpace(value))
          return null;
        
        byte[] data = GetBytes(value, encoding, caller, file, sourceLineNumber);
        return ToBase64String(data, caller, file, sourceLineNumber);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }

    public static string SerialiseFromBase64String(string value, Encoding encoding = null, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(value))
          return null;

        byte[] data = FromBase64String(value, caller, file, sourceLineNumber);
        return GetString(data, encoding, caller, file, sourceLineNumber);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }

    public static string TrimString(string value, int substring = 8, char trimChar = '*')
    {
      // Keeps the first substring characters and appends three trimChar: abcdefghij gives
      // abcdefgh***. A value of exactly 8 characters still gains the suffix; shorter or blank
      // values return unchanged.
      if (!string.IsNullOrWhiteSpace(value) && value.Length >= substring)
        return value.Substring(0, substring) + new string(trimChar, 3);

      return value;
    }

    /// <summary>
    /// Accepts the formats the Guid constructor parses; null or unparsable input throws and yields
    /// false.
    /// </summary>
    public static bool IsValidGuid(string guid)
    {
      try
      {
        Guid value = new Guid(guid);
      }
      catch
      {
        return false;
      }

      return true;
    }

    public static string GetString(byte[] value, Encoding encoding = null, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (value == null || value.Length == 0)
          return null;

        // Pass the encoding used with GetBytes to recover the original text.
        if (encoding == null)
          encoding = Encoding.UTF8;

        return encoding.GetString(value);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }

    public static byte[] GetBytes(object value, Encoding encoding = null, bool isCheckSerializable = true, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (value == null)
          return null;

        // If the type is not [Serializable] or serialization fails, json is null and the string
        // overload returns null.
        string json = SerializeObject(value, isCheckSerializable, caller, file, sourceLineNumber);
        return GetBytes(json, encoding, caller, file, sourceLineNumber);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }

    public static byte[] GetBytes(string value, Encoding encoding = null, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(value))
          return null;

        if (encoding == null)
          encoding = Encoding.UTF8;

        return encoding.GetBytes(value);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }
  }
}
