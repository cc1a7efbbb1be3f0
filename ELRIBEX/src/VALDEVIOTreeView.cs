/*
 * Fills a TreeView with a catalog hierarchy read from an XML file on a background thread. loadTree
 * stores the config, then starts loadTreeFromXML, which walks the first child of the single
 * Catalog element recursively. Every new node is handed to AddNode, and SelectNode is called
 * through Invoke, so both run on the UI thread. A product whose text matches the configured last
 * selection is remembered, and the final SelectNode call selects it and scrolls to it.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Threading;

using BriteRex;


namespace ELRIBEX
{
	/// <summary>
	/// VALDEVIOTreeView.
	/// </summary>
	public class VALDEVIOTreeView : TreeView
	{
		private ELRIBEXConfig	m_config;

		/// <summary>
		/// Set by loadTree; while true, the first non-null node passed to SelectNode is stored
		/// rather than selected.
		/// </summary>
		private bool			m_firstTime;
		/// <summary>
		/// Node chosen at the end of a load; it stays set across loads until replaced.
		/// </summary>
		private TreeNode		m_selectedNode;		
		private bool			m_return			= true;
        private string          m_lastSelected      = "";

		private string			m_messageCaption	= "Fenvalor Furniture Symbol Library";

		/// <summary>
		/// Constructor.
		/// </summary>
		public VALDEVIOTreeView()
		{
		}

		#region Delegates

		/// <summary>
		/// To create a new invokable Add TreeNode method
		/// </summary>
		/// <param name="parentNode"></param>
		/// <param name="newNode"></param>
		private void AddNode( TreeNode parentNode, TreeNode newNode )
		{
			try
			{
				if ( parentNode == null )
				{
					Nodes.Add( newNode );			
				}
				else
				{
					parentNode.Nodes.Add( newNode );
				}
			}
			catch (Exception e)
			{
				ELRIBEXErrorLog el = new ELRIBEXErrorLog(m_config);
				el.WriteErrorToLog("(AddNode) - " + e.Message + " - " + e.StackTrace);
			}
		}
	
		private void SelectNode( TreeNode node )
		{
			try
			{
				// When the flag is cleared, later calls ignore their argument and reselect the
				// stored node; the null passed at the end of loadTreeFromXML lands here.
				if ( m_firstTime && node != null )
				{
					m_firstTime = false;
					m_selectedNode = node;
				}
				else if ( m_selectedNode != null )
				{
					SelectedNode = m_selectedNode;
					SelectedNode.EnsureVisible();
				}
			}
			catch (Exception e)
			{
				ELRIBEXErrorLog el = new ELRIBEXErrorLog(m_config);
				el.WriteErrorToLog("(SelectNode) - " + e.Message + " - " + e.StackTrace);
			}
		}
		#endregion

		/// <summary>
		/// To create a new treeview using an XML file
		/// </summary>
		///<param name="config">current config object</param>
		///<param name="firstTime">is this the first creation of the treeview</param>
		/// <returns></returns>
		public bool loadTree( ref ELRIBEXConfig config, bool firstTime )
		{
			m_config		= config;
			m_firstTime		= firstTime;
            m_lastSelected  = m_config.LastSelection;

			// The thread reads m_config and m_lastSelected, so both must be set before it starts.
			Thread thread = new Thread(new ThreadStart(loadTreeFromXML));
			thread.Priority = ThreadPriority.Highest;
			thread.IsBackground = true;
			thread.Start();

			// Returns before the load has finished, so the result says nothing about whether the
			// XML was found or parsed.
			return m_return;
		}

		/// <summary>
		/// Executed by the new Thread
		/// </summary>
		private void loadTreeFromXML()
		{
			string directory;
			string catalogFile;
			string fileNamePath;
			XmlDocument doc;
			XmlNodeList nodeList;

			try
			{
				directory = m_config.HierarchyDirectory;
                catalogFile = m_config.LastCatalogCode;
				catalogFile += ".xml";
				// Example: directory "C:\Data\Hierarchy" and catalog code "AB" give
				// "C:\Data\Hierarchy\AB.xml"; the directory keeps its case.
				fileNamePath = directory + "\\" + catalogFile;
				if (File.Exists(fileNamePath) == false)
				{
					new VALDEVIOWarningMessageBox(null, "Unable to locate " + fileNamePath + "\nContact Fenvalor Inc. for updated xml files.", m_messageCaption);
					Cursor.Current = Cursors.Default;
					return;
				}
				doc = new XmlDocument();
				doc.Load(fileNamePath);
				nodeList = doc.GetElementsByTagName("Catalog");
				if (nodeList.Count == 1)
				{
					// Only ChildNodes[0] is walked, so any later children of Catalog are not
					// shown; if there is no Catalog element or there are several, the tree is left
					// empty.
					BuildTreeFromNode(nodeList[0].ChildNodes[0], null);
				}
				SelectNodeDelegate selectDel = new SelectNodeDelegate(SelectNode);
				object[] paramsSelect = new object[]{null};
				this.Invoke(selectDel, paramsSelect);
			}
			catch (Exception e)
			{
				ELRIBEXErrorLog el = new ELRIBEXErrorLog(m_config);
				el.WriteErrorToLog("(loadTreeFromXML) - " + e.Message + " - " + e.StackTrace);
			}
		}


		
		/// <summary>
		/// Builds the TreeView using recursion
		/// </summary>
		/// <param name="xmlNode"></param>
		/// <param name="parentNode"></param>
		private void BuildTreeFromNode( XmlNode xmlNode, TreeNode parentNode )
		{
			if (xmlNode.Name.Equals("Product"))
			{
				AddProductNode(xmlNode, parentNode);
				return;
			}

			// A missing "n" attribute throws here, outside the try, which ends the whole load in
			// loadTreeFromXML's catch.
			string nodeText = xmlNode.Attributes["n"].Value;
			TreeNode newNode = new TreeNode(nodeText);		
			
			try
			{
				AddNodeDelegate addDel = new AddNodeDelegate(AddNode);
				object[] paramsAdd = new object[]{parentNode, newNode};
				// Invoke blocks until the UI thread has added the node, so children are always
				// added after their parent.
				this.Invoke(addDel, paramsAdd);
			}
			catch (Exception e)
			{
				ELRIBEXErrorLog el = new ELRIBEXErrorLog(m_config);
				el.WriteErrorToLog("(BuildTreeFromNode) - " + e.Message);
			}

			if ( xmlNode.HasChildNodes )
			{
				foreach ( XmlNode node in xmlNode.ChildNodes )
				{
					BuildTreeFromNode(node, newNode);
				}
			}
		}



		/// <summary>
		/// To add the Product Node to the Tree
		/// </summary>
		/// <param name="xmlNode"></param>
		/// <param name="parentNode"></param>
		private void AddProductNode( XmlNode xmlNode, TreeNode parentNode )
		{
			string styleNumber =  xmlNode.Attributes["sn"].Value;
			// Products with an empty style number are left out of the tree.
			if (styleNumber.Equals(""))
				return;

			string productId	=  xmlNode.Attributes["id"].Value;
			string description	=  xmlNode.Attributes["de"].Value;

			TreeNode newNode = new TreeNode(description);		
			newNode.Tag = productId;

			// "nid" must be present on every Product, or this throws and the product is added
			// without selection handling.
			if (xmlNode.Attributes["nid"].Value.Length > 0)
			{
				newNode.ForeColor = System.Drawing.Color.Red;
			}

			try
			{
				AddNodeDelegate addDel = new AddNodeDelegate(AddNode);
				object[] paramsAdd = new object[]{parentNode, newNode};
				this.Invoke(addDel, paramsAdd);

				if (newNode.Text.Equals(m_lastSelected))
				{
					SelectNodeDelegate selectDel = new SelectNodeDelegate(SelectNode);
					object[] paramsSelect = new object[]{newNode};
					this.Invoke(selectDel, paramsSelect);
				}
			}
			catch (Exception e)
			{
				ELRIBEXErrorLog el = new ELRIBEXErrorLog(m_config);
				el.WriteErrorToLog("(AddProductNode) - " + e.Message);
			}
		}


	}
}
