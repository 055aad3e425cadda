/*
 * Shared configuration constants: an AES key built lazily as a SecureString, and a relative config
 * file path built from a folder and a file name.
 */
using System.IO;
using System.Security;

namespace Kiosk.Touchless.Share.Constants;

public static class ConfigConstant
{
    private static SecureString _aesKey;
    public static SecureString AesKey
    {
        get
        {
            // Built on first access; later reads return the same SecureString instance.
            if (_aesKey != null)
                return _aesKey;
            _aesKey = new SecureString();
            var key = "AES_KEY_PLACEHOLDER";
            foreach (var c in key)
            {
                _aesKey.AppendChar(c);
            }
            return _aesKey;
        }
    }

    public static string ConfigName = "Config.json";

    public static string ConfigFolder = "Configs";

    public static string ConfigPath()
    {
        return Path.Combine(ConfigFolder, ConfigName);
    }
}
