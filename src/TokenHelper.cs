/*
 * Reads a tier claim from the second dot-separated segment of a token. It decodes that segment
 * from URL-safe Base64 into JSON through SerializeHelper and maps the claim to CSharpTierType.
 * Blocked is returned when the token is missing or malformed or names no matching value.
 */
namespace BelveFen
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;

  public class TokenHelper
  {
    public static CSharpTierType GetCSharpTier(string token)
    {
      TokenObject body = DecodeTokenBody(token);
      if (body == null || string.IsNullOrEmpty(body.CSharpTier))
        return CSharpTierType.Blocked;

      // Matching ignores case.
      if (Enum.TryParse<CSharpTierType>(body.CSharpTier, true, out CSharpTierType result))
        return result;

      return CSharpTierType.Blocked;
    }

    private static TokenObject DecodeTokenBody(string token, Dictionary<string, string> replaceDictionary = null)
    {
      if (string.IsNullOrEmpty(token))
        return null;

      try
      {
        // A token with no dot throws here, and the catch returns null.
        string base64Url = token.Split('.')[1];

        // Restores padding: a 10-character segment has remainder 2, so two = are added, while a
        // length divisible by 4 gives 4 and adds none.
        int missing = 4 - (base64Url.Length % 4);
        if (missing < 4) base64Url += new string('=', missing);

        if (replaceDictionary == null || replaceDictionary.Count <= 0)
        {
          replaceDictionary = new Dictionary<string, string>()
          {
            { "_", "/" },
            { "-", "+" }
          };
        }

        if (replaceDictionary != null || replaceDictionary.Count > 0)
        {
          foreach (var anon in replaceDictionary)
            base64Url = base64Url.Replace(anon.Key, anon.Value);
        }

        TokenObject result = SerializeHelper.DeserializeFromBase64String<TokenObject>(base64Url);
        return result;
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return null;
    }

    [Serializable]
    public class TokenObject
    {
      public string CSharpTier;
    }
  }
}
