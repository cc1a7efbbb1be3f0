using System;
using System.Runtime.InteropServices;

namespace PELNEREN
{
	/// <summary>
	/// Wraps the acedGetEnv and acedSetEnv entry points exported by acad.exe. Each wrapper returns
	/// an "Error " string instead of throwing, so callers must inspect the text they get back.
	/// </summary>
	internal class EnvVar
	{
		// this function is an external method that c# will enable to access
		// the AutoCAD API to get environment variables
		[DllImport("acad.exe", EntryPoint = "acedGetEnv")]
		public static extern int acedGetEnv(string strEnvironmentName, System.Text.StringBuilder strReturnValue);

		// this function is an external method that c# will enable to access
		// the AutoCAD API to set environment variables
		[DllImport("acad.exe", EntryPoint = "acedSetEnv")]
		public static extern int acedSetEnv(string strEnvironmentName, string strNewValue);
		

		// Gets the environment variable
		public string GetEnvironment(string strEnvironmentName)
		{
            System.Text.StringBuilder strReturnValue = new System.Text.StringBuilder(1024);

			try
			{
                acedGetEnv(strEnvironmentName, strReturnValue);
                return strReturnValue.ToString();
			}
			catch(Exception ex)
			{
				// A failed call, such as a missing entry point, comes back as "Error " plus the
				// message, which callers cannot tell apart from a real value.
				return "Error " + ex.Message;
			}
		}

		// Sets the environment variable
		public string SetEnvironment(string strEnvironmentName, string strNewValue)
		{
			try
			{
				int status = acedSetEnv(strEnvironmentName, strNewValue);
                // acedSetEnv answers RTNORM (5100) when the variable was set.
                return status == 5100 ? "OK" : "Error " + status;
			}
			catch(Exception ex)
			{
				return "Error " + ex.Message;
			}
		}

	}
}
