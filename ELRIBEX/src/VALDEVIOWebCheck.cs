using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace ELRIBEX
{
	/// <summary>
	/// Finds out whether the download site answers, and whether it names a newer application
	/// version. Its update.txt holds the newest application version on its first line.
	/// </summary>
	public class VALDEVIOWebCheck
	{
		private ELRIBEXConfig m_config;
		private bool m_webPresent = false;
		private string m_updateText = null;

		public VALDEVIOWebCheck(ref ELRIBEXConfig config)
		{
			m_config = config;
			try
			{
				m_updateText = NewWebClient(m_config).DownloadString(m_config.CloudFrontSymbolsUrl + "update.txt");
				m_webPresent = true;
			}
			catch (Exception ex)
			{
				ELRIBEXErrorLog el = new ELRIBEXErrorLog(m_config);
				el.WriteErrorToLog("(VALDEVIOWebCheck) - " + ex.Message);
				m_webPresent = false;
			}
			m_config.WebPresent = m_webPresent;
		}

		/// <summary>
		/// A WebClient that goes through ProxyServer/ProxyPort when a proxy server is set.
		/// </summary>
		internal static WebClient NewWebClient(ELRIBEXConfig config)
		{
			WebClient webClient = new WebClient();
			if (!config.ProxyServer.Equals(""))
			{
				webClient.Proxy = new WebProxy(config.ProxyServer, Convert.ToInt16(config.ProxyPort));
				webClient.Credentials = CredentialCache.DefaultCredentials;
			}
			return webClient;
		}

		/// <summary>
		/// 1 when update.txt names a newer version than FSLVersion, 0 when not, -1 when it cannot be
		/// read.
		/// </summary>
		public int CheckForNewVersion()
		{
			try
			{
				string newest = new StringReader(m_updateText).ReadLine().Trim();
				double webVersion = Convert.ToDouble(newest, CultureInfo.InvariantCulture);
				double fslVersion = Convert.ToDouble(m_config.FSLVersion, CultureInfo.InvariantCulture);
				return (webVersion > fslVersion) ? 1 : 0;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public bool WebPresent
		{
			get { return m_webPresent; }
		}
	}
}
