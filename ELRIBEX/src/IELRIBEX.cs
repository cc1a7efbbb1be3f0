/*
 * Declares the interface through which a host CAD add-in drives the library. It covers inserting
 * and editing symbols, writing reports from XML files, extracting symbols from ZIP files, updates,
 * and the help and support dialogs. The Guid attribute gives the interface a fixed identity for
 * COM clients.
 */
using System;
using System.Runtime.InteropServices;

namespace ELRIBEX
{
	/// <summary>
	/// The COM interface a CAD add-in calls; ELRIBEXInterface implements it.
	/// </summary>
	[Guid("5B0C3D1E-7A49-4E21-9C57-2F8E6B1D4A30")]
	public interface IELRIBEX
	{
		ELRIBEXConfig GetConfig();
		String Insert();
		void SummaryOut(String xmlFile);
		void CapSifOut(String xmlFile);
		void SifOut(String xmlFile);
		void About();
		bool RepairData();
		bool AutoReload();
		bool ThreeDSymbolsInstalled();
		String Edit(String xmlFile);
		void Help();
		void TechSupport();
		void ClearWorkingDir();
		String GetSymbolZipLocation(String symbol, String Rep);
		int ExtractSymbolFromZipfile(String zipfile, String symbol, String pathOut, String symbolOut);
		void Update();
		void Options();
		void SetCADPlatform(String cadPlatform, bool loadData);
		void LoadData(bool loadData);
		void CheckForFirstRun();
		void CheckForUpdates();
		void GetSymbolOnDemand(String source, String destination);
	}
}
