using System.Security.Cryptography;
using System.Text;

namespace BrateNex.Database.Encryption;

/// <summary>
/// Builds the database password from this machine and user, so no secret is kept in the code.
/// </summary>
public static class SqlCipherKey
{
    public static string BuildKey()
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{Environment.MachineName}|{Environment.UserName}|IonDatabase")));
    }
}
