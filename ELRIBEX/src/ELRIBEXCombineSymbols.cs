/*
 * Loads an XML string and turns each Symbol element into a text key made of its child fields as
 * "Name:Value" parts joined by '~', skipping text nodes and ID. It then counts how many Symbols
 * give each key. The count table lives on the instance and that same table is returned, so a
 * second call on one object adds to the earlier counts.
 */
using System;
using System.Xml;
using System.Collections;

namespace ELRIBEX
{
	/// <summary>
    /// Counts identical symbols, keyed by their combined field values.
	/// </summary>
	public class ELRIBEXCombineSymbols
	{
        private Hashtable m_symbolTable;
        private XmlDocument m_doc;

		public ELRIBEXCombineSymbols()
		{
            m_symbolTable = new Hashtable();
            m_doc = new XmlDocument();
		}

        public Hashtable CombineSymbols(string xml)
        {
            m_doc.LoadXml(xml);
            string key;
            XmlNodeList symbolList = m_doc.GetElementsByTagName("Symbol");

            foreach (XmlNode symbol in symbolList)
            {
                XmlNodeList fields = symbol.ChildNodes;
                key = "";
                foreach (XmlNode field in fields)
                {
                    // The separator is added before the skip test, so an ID or text node after the
                    // first kept field leaves an empty part between two '~'s.
                    if (key != "")
                    {
                        key += "~";
                    }
                    if (!field.Name.Equals("#text") && !field.Name.Equals("ID"))
                    {
                        key += field.Name + ":" + field.InnerText;
                    }
                }
                // Symbols whose kept fields have identical names, values and order share one key
                // and so share one count.
                if (m_symbolTable.ContainsKey(key))
                {
                    int value = (int)m_symbolTable[key];
                    value++;
                    m_symbolTable[key] = value;
                }
                else
                {
                    m_symbolTable.Add(key, 1);
                }
            }

            return m_symbolTable;
        }
	}
}
