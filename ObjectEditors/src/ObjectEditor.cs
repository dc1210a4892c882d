/*
 * A WinForms panel that lists the readable public instance properties and public instance fields
 * of one or more target objects, one row per member, and writes the user's edits back through
 * reflection. Setting Target or Targets, changing ReadOnly or ShowReadOnlyMembers, and every timer
 * tick call Populate. Populate builds a descriptor per member, holding the value the targets share
 * or null where they differ, and rebuilds the rows only when that list has changed. AddControl
 * picks an editing control for each row and tags it with its MemberInfo so the event handlers know
 * which member to write. Every write goes through SetValue, which applies the value to each
 * target, records the first original value for Cancel, and raises TargetContentsChanged.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DraleTix.DocsByReflection;
using System.Xml;
using MiscControls;


namespace ObjectEditors
{
	public class ObjectEditor : FlowLayoutPanel
	{

		///////////////////////////////////////////////////////////////////

		private List<ControlAndData> populatedControlsAndData = new List<ControlAndData>();

		/// <summary>
		/// Triples of target, member and the value held before that member was first edited; Cancel
		/// replays them.
		/// </summary>
		private List<Tuple<object, MemberInfo, object>> originals = new List<Tuple<object, MemberInfo, object>>();

		/// <summary>
		/// Objects edited together. The first element's type decides which members are listed, and
		/// the same MemberInfo is then read from and written to every element.
		/// </summary>
		private IEnumerable targets;

		/// <summary>
		/// Raised around Controls.Clear in BuildDisplay. Leave handlers that run while the rows are
		/// being removed see a nonzero count and write nothing back.
		/// </summary>
		private int internalCall;

		/// <summary>
		/// Raised after each rebuild, after each direct edit the member accepts unchanged, and when
		/// a nested editor form reports a change.
		/// </summary>
		private EventHandler targetContentsChanged;

		private bool readOnly;

		private bool showReadOnlyMembers = true;

		private IContainer components;

		/// <summary>
		/// Drives polling: each tick calls Populate, so changes made to the targets elsewhere
		/// appear without any call to this control.
		/// </summary>
		private Timer timer1;

		private ToolTip toolTip1;

		/////////////////////////////////////////////////////////////////

		public ObjectEditor()
		{
			InitializeComponent();

			// Polling runs from construction onward. While targets is null each tick only clears
			// the panel.
			timer1.Start();
		}


		/// <summary>
		/// Single-object view of Targets. The getter returns null when there are no targets and
		/// throws when there are two or more.
		/// </summary>
		public object Target
		{
			get
			{
				if (targets == null)
				{
					return null;
				}
				IEnumerator e = targets.GetEnumerator();
				if (!e.MoveNext())
				{
					return null;
				}
				object ret = e.Current;
				if (e.MoveNext())
				{
					throw new Exception("Target property only valid when there is just one target");
				}
				return ret;
			}
			set
			{
				if (value == null)
				{
					Targets = null;
				}
				else
				{
					// A one-element array sends a single object through the same path as Targets.
					Targets = new object[] { value };
				}
			}
		}


		public IEnumerable Targets
		{
			get
			{
				return targets;
			}
			set
			{
				targets = value;
				// Repopulates immediately rather than waiting for the next tick. The enumerable is
				// enumerated again on every poll and every write, so a lazy sequence is
				// re-evaluated each time.
				Populate();
			}
		}

		private void Populate()
		{
			if (targets == null)
			{
				Controls.Clear();
				return;
			}

			// An empty sequence or a null first element gives no type, and the current rows are
			// left as they are.
			Type targetType = TargetType();
			if (targetType == null)
			{
				return;
			}

			List<ControlAndData> newControlsAndData = new List<ControlAndData>();

			foreach (PropertyInfo p in targetType.GetProperties())
			{
				// Only members that can be read per target with no arguments are listed: static
				// properties and indexers are skipped.
				if (!p.CanRead || p.GetGetMethod().IsStatic || p.GetIndexParameters().Length != 0)
				{
					continue;
				}

				if (!showReadOnlyMembers)
				{
					// GetSetMethod with no arguments returns only a public setter, so a property
					// with a private setter is hidden here.
					if (!p.CanWrite || p.GetSetMethod() == null)
					{
						continue;
					}
				}

				ControlAndData cd = new ControlAndData();

				cd.type = p.PropertyType;

				cd.memberInfo = p;
				cd.name = CollectionEditor.NiceString(p.Name);

				// The attribute overrides the usual rule. NotShown hides the member and ReadOnly
				// locks it. Shown leaves readOnly false even when the editor is read-only or there
				// is no public setter, because the else branch is not reached.
				if (p.IsDefined(typeof(ObjectEditorVisibilityAttribute), true))
				{
					ObjectEditorVisibilityAttribute visibility = (ObjectEditorVisibilityAttribute)cd.memberInfo.GetCustomAttributes(typeof(ObjectEditorVisibilityAttribute), true)[0];
					if (visibility.ObjectEditorVisibility == ObjectEditorVisibility.NotShown)
					{
						continue;
					}
					if (visibility.ObjectEditorVisibility == ObjectEditorVisibility.ReadOnly)
					{
						cd.readOnly = true;
					}
				}
				else
				{
					cd.readOnly = readOnly || !p.CanWrite || p.GetSetMethod() == null;
				}

				// Either the value every target shares or null when any two differ.
				cd.data = GetValueArray(p, targets);

				newControlsAndData.Add(cd);
			}

			// Fields skip both the attribute and the ShowReadOnlyMembers checks; only the editor's
			// own ReadOnly flag decides whether they are editable.
			foreach (FieldInfo field in targetType.GetFields())
			{
				if (field.IsStatic)
				{
					continue;
				}
				ControlAndData cd = new ControlAndData();
				cd.type = field.FieldType;
				cd.memberInfo = field;
				cd.name = CollectionEditor.NiceString(field.Name);
				cd.readOnly = readOnly;
				cd.data = GetValueArray(field, targets);
				newControlsAndData.Add(cd);
			}

			{
				// Lists are compared entry by entry with ControlAndData.Equals, which includes the
				// value. For example, if a target's property changes from 3 to 4 between ticks,
				// the rows are rebuilt. If nothing has changed the existing controls stay, so the
				// poll does not discard text the user is still typing.
				bool same = true;
				if (populatedControlsAndData.Count == newControlsAndData.Count)
				{
					int i = 0;
					foreach (ControlAndData cd in newControlsAndData)
					{
						if (!cd.Equals(populatedControlsAndData[i]))
						{
							same = false;
							break;
						}
						i++;
					}
				}
				else
				{
					same = false;
				}

				if (!same)
				{
					populatedControlsAndData = newControlsAndData;
					BuildDisplay();
				}
			}
		}

		private void BuildDisplay()
		{
			SuspendLayout();
			internalCall++;
			Controls.Clear();
			internalCall--;
			foreach (ControlAndData cd in populatedControlsAndData)
			{
				AddControl(cd);
			}
			ResumeLayout();

			// Also fires on rebuilds that the poll triggers because of outside changes.
			if (targetContentsChanged != null)
			{
				targetContentsChanged(this, EventArgs.Empty);
			}

		}

		/// <summary>
		/// The first target's type decides which members are listed; no targets or a null first
		/// element yields null and Populate leaves the display as it is.
		/// </summary>
		private Type TargetType()
		{
			IEnumerator e = targets.GetEnumerator();
			if (!e.MoveNext() || e.Current == null)
			{
				return null;
			}
			return e.Current.GetType();
		}

		/// <summary>
		/// Chooses a control by trying each kind in turn, mostly by casting the value. A failed
		/// cast throws inside that block's try, is swallowed, and leaves control null, so the first
		/// kind that fits wins. Unboxing needs the exact type: a short or decimal value matches no
		/// numeric block and ends up with the Edit/View button.
		/// </summary>
		private void AddControl(ControlAndData controlAndData)
		{
			object data = controlAndData.data;
			if (data == null)
			{
				// When targets differ, a throwaway instance is built only to choose the control
				// kind. Value types such as int report no parameterless constructor here, so an
				// int member holding 1 and 2 stays null and gets the parsing text box.
				ConstructorInfo cI = controlAndData.type.GetConstructor(Type.EmptyTypes);
				if (cI == null)
				{
					if (controlAndData.type == typeof(string))
					{
						// String has no parameterless constructor, so differing strings get an
						// empty value and land on the text-box paths.
						data = "";
					}
				}
				else
				{
					data = cI.Invoke(null);
				}
			}

			FlowLayoutPanel row = new FlowLayoutPanel();

			Label label = new Label();
			label.Text = controlAndData.name;
			label.TextAlign = ContentAlignment.MiddleLeft;

			Control control = null;

			// Starts empty. On leave, nulltextBox_Leave parses the text with the member type's
			// Parse method.
			if (data == null)
			{
				try
				{
					TextBox textBox = new TextBox();
					textBox.Leave += new EventHandler(nulltextBox_Leave);
					textBox.ReadOnly = controlAndData.readOnly;
					control = textBox;
				}
				catch
				{
				}
			}

			if (control == null)
			{
				try
				{
					DateTime dateTime = (DateTime)data;
					DateTimePicker picker = new DateTimePicker();
					picker.Format = DateTimePickerFormat.Custom;

					// A fixed day-first pattern, whatever the user's culture.
					picker.CustomFormat = "dd/MM/yyyy  HH:mm:ss";
					try
					{
						picker.Value = dateTime;
						picker.Leave += new EventHandler(picker_Leave);
					}
					catch
					{
						// Setting a value outside the picker's range throws; the earliest allowed
						// date is shown instead, and written back only once the user picks a date.
						picker.Value = picker.MinDate;
						picker.ValueChanged += new EventHandler(picker_Leave);
					}
					picker.Width = 140;
					if (controlAndData.readOnly)
					{
						picker.Enabled = false;
					}
					control = picker;
				}
				catch { }
			}

			if (control == null)
			{
				try
				{
					// A TimeSpan is shown as a time of day on a fixed base date. For example,
					// 01:30:00 becomes 1 Jan 2000 01:30. timespanpicker_Leave subtracts the same
					// base, so whole days survive the round trip in the date part even though only
					// HH:mm:ss is shown.
					TimeSpan timeSpan = (TimeSpan)data;
					DateTimePicker picker = new DateTimePicker();
					picker.ShowUpDown = true;
					picker.Format = DateTimePickerFormat.Custom;
					picker.CustomFormat = @"HH:mm:ss";
					picker.Value = new DateTime(2000, 1, 1) + timeSpan;
					picker.Width = 70;
					picker.Leave += new EventHandler(timespanpicker_Leave);
					if (controlAndData.readOnly)
					{
						picker.Enabled = false;
					}
					control = picker;
				}
				catch { }

			}

			if (control == null)
			{
				// Tested on the declared type and ahead of the int block, because a boxed enum can
				// also be unboxed as its underlying integer type.
				if (controlAndData.type.IsEnum)
				{
					ComboBox comboBox = new ComboBox();
					comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					foreach (object e in Enum.GetValues(controlAndData.type))
					{
						comboBox.Items.Add(CollectionEditor.NiceString(e.ToString()));
						if (e.Equals(data))
						{
							comboBox.SelectedIndex = comboBox.Items.Count - 1;
						}
					}
					if (controlAndData.readOnly)
					{
						comboBox.Enabled = false;
					}
					control = comboBox;
					// Hooked only after the initial selection, so filling the box does not write
					// back. With differing values nothing is selected.
					comboBox.SelectedIndexChanged += new EventHandler(comboBox_SelectedIndexChanged);
				}
			}

			if (control == null)
			{
				try
				{
					// A value decimal cannot hold, such as NaN or infinity, makes the conversion
					// throw; every later cast then fails too, and the row ends up as an Edit
					// button.
					float i = (float)data;
					NumericUpDown numericUpDown = new NumericUpDown();
					numericUpDown.Minimum = decimal.MinValue;
					numericUpDown.Maximum = decimal.MaxValue;
					numericUpDown.Value = (decimal)i;
					numericUpDown.DecimalPlaces = 2;
					numericUpDown.Leave += new EventHandler(numericUpDown_Leave_float);
					if (controlAndData.readOnly)
					{
						numericUpDown.Enabled = false;
					}
					control = numericUpDown;
				}
				catch { }
			}

			if (control == null)
			{
				try
				{
					double i = (double)data;
					NumericUpDown numericUpDown = new NumericUpDown();
					numericUpDown.Minimum = decimal.MinValue;
					numericUpDown.Maximum = decimal.MaxValue;
					numericUpDown.Value = (decimal)i;
					numericUpDown.DecimalPlaces = 2;
					numericUpDown.Leave += new EventHandler(numericUpDown_Leave_double);
					if (controlAndData.readOnly)
					{
						numericUpDown.Enabled = false;
					}
					control = numericUpDown;
				}
				catch { }
			}

			if (control == null)
			{
				try
				{
					int i = (int)data;
					NumericUpDown numericUpDown = new NumericUpDown();
					numericUpDown.Minimum = new decimal(int.MinValue);
					numericUpDown.Maximum = new decimal(int.MaxValue);
					numericUpDown.Value = (decimal)i;
					numericUpDown.Width = 55;
					numericUpDown.DecimalPlaces = 0;
					numericUpDown.Leave += new EventHandler(numericUpDown_Leave_int);
					if (controlAndData.readOnly)
					{
						numericUpDown.Enabled = false;
					}
					control = numericUpDown;
				}
				catch { }
			}

			if (control == null)
			{
				try
				{
					uint i = (uint)data;
					NumericUpDown numericUpDown = new NumericUpDown();
					// The type's own bounds, so the box cannot produce a value that would fail the
					// uint conversion.
					numericUpDown.Minimum = new decimal(uint.MinValue);
					numericUpDown.Maximum = new decimal(uint.MaxValue);
					numericUpDown.Value = (decimal)i;
					numericUpDown.Width = 55;
					numericUpDown.DecimalPlaces = 0;
					numericUpDown.Leave += new EventHandler(numericUpDown_Leave_uint);
					if (controlAndData.readOnly)
					{
						numericUpDown.Enabled = false;
					}
					control = numericUpDown;
				}
				catch { }
			}

			if (control == null)
			{
				try
				{
					long i = (long)data;
					NumericUpDown numericUpDown = new NumericUpDown();
					// The decimal type covers the whole long range, so these bounds cannot
					// overflow.
					numericUpDown.Minimum = new decimal(long.MinValue);
					numericUpDown.Maximum = new decimal(long.MaxValue);
					numericUpDown.Value = (decimal)i;
					numericUpDown.Width = 55;
					numericUpDown.DecimalPlaces = 0;
					numericUpDown.Leave += new EventHandler(numericUpDown_Leave_long);
					if (controlAndData.readOnly)
					{
						numericUpDown.Enabled = false;
					}
					control = numericUpDown;
				}
				catch { }
			}

			if (control == null)
			{
				try
				{
					bool b = (bool)data;
					CheckBox checkBox = new CheckBox();
					checkBox.Checked = b;
					checkBox.AutoSize = true;
					// Writes as soon as the box is toggled rather than on leave; it is hooked
					// after Checked is set so the initial state is not written.
					checkBox.CheckedChanged += new EventHandler(checkBox_CheckedChanged);
					if (controlAndData.readOnly)
					{
						checkBox.Enabled = false;
					}
					control = checkBox;
				}
				catch { }
			}

			// Matched case-insensitively against the display name. Only string values pass the
			// cast and get a masked box.
			if (controlAndData.name.ToLower().Contains("password"))
			{
				if (control == null)
				{
					try
					{
						string s = (string)data;
						TextBox textBox = new TextBox();
						textBox.Text = s;
						textBox.PasswordChar = '*';

						textBox.Leave += new EventHandler(textBox_Leave);
						textBox.ReadOnly = controlAndData.readOnly;
						control = textBox;
					}
					catch { }
				}
			}

			if (control == null)
			{
				try
				{
					string s = (string)data;
					// CR is dropped and each LF becomes Environment.NewLine, so "a\r\nb" and
					// "a\nb" both show as two lines. Edited text is written back with
					// Environment.NewLine line endings.
					s = s.Replace("\r", "").Replace("\n", Environment.NewLine);
					ExpandableTextBox expandableTextBox = new ExpandableTextBox();
					expandableTextBox.Text = s;
					if (s.Contains(System.Environment.NewLine))
					{
						expandableTextBox.Width = 180;
					}
					else
					{
						Graphics graphics = expandableTextBox.CreateGraphics();
						int width = graphics.MeasureString(s, expandableTextBox.Font).ToSize().Width;
						graphics.Dispose();
						// Single-line text is sized to its measured width, clamped to 100–160 px.
						// Text measuring 40 px gets 100, and text measuring 300 px gets 160.
						expandableTextBox.Width = Math.Min(Math.Max(width, 100), 160);
					}
					expandableTextBox.ReadOnly = controlAndData.readOnly;
					expandableTextBox.Leave += new EventHandler(expandableTextBox_Leave);
					control = expandableTextBox;
				}
				catch { }
			}

			if (control == null)
			{
				try
				{
					Font font = (Font)data;
					Button fontButton = new Button();
					fontButton.AutoSize = true;
					fontButton.Text = font.Name + " " + font.SizeInPoints + "pt";
					fontButton.Click += new EventHandler(fontButton_Click);
					if (controlAndData.readOnly)
					{
						fontButton.Enabled = false;
					}
					control = fontButton;
				}
				catch { }
			}

			if (control == null)
			{
				try
				{
					Color color = (Color)data;
					Button button = new Button();
					button.AutoSize = true;
					button.BackColor = color;
					// A dark background gets white text. Navy (0,0,128) sums to 128 and gets
					// white; yellow (255,255,0) sums to 510 and gets black.
					if (color.R + color.G + color.B < 384)
					{
						button.ForeColor = Color.White;
					}
					else
					{
						button.ForeColor = Color.Black;
					}
					button.Text = ColorToName(color);
					button.Click += new EventHandler(colorButton_Click);
					if (controlAndData.readOnly)
					{
						button.Enabled = false;
					}
					control = button;
				}
				catch { }
			}

			// Catch-all for every other type and for null values of types not matched above. It
			// opens a nested editor, read-only when the row is.
			if (control == null)
			{
				try
				{
					Button button = new Button();
					button.AutoSize = true;
					if (controlAndData.readOnly)
					{
						button.Text = "View";
						button.Click += new EventHandler(viewObjectButton_Click);
					}
					else
					{
						button.Text = "Edit";
						button.Click += new EventHandler(editObjectButton_Click);
					}
					control = button;
				}
				catch { }
			}

			if (control != null)
			{
				label.Font = Font;

				// Raises the label to the control's height so that MiddleLeft centres the text
				// beside the control.
				label.Size = new Size(label.PreferredWidth, Math.Max(label.Height, control.Height));

				row.Controls.Add(label);
				// Every event handler reads this tag to learn which member to read or write.
				control.Tag = controlAndData.memberInfo;
				row.Controls.Add(control);
			}

			row.AutoSize = true;

			this.Controls.Add(row);

			string summary = null;
			try
			{
				// Any exception, including a missing summary element, leaves summary null and the
				// row without a tooltip. Runs of whitespace collapse to single spaces.
				XmlElement doc = DocsByReflection.XMLFromMember(controlAndData.memberInfo);
				summary = Regex.Replace(doc["summary"].InnerText, @"\s+", " ").Trim();
			}
			catch { }

			if (summary != null)
			{
				// The whole row, its label and its control all share the tooltip.
				RecursiveTooltipSet(row, summary);
			}
		}

		private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			MemberInfo memberInfo = (MemberInfo)((Control)sender).Tag;
			Type type = GetType(memberInfo);
			int i = 0;
			// Walks the same Enum.GetValues order used to fill the list. A SelectedIndex of -1
			// matches nothing, so nothing is written.
			foreach (object enumValue in Enum.GetValues(type))
			{
				if (i == comboBox.SelectedIndex)
				{
					SetValue(memberInfo, enumValue, false);
					break;
				}
				i++;
			}
		}

		private static Type GetType(MemberInfo memberInfo)
		{
			Type type;
			PropertyInfo pI = memberInfo as PropertyInfo;
			if (pI != null)
			{
				type = pI.PropertyType;
			}
			else
			{
				// Any member that is not a PropertyInfo is cast to FieldInfo, matching the two
				// kinds that Populate lists.
				FieldInfo fI = (FieldInfo)memberInfo;
				type = fI.FieldType;
			}
			return type;
		}

		void editObjectButton_Click(object sender, EventArgs e)
		{
			ViewOrEditObject(sender, false);
		}

		void viewObjectButton_Click(object sender, EventArgs e)
		{
			ViewOrEditObject(sender, true);
		}

		/// <summary>
		/// Reads the member from each target. If every value is an ICollection, only the first is
		/// opened in a collection editor; otherwise all values, nulls included, go to an
		/// ObjectEditorForm and are edited together. Both dialogs are modal, and their change
		/// notifications are forwarded.
		/// </summary>
		void ViewOrEditObject(object sender, bool readOnly)
		{
			List<object> list = new List<object>();
			MemberInfo memberInfo = (MemberInfo)((Control)sender).Tag;
			bool allICollection = true;
			foreach (object target in targets)
			{
				object value = GetValue(memberInfo, target);
				if (!(value is ICollection))
				{
					allICollection = false;
				}
				list.Add(value);
			}

			string displayName = CollectionEditor.NiceString(memberInfo.Name);

			if (allICollection)
			{
				CollectionEditorForm form = new CollectionEditorForm((ICollection)list[0], displayName);
				form.TargetContentsChanged += new EventHandler(objectEditorForm_TargetContentsChanged);
				form.ReadOnly = readOnly;
				form.ShowDialog();
			}
			else
			{
				ObjectEditorForm form = new ObjectEditorForm(list, displayName);
				form.TargetContentsChanged += new EventHandler(objectEditorForm_TargetContentsChanged);
				form.ReadOnly = readOnly;
				form.ShowDialog();
			}
		}

		void objectEditorForm_TargetContentsChanged(object sender, EventArgs e)
		{
			if (targetContentsChanged != null)
			{
				targetContentsChanged(this, EventArgs.Empty);
			}
		}

		void fontButton_Click(object sender, EventArgs e)
		{
			MemberInfo memberInfo = (MemberInfo)((Control)sender).Tag;
			Font initFont = (Font)GetValueArray(memberInfo, targets);
			FontDialog fontDlg = new FontDialog();

			fontDlg.Font = initFont;
			if (fontDlg.ShowDialog() == DialogResult.OK)
			{
				// With regenerateDisplay true, SetValue neither updates the cached data nor raises
				// the event. The next poll then sees a different value, rebuilds the rows and
				// raises the event.
				SetValue(memberInfo, fontDlg.Font, true);
			}
		}

		void colorButton_Click(object sender, EventArgs e)
		{
			MemberInfo memberInfo = (MemberInfo)((Control)sender).Tag;
			Color initColor = (Color)GetValueArray(memberInfo, targets);
			ColorDialog colorDlg = new ColorDialog();

			colorDlg.FullOpen = true;
			colorDlg.Color = initColor;
			if (colorDlg.ShowDialog() == DialogResult.OK)
			{
				SetValue(memberInfo, colorDlg.Color, true);
			}
		}

		private static object GetValue(MemberInfo memberInfo, object target)
		{
			object value;
			PropertyInfo pI = memberInfo as PropertyInfo;
			if (pI != null)
			{
				value = pI.GetValue(target, null);
			}
			else
			{
				FieldInfo fI = (FieldInfo)memberInfo;
				value = fI.GetValue(target);
			}
			return value;
		}

		/// <summary>
		/// Keeps the first target's value unless a later one differs by Equals. For example,
		/// [3,3,3] gives 3, [3,4] gives null, and an empty sequence gives null. Reference types
		/// without an Equals override compare by identity.
		/// </summary>
		private static object GetValueArray(MemberInfo memberInfo, IEnumerable targets)
		{
			object ret = null;

			bool first = true;
			foreach (object target in targets)
			{
				if (first)
				{
					ret = GetValue(memberInfo, target);
					first = false;
				}
				else
				{
					object res = GetValue(memberInfo, target);

					if (ret == null ? res != null : !ret.Equals(res))
					{
						ret = null;
						break;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Scans the static parameterless methods of Color that return a Color, which are the
		/// getters of its named colours such as get_Red. It considers only those with the same
		/// alpha and picks the one with the smallest largest-channel difference; on a tie the first
		/// found is kept. For example, (250,5,5) is 5 from Red (255,0,0).
		/// </summary>
		public static string ColorToName(Color color)
		{
			int minimumDistance = Int32.MaxValue;
			MethodInfo minMethod = null;

			foreach (MethodInfo method in typeof(Color).GetMethods())
			{
				if (method.ReturnType != typeof(Color))
				{
					continue;
				}

				if ((method.Attributes & MethodAttributes.Static) == 0)
				{
					continue;
				}

				if (method.GetParameters().Length != 0)
				{
					continue;
				}

				Color testColor = (Color)method.Invoke(null, null);

				if (testColor.A != color.A)
				{
					continue;
				}

				int distance = Math.Max(Math.Max(
					Math.Abs(testColor.R - color.R),
					Math.Abs(testColor.G - color.G)),
					Math.Abs(testColor.B - color.B));

				if (minimumDistance > distance)
				{
					minimumDistance = distance;
					minMethod = method;
				}
			}

			return CollectionEditor.NiceString(Regex.Replace(minMethod.Name, "^get_", ""));
		}
		/////////////////////////////////////////////////////////////////

		public event EventHandler TargetContentsChanged
		{
			add
			{
				targetContentsChanged += value;
			}
			remove
			{
				targetContentsChanged -= value;
			}
		}

		/// <summary>
		/// Children are set first, then the control itself, so nested rows are covered at any
		/// depth.
		/// </summary>
		private void RecursiveTooltipSet(Control control, string text)
		{
			foreach (Control child in control.Controls)
			{
				RecursiveTooltipSet(child, text);
			}

			toolTip1.SetToolTip(control, text);
		}

		private void checkBox_CheckedChanged(object sender, EventArgs e)
		{
			SetValue((MemberInfo)((Control)sender).Tag, ((CheckBox)sender).Checked, false);
		}

		private void numericUpDown_Leave_float(object sender, EventArgs e)
		{
			// Each handler converts to the member's exact type, because reflection will not
			// convert a boxed decimal to, for example, int when setting.
			SetValue((MemberInfo)((Control)sender).Tag, (float)((NumericUpDown)sender).Value, false);
		}

		private void numericUpDown_Leave_double(object sender, EventArgs e)
		{
			SetValue((MemberInfo)((Control)sender).Tag, (double)((NumericUpDown)sender).Value, false);
		}

		private void numericUpDown_Leave_int(object sender, EventArgs e)
		{
			SetValue((MemberInfo)((Control)sender).Tag, (int)((NumericUpDown)sender).Value, false);
		}

		private void numericUpDown_Leave_uint(object sender, EventArgs e)
		{
			SetValue((MemberInfo)((Control)sender).Tag, (uint)((NumericUpDown)sender).Value, false);
		}

		private void numericUpDown_Leave_long(object sender, EventArgs e)
		{
			SetValue((MemberInfo)((Control)sender).Tag, (long)((NumericUpDown)sender).Value, false);
		}

		/// <summary>
		/// Also serves as the ValueChanged handler for dates outside the picker's range.
		/// </summary>
		void picker_Leave(object sender, EventArgs e)
		{
			SetValue((MemberInfo)((Control)sender).Tag, ((DateTimePicker)sender).Value, false);
		}

		void timespanpicker_Leave(object sender, EventArgs e)
		{
			SetValue((MemberInfo)((Control)sender).Tag, ((DateTimePicker)sender).Value.Subtract(new DateTime(2000, 1, 1)), false);
		}

		private void textBox_Leave(object sender, EventArgs e)
		{
			// Only typed text is written: text shown for differing values is not theirs.
			if (internalCall == 0 && ((TextBox)sender).Modified)
			{
				SetValue((MemberInfo)((Control)sender).Tag, ((TextBox)sender).Text, false);
			}
		}

		private void expandableTextBox_Leave(object sender, EventArgs e)
		{
			// For differing strings the box starts blank; without the Modified check, merely
			// leaving it would write empty text to every target.
			if (internalCall == 0 && ((ExpandableTextBox)sender).Modified)
			{
				SetValue((MemberInfo)((Control)sender).Tag, ((ExpandableTextBox)sender).Text, false);
			}
		}

		private void nulltextBox_Leave(object sender, EventArgs e)
		{
			if (internalCall == 0)
			{
				// Empty text writes nothing. A type with no Parse(string) method gets the raw
				// text, which only suits members that accept a string. For example, "42" on an int
				// member becomes int.Parse("42") = 42.
				if (!String.IsNullOrEmpty(((TextBox)sender).Text))
				{
					MemberInfo memberInfo = (MemberInfo)((Control)sender).Tag;
					object newValue = ((TextBox)sender).Text;
					Type[] types = new Type[] { typeof(String) };
					// The static member-type helper above, not object.GetType.
					MethodInfo parseMethod = GetType(memberInfo).GetMethod("Parse", types);
					if (parseMethod != null)
					{
						object[] parameters = new object[] { newValue };
						try
						{
							newValue = parseMethod.Invoke(null, parameters);
						}
						catch (TargetInvocationException ex)
						{
							// Text that does not parse is reported, as a setter's error is, and
							// the member keeps its value.
							MessageBox.Show(ex.InnerException.Message);
							BuildDisplay();
							return;
						}
					}
					SetValue(memberInfo, newValue, false);

				}
			}
		}

		private void SetValue(MemberInfo memberInfo, object value, bool regenerateDisplay)
		{
			// Each target is written independently. A setter that throws on one target shows a
			// message, but the loop still goes on to the rest.
			foreach (object target in targets)
			{
				SetValue(target, memberInfo, value, regenerateDisplay);
			}
		}

		private void SetValue(object target, MemberInfo memberInfo, object value, bool regenerateDisplay)
		{
			object current = GetValue(memberInfo, target);

			// if it's not actually changed we don't need to do anything
			if (current == null ? value == null : current.Equals(value))
			{
				return;
			}

			// Only the first change of a member of each target is recorded, so Cancel restores the
			// value from before any editing, not the one before the latest edit.
			if (!originals.Exists(original => original.Item1 == target && original.Item2 == memberInfo))
			{
				originals.Add(Tuple.Create(target, memberInfo, current));
			}

			PropertyInfo pI = memberInfo as PropertyInfo;
			if (pI != null)
			{
				try
				{
					try
					{
						pI.SetValue(target, value, null);
					}
					catch (TargetInvocationException ex)
					{
						// Unwrapping lets the message show the setter's own error. Rebuilding from
						// the last populated values replaces the rejected input in the control.
						throw ex.InnerException;
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
					BuildDisplay();
					return;
				}
			}
			else
			{
				FieldInfo fI = (FieldInfo)memberInfo;
				fI.SetValue(target, value);
			}

			if (!regenerateDisplay)
			{
				// The member is read back after the write. If it holds exactly the value, the
				// cached data is updated so the next poll sees no difference and does not rebuild
				// under the user. If the setter alters it, for example clamping 150 to 100, the
				// cache keeps the old value, and the poll rebuilds to show 100.
				object stored = GetValue(memberInfo, target);
				if (stored == null ? value == null : stored.Equals(value))
				{
					if (targetContentsChanged != null)
					{
						targetContentsChanged(this, EventArgs.Empty);
					}

					foreach (ControlAndData cd in populatedControlsAndData)
					{
						if (cd.memberInfo == memberInfo)
						{
							cd.data = value;
						}
					}
				}
			}
		}

		internal void Cancel()
		{
			// Each restore goes through SetValue for its own target, so unchanged targets are
			// skipped and the display follows.
			foreach (Tuple<object, MemberInfo, object> orig in originals)
			{
				SetValue(orig.Item1, orig.Item2, orig.Item3, false);
				Populate();
			}
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			// Picks up changes to the targets made elsewhere; thanks to the comparison in
			// Populate, unchanged rows are not rebuilt.
			Populate();
		}

		/// <summary>
		/// One row's descriptor. Equals compares every field, the value by Equals, and this is what
		/// lets Populate tell whether anything changed.
		/// </summary>
		internal class ControlAndData
		{
			internal Type type;
			internal object data;
			internal MemberInfo memberInfo;
			internal string name;
			internal bool readOnly;

			public override bool Equals(object obj)
			{
				ControlAndData other = (ControlAndData)obj;
				if (type.Equals(other.type) && memberInfo.Equals(other.memberInfo) && name.Equals(other.name) && readOnly.Equals(other.readOnly))
				{
					return (data == null ? other.data == null : data.Equals(other.data));
				}
				return false;
			}

			public override int GetHashCode()
			{
				return type.GetHashCode() ^ data.GetHashCode() ^ memberInfo.GetHashCode() ^ name.GetHashCode() ^ readOnly.GetHashCode();
			}
		}

		/// <summary>
		/// If this is set to true then no values are editable.  Note that if a
		/// property does not have a setter it will never be editable even
		/// when readOnly is set to false.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return readOnly;
			}
			set
			{
				// Populate recomputes each row's read-only flag from the new value.
				if (readOnly != value)
				{
					readOnly = value;

					Populate();
				}
			}
		}

		internal int AddActionMenuItems(ToolStripItemCollection toolStripItemCollection)
		{
			Type targetType = TargetType();
			// Returns zero when no target type is known; otherwise the count comes from
			// CollectionEditor.AddMenuItems. Each item's Tag holds the MethodInfo to call.
			return targetType == null ? 0 : CollectionEditor.AddMenuItems(toolStripItemCollection, targetType, new EventHandler(toolStripItem_Click));
		}

		void toolStripItem_Click(object sender, EventArgs e)
		{
			ToolStripDropDownItem t = (ToolStripDropDownItem)sender;
			MethodInfo m = (MethodInfo)t.Tag;

			// Called on the single Target with no arguments; the Target getter throws when more
			// than one object is being edited.
			m.Invoke(Target, new object[0]);
		}

		public bool ShowReadOnlyMembers
		{
			get
			{
				return showReadOnlyMembers;
			}
			set
			{
				// An unchanged value returns early and skips a needless repopulate.
				if (value == showReadOnlyMembers)
				{
					return;
				}

				showReadOnlyMembers = value;
				Populate();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				// The container owns the timer and tooltip, so disposing it also stops the
				// polling.
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The timer and tooltip are placed in the components container so that Dispose releases
		/// them; AutoScroll lets a long member list scroll.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// ObjectEditor
			// 
			this.AutoScroll = true;
			this.ResumeLayout(false);

		}
	}

	/// <summary>
	/// Read from ObjectEditorVisibilityAttribute in Populate: NotShown hides a property, ReadOnly
	/// locks it, and Shown makes it editable.
	/// </summary>
	public enum ObjectEditorVisibility
	{
		NotShown,
		ReadOnly,
		Shown
	}
}
