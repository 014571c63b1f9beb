/*
 * Each account is stored as JSON under the key prefix plus the user name, with the password kept
 * only as a hash; an offline login hashes the typed password and compares the result with the
 * stored hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using TelneRen.Utils;
using UnityEngine;

/// <summary>
/// Accounts that logged in online, kept in PlayerPrefs so that they can log in offline.
/// </summary>
public class LocalAccountManager : MonoSingleton<LocalAccountManager>
{
    private const string AccountKey = "gallanix.account.";

    [Serializable]
    public class AccountData
    {
        public int userId;
        public string userName;
        public string passwordHash;
    }

    /// <summary>
    /// A name that is already stored is overwritten with the new id and hash.
    /// </summary>
    public void AddUser(string userName, string password, int userId)
    {
        AccountData account = new AccountData { userId = userId, userName = userName, passwordHash = Hash(password) };
        PlayerPrefs.SetString(AccountKey + userName, JsonUtility.ToJson(account));
        PlayerPrefs.Save();
    }

    public bool UserIdExists(string userName)
    {
        return PlayerPrefs.HasKey(AccountKey + userName);
    }

    public bool CheckUserLogin(string userName, string password)
    {
        // The existence check runs first, so a name that was never stored returns false without
        // its entry being read.
        return UserIdExists(userName) && GetUserAccount(userName).passwordHash == Hash(password);
    }

    public AccountData GetUserAccount(string userName)
    {
        return JsonUtility.FromJson<AccountData>(PlayerPrefs.GetString(AccountKey + userName));
    }

    private static string Hash(string password)
    {
        // SHA-256 of the UTF-8 bytes, encoded as Base64: the same password always gives the same
        // 44-character string.
        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
    }
}
