using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectEditors
{
	/// <summary>
	/// A window that lists a collection's items and edits the selected ones in an ObjectEditor.
	/// </summary>
	public class CollectionEditorForm : Form
	{
		private ObjectEditor objectEditor = new ObjectEditor();
		private ListBox listBox = new ListBox();

		public CollectionEditorForm(ICollection collection, string displayName)
		{
			Text = displayName;
			Size = new Size(560, 360);

			// Added first, so it fills what the list and the button leave.
			objectEditor.Dock = DockStyle.Fill;
			Controls.Add(objectEditor);

			listBox.Dock = DockStyle.Left;
			listBox.SelectionMode = SelectionMode.MultiExtended;
			foreach (object item in collection)
			{
				listBox.Items.Add(item);
			}
			listBox.SelectedIndexChanged += new EventHandler(listBox_SelectedIndexChanged);
			Controls.Add(listBox);

			Button ok = new Button();
			ok.Text = "OK";
			ok.Dock = DockStyle.Bottom;
			ok.Click += delegate { Close(); };
			Controls.Add(ok);
		}

		void listBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A copy, so that the editor's targets do not change under it with the selection.
			objectEditor.Targets = listBox.SelectedItems.Count == 0 ? null : new ArrayList(listBox.SelectedItems);
		}

		public bool ReadOnly
		{
			get
			{
				return objectEditor.ReadOnly;
			}
			set
			{
				objectEditor.ReadOnly = value;
			}
		}

		public event EventHandler TargetContentsChanged
		{
			add
			{
				objectEditor.TargetContentsChanged += value;
			}
			remove
			{
				objectEditor.TargetContentsChanged -= value;
			}
		}
	}
}
