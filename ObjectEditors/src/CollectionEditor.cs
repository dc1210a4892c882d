using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ObjectEditors
{
	public static class CollectionEditor
	{
		/// <summary>
		/// The display text of an identifier: words split at capitals and underscores, the first
		/// letter a capital, e.g. "BackColor" gives "Back Color".
		/// </summary>
		public static string NiceString(string name)
		{
			string nice = Regex.Replace(name.Replace('_', ' '), "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
			return nice.Length == 0 ? nice : Char.ToUpper(nice[0]) + nice.Substring(1);
		}

		/// <summary>
		/// Adds a menu item for each public instance method without parameters that the type
		/// itself declares, property accessors aside; each item carries its MethodInfo in Tag.
		/// Returns how many were added.
		/// </summary>
		public static int AddMenuItems(ToolStripItemCollection toolStripItemCollection, Type type, EventHandler click)
		{
			int added = 0;
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				if (method.IsSpecialName || method.GetParameters().Length != 0)
				{
					continue;
				}
				ToolStripMenuItem item = new ToolStripMenuItem(NiceString(method.Name));
				item.Tag = method;
				item.Click += click;
				toolStripItemCollection.Add(item);
				added++;
			}
			return added;
		}
	}
}
