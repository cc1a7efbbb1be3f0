/*
 * Wraps reads and writes of HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER values, plus a recursive key
 * copy. Reads fall back to a caller-supplied default. The Set methods create the key when it is
 * missing and report failure by returning false and setting LastError. Every public method clears
 * LastError on entry, so it reflects only the latest call.
 */
using System;
using Microsoft.Win32;
using System.Security.Permissions;

namespace WELRADEX
{
	public class RegistryUtilities
	{
		string m_LastError = "";

		public string LastError
		{
			get { return m_LastError; }
		}

		/// <summary>
		/// Copies every value and subkey of sourceKey under a new subkey of destinationParentKey. Always
		/// returns true; registry exceptions propagate instead of setting LastError.
		/// </summary>
		public bool CopyKey(RegistryKey sourceKey, RegistryKey destinationParentKey, string newKeyName)
		{
			m_LastError = "";
			//Create a new subkey under the destinationParentKey
			using (RegistryKey child = destinationParentKey.CreateSubKey(newKeyName))
				//Kick off the recursive copy!
				RecurseCopyKey(sourceKey, child);
			return true;
		}

		private void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
		{
			m_LastError = "";
			//Copy all the values
			foreach (var valueName in sourceKey.GetValueNames())
			{
				// DoNotExpandEnvironmentNames, together with the copied value kind, keeps
				// expandable strings such as %TEMP%\x stored unexpanded and with the same type in
				// the copy.
				object objValue = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
				RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
				destinationKey.SetValue(valueName, objValue, valKind);
			}

			//For Each subKey 
			//Create a new subKey in destinationKey 
			//Call myself 
			foreach (var sourceSubkeyName in sourceKey.GetSubKeyNames())
			{
				// Recursion is depth-first, and each level's source and destination handles are
				// disposed before the next sibling is copied.
				using (RegistryKey sourceSubkey = sourceKey.OpenSubKey(sourceSubkeyName))
				using (RegistryKey destSubkey = destinationKey.CreateSubKey(sourceSubkeyName))
					//Call myself
					RecurseCopyKey(sourceSubkey, destSubkey);
			}
		}

		public string GetLocalMachineValue(string key, string entry, string defaultValue)
		{
			m_LastError = "";
			// Opened read-only. A missing key yields defaultValue, and a missing entry in an
			// existing key also yields defaultValue through GetValue. Non-string values come back
			// through ToString, so a DWORD 1 becomes "1".
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(key);

			if (rk != null)
				using (rk)
					return rk.GetValue(entry, defaultValue)?.ToString();
			return defaultValue;
		}

		public bool SetLocalMachineValue(string key, string entry, string value)
		{
			m_LastError = "";
			try
			{
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(key, true);

				if (rk != null)
				{
					rk.SetValue(entry, value);
				}
				else
				{
					// The handle returned by CreateSubKey is closed at once and the key is
					// reopened writable, so on both paths a single rk variable is closed at the
					// end.
					Registry.LocalMachine.CreateSubKey(key).Close();
					rk = Registry.LocalMachine.OpenSubKey(key, true);
					if (rk != null)
						rk.SetValue(entry, value);
				}
				if (rk != null)
					rk.Close();
				return true;
			}
			catch (Exception e)
			{
				// Exceptions such as denied write access to HKEY_LOCAL_MACHINE end here: the call
				// returns false and LastError holds the message.
				m_LastError = e.Message;
				return false;
			}
		}

		public string GetCurrentUserValue(string key, string entry, string defaultValue)
		{
			m_LastError = "";
			RegistryKey rk = Registry.CurrentUser.OpenSubKey(key);

			if (rk != null)
				using (rk)
					return rk.GetValue(entry, defaultValue)?.ToString();
			return defaultValue;
		}
		public bool SetCurrentUserValue(string key, string entry, string value)
		{
			m_LastError = "";
			try
			{
				RegistryKey rk = Registry.CurrentUser.OpenSubKey(key, true);

				if (rk != null)
				{
					rk.SetValue(entry, value);
				}
				else
				{
					// Same create-then-reopen sequence as SetLocalMachineValue, under
					// HKEY_CURRENT_USER.
					Registry.CurrentUser.CreateSubKey(key).Close();
					rk = Registry.CurrentUser.OpenSubKey(key, true);
					if (rk != null)
						rk.SetValue(entry, value);
				}
				if (rk != null)
					rk.Close();
				return true;
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
				return false;
			}
		}
		public bool SetCurrentUserValue(string key, string entry, int value)
		{
			m_LastError = "";
			try
			{
				RegistryKey rk = Registry.CurrentUser.OpenSubKey(key, true);
				if (rk != null)
				{
					// The int argument is stored as a DWORD, while the string overload stores a
					// string value.
					rk.SetValue(entry, value);
				}
				else
				{
					Registry.CurrentUser.CreateSubKey(key).Close();
					rk = Registry.CurrentUser.OpenSubKey(key, true);
					if (rk != null)
						rk.SetValue(entry, value);
				}
				if (rk != null)
					rk.Close();
				return true;
			}
			catch (Exception e)
			{
				m_LastError = e.Message;
				return false;
			}
		}
	}
}
