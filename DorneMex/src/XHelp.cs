using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System;
using System.Xml.Serialization;

namespace DorneMex
{
	/// <summary>
	/// Provides a set of methods to enhance XML.
	/// </summary>
	public static class XHelp
	{
		/// <summary>
		/// Converts the value of the attribute to a float.
		/// </summary>
		public static float ValueAsFloat(this XAttribute attr)
		{
			return attr.Value.ToFloat();
		}

		/// <summary>
		/// Converts the value of the element to a float.
		/// </summary>
		public static float ValueAsFloat(this XElement el)
		{
			return el.Value.ToFloat();
		}

		/// <summary>
		/// Converts the value of the attribute to a bool.
		/// </summary>
		public static bool ValueAsBool(this XAttribute attr)
		{
			return attr.Value.ToBool();
		}

		/// <summary>
		/// Converts the value of the element to a bool.
		/// </summary>
		public static bool ValueAsBool(this XElement el)
		{
			return el.Value.ToBool();
		}

		/// <summary>
		/// Converts the value of the element to an int.
		/// </summary>
		public static int ValueAsInt(this XElement el)
		{
			return el.Value.ToInt();
		}

		/// <summary>
		/// Executes a function using all given attributes on a given element.
		/// </summary>
		/// <param name="el">Element whose attributs to search.</param>
		/// <param name="func">Action to execute per attribute.</param>
		public static void WithAttributes(this XElement el, Action<XAttribute> func)
		{
			foreach (XAttribute attr in el.Attributes())
				func(attr);
		}

		/// <summary>
		/// Executes a function using all given attributes on a given element with a given name.
		/// </summary>
		/// <param name="el">Element whose attributs to search.</param>
		/// <param name="attrName">Name of the attribute to search for.</param>
		/// <param name="func">Action to execute per attribute.</param>
		public static void WithAttributes(this XElement el, string attrName, Action<XAttribute> func)
		{
			foreach (XAttribute attr in el.Attributes(attrName))
				func(attr);
		}

		/// <summary>
		/// Executes a function using all elements on a given element.
		/// </summary>
		/// <param name="el">Element whose elements to search.</param>
		/// <param name="func">Action to execute per element.</param>
		public static void WithElements(this XElement el, Action<XElement> func)
		{
			foreach (XElement element in el.Elements())
				func(element);
		}

		/// <summary>
		/// Executes a function using all elements with a given name on a given element.
		/// </summary>
		/// <param name="el">Element whose elements to search.</param>
		/// <param name="elName">Name of elements to search for.</param>
		/// <param name="func">Action to execute per element.</param>
		public static void WithElements(this XElement el, string elName, Action<XElement> func)
		{
			foreach (XElement element in el.Elements(elName))
				func(element);
		}

		/// <summary>
		/// Attempts to retrieve the first element with a given name from a given element.
		/// </summary>
		/// <param name="el">Element whose elements to search.</param>
		/// <param name="elName">Name of elements to search for.</param>
		/// <param name="result">Resulting element.</param>
		public static bool TryGetElement(this XElement el, string elName, out XElement result)
		{
			result = el.Element(elName);
			return result != null;
		}

		/// <summary>
		/// Attempts to retrieve an attribute with a given name from a given element.
		/// </summary>
		/// <param name="el">Element whose attributes to search.</param>
		/// <param name="elName">Name of attribute to search for.</param>
		/// <param name="result">Resulting attribute.</param>
		public static bool TryGetAttribute(this XElement el, string elName, out XAttribute result)
		{
			result = el.Attribute(elName);
			return result != null;
		}

		/// <summary>
		/// Serializes a given object using given serializer to an XML element.
		/// </summary>
		public static XElement SerializeAsXElement(this XmlSerializer xs, object o)
		{
			XDocument doc = new XDocument();
			var nsps = new XmlSerializerNamespaces();
			// Empty prefix and namespace stop the serializer adding xsi and xsd declarations to
			// the root.
			nsps.Add("", "");

			using (XmlWriter xw = doc.CreateWriter())
				xs.Serialize(xw, o, nsps);

			XElement ret = doc.Root;
			// Detached from the document so the element can be added to another tree without being
			// copied.
			ret.Remove();
			return ret;
		}

		/// <summary>
		/// Converts a DictionaryEntry[] to a Dictionary.
		/// </summary>
		public static Dictionary<K, V> ToDict<K, V>(this System.Collections.DictionaryEntry[] arr)
		{
			// Throws if a key or value is not of the given type, or if two keys are equal.
			return arr.ToDictionary(pair => (K)pair.Key, pair => (V)pair.Value);
		}

		/// <summary>
		/// Converts a Dictionary to a DictionaryEntry[].
		/// </summary>
		public static System.Collections.DictionaryEntry[] ToArr<K, V>(this Dictionary<K, V> dict)
		{
			return dict.Select(pair => new System.Collections.DictionaryEntry(pair.Key, pair.Value)).ToArray();
		}

		/// <summary>
		/// Merges the child nodes of a number of XML elements.
		/// </summary>
		/// <param name="elements">List of elements to merge.</param>
		/// <returns>Returns a new XML element.</returns>
		public static XElement MergeElements(params XElement[] elements)
		{
			return MergeElements((IEnumerable<XElement>)elements);
		}

		/// <summary>
		/// Merges the child nodes of a number of XML elements.
		/// </summary>
		/// <param name="elements">IEnumerable of elements to merge.</param>
		/// <returns>Returns a new XML element.</returns>
		public static XElement MergeElements(IEnumerable<XElement> elements)
		{
			// Throws on an empty sequence, since the first element sets the name.
			XName elName = elements.First().Name;
			// All elements must share one name, otherwise the merge throws.
			if (elements.Any(e => e.Name != elName))
				throw new InvalidOperationException();

			// "super" attributes are dropped; duplicate attribute names across elements make the
			// XElement constructor throw.
			var attributes = elements.SelectMany(e => e.Attributes()).Where(a => a.Name != "super");
			// Children are appended in element order, so the same names can repeat; none are
			// merged together.
			var nodes = elements.SelectMany(e => e.Elements());

			return new XElement(elName, attributes, nodes);
		}
	}
}
