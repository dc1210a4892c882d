using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace DraleTix.DocsByReflection
{
	/// <summary>
	/// Reads a member's documentation from the XML file that the compiler writes beside the
	/// member's assembly.
	/// </summary>
	public static class DocsByReflection
	{
		/// <summary>
		/// The member's &lt;member&gt; element, found by its name attribute, e.g.
		/// "P:Namespace.Type.Property"; null when the file has none. A missing file throws.
		/// </summary>
		public static XmlElement XMLFromMember(MemberInfo memberInfo)
		{
			// The first letter of the member type gives the prefix: P for properties, F for fields.
			string name = memberInfo.MemberType.ToString()[0] + ":" + memberInfo.DeclaringType.FullName.Replace('+', '.') + "." + memberInfo.Name;

			XmlDocument document = new XmlDocument();
			// CodeBase is where the assembly was loaded from, also when a host runs a shadow copy.
			document.Load(Path.ChangeExtension(new Uri(memberInfo.Module.Assembly.CodeBase).LocalPath, ".xml"));
			return (XmlElement)document.SelectSingleNode("/doc/members/member[@name='" + name + "']");
		}
	}
}
