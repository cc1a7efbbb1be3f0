/*
 * Holds one item's record for the ME application: a set of IDs, a key, a changed flag and ten
 * descriptive strings, each read and written through a plain property with no checks. Because it
 * is a struct, a default instance has null strings, a null IDs collection and Changed false, and
 * assigning it copies every field.
 */
namespace ELRIBEX
{
	/// <summary>
	/// Data structure used to pass data to the ME application.
	/// </summary>
	internal struct MEDataStruct
	{
		/// <summary>
		/// A copied struct shares this collection with the original, so adding an ID through one
		/// copy's IDs shows up in the other; only assigning a new collection separates them.
		/// </summary>
		System.Collections.Specialized.StringCollection	m_ids;
		string											m_key;
		bool											m_changed;


		string											m_symbol;
		string											m_reftag;
		string											m_style;
		string											m_sq;
		string											m_desc1;
		string											m_desc2;
		string											m_catlg;
		string											m_tag1;
		string											m_tag2;
		string											m_special;

		#region Accessors
		public System.Collections.Specialized.StringCollection IDs
		{
			get { return m_ids; }
			set { m_ids = value; }
		}

		public string Key
		{
			get { return m_key; }
			set { m_key = value; }
		}

		public bool Changed
		{
			get { return m_changed; }
			set { m_changed = value; }
		}

		public string Symbol
		{
			get { return m_symbol; }
			set { m_symbol = value; }
		}

		public string RefTag
		{
			get { return m_reftag; }
			set { m_reftag = value; }
		}

		public string Style
		{
			get { return m_style; }
			set { m_style = value; }
		}

		public string SQ
		{
			get { return m_sq; }
			set { m_sq = value; }
		}

		public string Desc1
		{
			get { return m_desc1; }
			set { m_desc1 = value; }
		}

		public string Desc2
		{
			get { return m_desc2; }
			set { m_desc2 = value; }
		}

		public string Catlg
		{
			get { return m_catlg; }
			set { m_catlg = value; }
		}

		public string Tag1
		{
			get { return m_tag1; }
			set { m_tag1 = value; }
		}

		public string Tag2
		{
			get { return m_tag2; }
			set { m_tag2 = value; }
		}

		public string Special
		{
			get { return m_special; }
			set { m_special = value; }
		}

		#endregion


	}
}
