using System;
using System.Collections;
using System.Collections.Generic;

namespace EditAPI
{
	/**
	 * CAttributes class represents generic key-value pair container that serves as
	 * a base class for container classes in the application (page, book and stroke).
	 */
	[Serializable]
	public class CAttributes
	{
		// holds current attributes
		private Hashtable m_attributes;

		/**
		 * Class Constructor.
		 */
		public CAttributes ()
		{
			m_attributes = new Hashtable();
		}
	
		/**
		 * AddAttribute method adds the attribute pair to container.
		 */
		public void AddAttribute (string name, string value)
		{
			if (m_attributes.ContainsKey(name))
			{
				m_attributes.Remove(name);
			}
		
			m_attributes.Add(name, value);
		}

		/**
		 * RemoveAttribute method removes the attribue pair from container.
		 */
		public void RemoveAttribute (string name)
		{
			if (m_attributes.ContainsKey(name))
			{
				m_attributes.Remove(name);
			}
		}

		/**
		 * GetAttribute method returns attribue value by the attribute name.
		 */
		public string GetAttribute (string name)
		{
			return (string)m_attributes[name];
		}

		/**
		 * GetAllAttrs method returns the container attributes serealized into the string.
		 */
		public string GetAllAttrs ()
		{
			string attributes = "";
			foreach (string attribute in m_attributes.Keys)
			{
				attributes += attribute + "," + m_attributes[attribute] + ";";
			}
			return attributes;
		}

		/**
		 * SetAllAttrs method sets container attributes from the string.
		 */
		public void SetAllAttrs (string sAttrs)
		{
			char[] entrySeparator = new char[] {';'};
			string[] parts = sAttrs.Split(entrySeparator);
			foreach (string oneAttr in parts)
			{
				char[] valueSeparator = new char[] {','};
				// Split at the first comma alone, so a value keeps its own commas; an entry
				// without a comma gets an empty value.
				string[] attrs = oneAttr.Split (valueSeparator, 2);
				if (attrs[0] != String.Empty)
					AddAttribute (attrs[0], attrs.Length > 1 ? attrs[1] : String.Empty);
			}
		}
	}
}
