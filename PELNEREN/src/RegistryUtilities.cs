using System;
using Microsoft.Win32;

namespace PELNEREN
{
    /// <summary>
    /// Reads and writes values under HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER. The setters report
    /// failure through their return value and LastError instead of throwing.
    /// </summary>
    public class RegistryUtilities
    {
        /// <summary>
        /// Error message if last operation failed
        /// </summary>
        public string LastError
        {
            // Every method clears this on entry, and only a setter that caught an exception stores
            // a message. It therefore describes the most recent call.
            get
            {
                return m_LastError;
            }
        }
        /// <summary>
        /// Copies a key and all its subkeys and value entries to a new subkey of another key
        /// </summary>
        /// <param name="sourceKey">Starting Key</param>
        /// <param name="destinationParentKey">Root key to copy the source key to.</param>
        /// <param name="newKeyName">The name of the new subkey</param>
        /// <returns><code>true</code> if successful</returns>
        public bool CopyKey(RegistryKey sourceKey, RegistryKey destinationParentKey, string newKeyName)
        {
            // Nothing is caught here, so CopyKey either returns true or throws. CreateSubKey opens
            // the subkey if it already exists, and values with the same name are overwritten.
            m_LastError = "";

            // Create new key
            using (RegistryKey DestinationKey = destinationParentKey.CreateSubKey(newKeyName))
                // Copy
                RecurseCopyKey(sourceKey, DestinationKey);

            return true;
        }
        /// <summary>
        /// Recursive Copy of keys and values 
        /// </summary>
        /// <param name="sourceKey"></param>
        /// <param name="destinationKey"></param>
        private void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            m_LastError = "";

            // copy value keys first 
            foreach (string valueKeyName in sourceKey.GetValueNames())
            {
                object objValue = sourceKey.GetValue(valueKeyName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueKeyName);
                destinationKey.SetValue(valueKeyName, objValue, valKind);
            }

            // For Each subKey
            // Create a new subKey in destinationKey, and 
            // call myself 
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName))
                using (RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName))
                    RecurseCopyKey(sourceSubKey, destSubKey);
            }
        }
        /// <summary>
        /// Retrieves a string value from a key entry in the local machine .
        /// </summary>
        /// <param name="key">The key to read from</param>
        /// <param name="entry">The entry to read</param>
        /// <param name="defaultValue">The value to return if entry not found, or key not found</param>
        /// <returns>Value of entry or default if not found</returns>
        public string GetLocalMachineValue(string key, string entry, string defaultValue)
        {
            m_LastError = "";
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(key);
            // The default is used only when the entry is missing. An existing value of any kind
            // comes back through ToString, e.g. a DWORD 5 is returned as "5".
            if (rkey != null)
                using (rkey)
                    return rkey.GetValue(entry, defaultValue)?.ToString();
            else
                return defaultValue;
        }
        /// <summary>
        /// Sets a string value for a key entry in the local machine .
        /// </summary>
        /// <param name="key">The key to set</param>
        /// <param name="entry">The entry to set</param>
        /// <param name="value">The value</param>
        /// <returns><code>true</code> if successful</returns>
        public bool SetLocalMachineValue(string key, string entry, string value)
        {
            m_LastError = "";
            try
            {
                // try opening key to set value
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(key, true);
                // The key is first opened for writing. If it is missing it is created and opened
                // again, so the value is written in both cases. Any exception, such as lacking
                // rights under HKLM, becomes a false return with LastError set.
                if (rkey != null)
                    rkey.SetValue(entry, value);
                else
                {
                    // create and open new key
                    Registry.LocalMachine.CreateSubKey(key).Close();
                    rkey = Registry.LocalMachine.OpenSubKey(key, true);
                    if (rkey != null)
                        rkey.SetValue(entry, value);

                }
                if (rkey != null)
                    rkey.Close();
                return true;
            }
            catch (Exception ex)
            {
                m_LastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Retrieves a string value from a key entry in CurrentUser registry.
        /// </summary>
        /// <param name="key">The key to read from</param>
        /// <param name="entry">The entry to read</param>
        /// <param name="defaultValue">The value to return if entry not found, or key not found</param>
        /// <returns>Value of entry or default if not found</returns>
        public string GetCurrentUserValue(string key, string entry, string defaultValue)
        {
            m_LastError = "";
            RegistryKey rkey = Registry.CurrentUser.OpenSubKey(key);
            if (rkey != null)
                using (rkey)
                    return rkey.GetValue(entry, defaultValue)?.ToString();
            else
                return defaultValue;
        }
        /// <summary>
        /// Sets a string value for a key entry in the CurrentUser Registry part.
        /// </summary>
        /// <param name="key">The key to set</param>
        /// <param name="entry">The entry to set</param>
        /// <param name="value">The value</param>
        /// <returns><code>true</code> if successful</returns>
        public bool SetCurrentUserValue(string key, string entry, string value)
        {
            m_LastError = "";
            try
            {
                // try opening key to set value
                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(key, true);
                // Same pattern as the machine-wide setter, applied to the current user's hive.
                if (rkey != null)
                    rkey.SetValue(entry, value);
                else
                {
                    // create and open new key
                    Registry.CurrentUser.CreateSubKey(key).Close();
                    rkey = Registry.CurrentUser.OpenSubKey(key, true);
                    if (rkey != null)
                        rkey.SetValue(entry, value);

                }
                if (rkey != null)
                    rkey.Close();
                return true;
            }
            catch (Exception ex)
            {
                m_LastError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Sets an integer value for a key entry in the CurrentUser Registry part.
        /// </summary>
        /// <param name="key">The key to set</param>
        /// <param name="entry">The entry to set</param>
        /// <param name="value">The value</param>
        /// <returns><code>true</code> if successful</returns>
        public bool SetCurrentUserValue(string key, string entry, int value)
        {
            m_LastError = "";
            try
            {
                // try opening key to set value
                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(key, true);
                // An Int32 passed to SetValue is stored as a DWORD.
                if (rkey != null)
                    rkey.SetValue(entry, value);
                else
                {
                    // create and open new key
                    Registry.CurrentUser.CreateSubKey(key).Close();
                    rkey = Registry.CurrentUser.OpenSubKey(key, true);
                    if (rkey != null)
                        rkey.SetValue(entry, value);

                }
                if (rkey != null)
                    rkey.Close();
                return true;
            }
            catch (Exception ex)
            {
                m_LastError = ex.Message;
                return false;
            }
        }

        private string m_LastError = "";
    }
}
