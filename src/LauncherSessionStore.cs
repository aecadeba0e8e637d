using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

/// <summary>
/// Stores an account name and session token as JSON, encrypted with Windows data protection for the
/// current user and tied to a scope string. Load returns null on any failure, and callers treat
/// that as having no stored session.
/// </summary>
public static class LauncherSessionStore
{
    /// <summary>
    /// A different scope gives different entropy, so a file saved under one scope does not decrypt
    /// under another.
    /// </summary>
    private static byte[] Entropy(string scope)
    {
        using (SHA256 digest = SHA256.Create())
        {
            return digest.ComputeHash(Encoding.UTF8.GetBytes(
                "RequiemLauncher/session/v1/" + scope));
        }
    }

    public static void Save(string path, string scope, string account, string session)
    {
        var serializer = new JavaScriptSerializer();
        var values = new Dictionary<string, string>
        {
            {"account", account},
            {"session", session}
        };
        byte[] payload = Encoding.UTF8.GetBytes(serializer.Serialize(values));
        byte[] protectedPayload = ProtectedData.Protect(
            payload, Entropy(scope), DataProtectionScope.CurrentUser);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Writes to a temporary file first, then replaces or moves it into place, so an
        // interrupted write does not corrupt an existing session file.
        string candidate = path + ".tmp";
        File.WriteAllBytes(candidate, protectedPayload);
        if (File.Exists(path))
            File.Replace(candidate, path, null);
        else
            File.Move(candidate, path);
    }

    public static Dictionary<string, string> Load(string path, string scope)
    {
        // Any failure returns null: a missing file, a different Windows user or scope, malformed
        // JSON, or a missing key.
        try
        {
            byte[] payload = ProtectedData.Unprotect(
                File.ReadAllBytes(path), Entropy(scope), DataProtectionScope.CurrentUser);
            var values = new JavaScriptSerializer()
                .Deserialize<Dictionary<string, string>>(Encoding.UTF8.GetString(payload));
            // Account names must be 3–24 letters, digits or underscores, and sessions exactly 22
            // characters that may also include hyphens; anything else is treated as no session.
            if (!Regex.IsMatch(values["account"], "^[A-Za-z0-9_]{3,24}$") ||
                !Regex.IsMatch(values["session"], "^[A-Za-z0-9_-]{22}$"))
                return null;
            return values;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static void Delete(string path)
    {
        // Errors are swallowed, so an absent or locked file does not stop the caller.
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch (Exception)
        {
        }
    }
}
