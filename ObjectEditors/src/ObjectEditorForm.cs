using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectEditors
{
	/// <summary>
	/// A window that edits the given objects in an ObjectEditor. Cancel puts back the values they
	/// had before editing; the Actions menu runs their parameterless methods.
	/// </summary>
	public class ObjectEditorForm : Form
	{
		private ObjectEditor objectEditor = new ObjectEditor();

		public ObjectEditorForm(List<object> targets, string displayName)
		{
			Text = displayName;
			Size = new Size(420, 360);

			// Added first, so it fills what the menu and the buttons leave.
			objectEditor.Dock = DockStyle.Fill;
			objectEditor.Targets = targets;
			Controls.Add(objectEditor);

			ToolStripMenuItem actions = new ToolStripMenuItem("Actions");
			if (objectEditor.AddActionMenuItems(actions.DropDownItems) > 0)
			{
				MainMenuStrip = new MenuStrip();
				MainMenuStrip.Items.Add(actions);
				Controls.Add(MainMenuStrip);
			}

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.Dock = DockStyle.Bottom;
			buttons.AutoSize = true;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.Click += new EventHandler(cancel_Click);
			Button ok = new Button();
			ok.Text = "OK";
			ok.Click += new EventHandler(ok_Click);
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			Controls.Add(buttons);
			CancelButton = cancel;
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

		void ok_Click(object sender, EventArgs e)
		{
			Close();
		}

		void cancel_Click(object sender, EventArgs e)
		{
			objectEditor.Cancel();
			Close();
		}
	}
}
