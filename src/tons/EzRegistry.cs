/*
 * Stores settings under HKEY_CURRENT_USER\Software, in a company key with an application key
 * beneath it. Sections are subkeys of the application key, and settings are named values inside
 * them. Each typed Write or Get call opens its section on demand through GetSubRegKey, and
 * SetKeyItem or ReadKeyItem disposes that section key when the call is done. The company and
 * application keys stay open for the object's life and are closed by the finalizer. Failures are
 * caught, kept in lastException, and reported as false or null instead of being thrown.
 */
using Microsoft.Win32;

namespace tons;

public class EzRegistry
{
    /// <summary>
    /// Holds the exception from the latest failed call; a later successful call does not clear it.
    /// </summary>
    public Exception? lastException;
    private RegistryKey _Root_RegistryKey;
    private RegistryKey _Base_RegistryKey;
    public static RegistryKey RegitryCurrentUser = Registry.CurrentUser;
    /// <summary>
    /// Opened writable once, when the type is first used; every instance creates its company key
    /// beneath it.
    /// </summary>
    public static RegistryKey? RegitrySoftware = RegitryCurrentUser.OpenSubKey("Software", true);

    public RegistryKey RegBase => _Base_RegistryKey;

    /// <summary>
    /// Both names are lowercased, so "ABC" and "abc" reach the same key. Both keys stay open until
    /// Open or the finalizer closes them.
    /// </summary>
    public EzRegistry(string CompName, string AppName)
    {
        CompName = CompName.ToLower();
        AppName = AppName.ToLower();
        _Root_RegistryKey = RegitrySoftware.CreateSubKey(CompName);
        _Base_RegistryKey = _Root_RegistryKey.CreateSubKey(AppName);
    }

    ~EzRegistry()
    {
        _Base_RegistryKey.Close();
        _Root_RegistryKey.Close();
    }

    /// <summary>
    /// CreateSubKey opens the section or creates it, so a read also creates a missing section. The
    /// caller owns the returned key and must dispose it.
    /// </summary>
    private RegistryKey GetSubRegKey(string secName)
    {
        return _Base_RegistryKey.CreateSubKey(secName);
    }

    public void Flush()
    {
        _Base_RegistryKey.Flush();
    }

    /// <summary>
    /// Switches the base to another application key under the same company key, using the name as
    /// given. The new key is opened before the old one is closed, so a failure leaves the old base
    /// in place.
    /// </summary>
    public bool Open(string AppName)
    {
        try
        {
            RegistryKey previous = _Base_RegistryKey;
            _Base_RegistryKey = _Root_RegistryKey.CreateSubKey(AppName);
            previous.Close();
            _Root_RegistryKey.Flush();
            return true;
        }
        catch (Exception e)
        {
            lastException = e;
            return false;
        }
    }

    /// <summary>
    /// The section key is disposed whatever the outcome. SetValue picks the registry kind from the
    /// object: an int becomes a DWORD, a string becomes text and a byte array becomes binary. Other
    /// types, such as bool, uint and double, are saved as their ToString text.
    /// </summary>
    private bool SetKeyItem(string name, object? data, RegistryKey myKey)
    {
        name = name.ToLower();
        try
        {
            using (myKey) myKey.SetValue(name, data);
            return true;
        }
        catch (Exception e)
        {
            lastException = e;
            return false;
        }
    }

    /// <summary>
    /// Gives defV when the value is absent and null after an exception; the name is looked up as
    /// passed.
    /// </summary>
    private object? ReadKeyItem(string name, object? defV, RegistryKey myKey)
    {
        try
        {
            using (myKey) return myKey.GetValue(name, defV);
        }
        catch (Exception e)
        {
            lastException = e;
            return null;
        }
    }

    /// <summary>
    /// Every writer opens or creates the section, then saves under the lowercased key name.
    /// </summary>
    public bool WriteBool(string secName, string keyName, bool data) { return SetKeyItem(keyName, data, GetSubRegKey(secName)); }
    public bool WriteKey(string secName, string keyName, object? data) { return SetKeyItem(keyName, data, GetSubRegKey(secName)); }
    public bool WriteString(string secName, string keyName, string data) { return SetKeyItem(keyName, data, GetSubRegKey(secName)); }
    public bool WriteInt(string secName, string keyName, int data) { return SetKeyItem(keyName, data, GetSubRegKey(secName)); }
    public bool WriteDWORD(string secName, string keyName, uint data) { return SetKeyItem(keyName, data, GetSubRegKey(secName)); }
    public bool WriteDouble(string secName, string keyName, double data) { return SetKeyItem(keyName, data, GetSubRegKey(secName)); }
    /// <summary>
    /// Saves the bytes as the text made by ExtTools.GetHexStringFromBin; GetHex turns that text
    /// back into bytes.
    /// </summary>
    public bool WriteHex(string secName, string keyName, byte[] data) { return SetKeyItem(keyName, ExtTools.GetHexStringFromBin(data, 0, -1), GetSubRegKey(secName)); }

    /// <summary>
    /// The typed getters convert whatever GetValue returns with Convert, which also parses the text
    /// form that non-int values are saved in. After a failed read, the null result converts to
    /// false or zero.
    /// </summary>
    public bool GetBool(string secName, string keyName, bool defV = false) { return Convert.ToBoolean(ReadKeyItem(keyName, defV, GetSubRegKey(secName))); }
    public object? GetKey(string secName, string keyName, object? defV = null) { return ReadKeyItem(keyName, defV, GetSubRegKey(secName)); }
    public string GetString(string secName, string keyName, string defV = "") { return ReadKeyItem(keyName, defV, GetSubRegKey(secName)).ToString(); }
    public int GetInt(string secName, string keyName, int defV = 0) { return Convert.ToInt32(ReadKeyItem(keyName, defV, GetSubRegKey(secName))); }
    public uint GetDWORD(string secName, string keyName, uint defV = 0) { return Convert.ToUInt32(ReadKeyItem(keyName, defV, GetSubRegKey(secName))); }
    public double GetDouble(string secName, string keyName, double defV = 0.0d) { return Convert.ToDouble(ReadKeyItem(keyName, defV, GetSubRegKey(secName))); }
    public byte[]? GetHex(string secName, string keyName, string defV = "0000") { return ExtTools.GetBinFromHexString(GetString(secName, keyName, defV)); }


    /// <summary>
    /// Returns the names of the subkeys under the section, not its value names.
    /// </summary>
    public string[]? GetAllKeyNames(string secName)
    {
        try
        {
            using (RegistryKey section = GetSubRegKey(secName)) return (section.GetSubKeyNames());
        }
        catch (Exception e)
        {
            lastException = e;
            return null;
        }
    }

    public string[]? GetAllSectionNames()
    {
        try
        {
            return _Base_RegistryKey.GetSubKeyNames();
        }
        catch (Exception e)
        {
            lastException = e;
            return null;
        }
    }
}
