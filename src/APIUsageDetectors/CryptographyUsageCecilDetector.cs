/*
 * Configures the base Cecil scanner to flag cryptography use. It sets the label and the exit flag
 * and fills the namespace, method, property and constructor tables that RelevantDetections reads.
 * Recommendation and IsPInvoke keep their base values, so this detector adds no recommendation
 * text and reports no P/Invoke declarations.
 */
namespace BelveFen.APIUsageDetectors
{
  using System.Collections.Generic;

  public class CryptographyUsageCecilDetector : BaseAPIUsageCecilDetector
  {
    public override string DetectorType => "cryptography";
    public override ApiUsageFlags ExitCode => ApiUsageFlags.Cryptography;
    public override string Description => "This is likely a positive flag for script obfuscation, possibly for Remote Kill Switch restrictions. If the plugin wants to stop doing something they should just do that, and it's fine.";

    /// <summary>
    /// Covers System.Security.Cryptography and every namespace below it. Any reference whose
    /// outermost type lives there is reported as namespace use before the tables below are looked
    /// up.
    /// </summary>
    protected override HashSet<string> BlockedNamespaces => new HashSet<string>
    {
      "System.Security.Cryptography"
    };

    /// <summary>
    /// Keys are compared with the declaring type's FullName and values with the exact IL method
    /// name. A call is therefore listed under the type that declares the method, e.g.
    /// sha.ComputeHash(data) matches the HashAlgorithm entry.
    /// </summary>
    protected override Dictionary<string, HashSet<string>> BlockedMethods => new Dictionary<string, HashSet<string>>
    {
      { "System.Security.Cryptography.MACTripleDES", new HashSet<string> { "Create" } },
      { "System.Security.Cryptography.MD5CryptoServiceProvider", new HashSet<string> { "Create" } },
      { "System.Security.Cryptography.RijndaelManaged", new HashSet<string> { "Create" } },
      { "System.Security.Cryptography.RIPEMD160Managed", new HashSet<string> { "Create" } },
      { "System.Security.Cryptography.AesCryptoServiceProvider", new HashSet<string> { "Create", "TransformBlock", "TransformFinalBlock", "CreateDecryptor", "CreateEncryptor" } },
      { "System.Security.Cryptography.AesManaged", new HashSet<string> { "Create", "CreateDecryptor", "CreateEncryptor" } },
      { "System.Security.Cryptography.DESCryptoServiceProvider", new HashSet<string> { "Create", "CreateDecryptor", "CreateEncryptor" } },
      { "System.Security.Cryptography.TransformBlock", new HashSet<string> { "Create" } },
      { "System.Security.Cryptography.RandomNumberGenerator", new HashSet<string> { "Create", "GetBytes" } },
      { "System.Security.Cryptography.SHA1Managed", new HashSet<string> { "Create" } },
      { "System.Security.Cryptography.ProtectedData", new HashSet<string> { "Protect", "Unprotect" } },
      { "System.Security.Cryptography.HashAlgorithm", new HashSet<string> { "ComputeHash", "ComputeHashAsync", "TransformBlock",
        "TransformFinalBlock" } },
      { "System.Security.Cryptography.SymmetricAlgorithm", new HashSet<string> { "ComputeKey", "ComputeKey.IfNotKnown", "EncryptCbc", "DecryptCbc" } },
      { "System.Security.Cryptography.Rfc2898DeriveBytes", new HashSet<string> { "Pbkdf2", "CryptDeriveKey" } },
      { "System.Security.Cryptography.CryptoStream", new HashSet<string> { "FlushFinalBlock" } }
    };

    /// <summary>
    /// Names are stored without accessor prefix; reading HashAlgorithm.Hash compiles to get_Hash,
    /// which IsBlocked strips to Hash.
    /// </summary>
    protected override Dictionary<string, HashSet<string>> BlockedProperties => new Dictionary<string, HashSet<string>>
    {
      { "System.Security.Cryptography.HashAlgorithm", new HashSet<string> { "HashSize", "Hash" } },
      { "System.Security.Cryptography.SymmetricAlgorithm", new HashSet<string> { "KeySize" } }
    };

    /// <summary>
    /// Looked up on newobj by the constructed type's FullName, with each set compared to the short
    /// type name that ResolveTypeMetadata produces for constructors.
    /// </summary>
    protected override Dictionary<string, HashSet<string>> BlockedConstructors => new Dictionary<string, HashSet<string>>
    {
      { "System.Security.Cryptography.RSACryptoServiceProvider", new HashSet<string> { ".ctor" } },
      { "System.Security.Cryptography", new HashSet<string> { ".ctor" } },
    };
  }
}
