using System;

namespace ObjectEditors
{
	/// <summary>
	/// Marks how an ObjectEditor shows a property: NotShown leaves it out, ReadOnly shows it
	/// without letting it be edited.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ObjectEditorVisibilityAttribute : Attribute
	{
		private ObjectEditorVisibility objectEditorVisibility;

		public ObjectEditorVisibilityAttribute(ObjectEditorVisibility objectEditorVisibility)
		{
			this.objectEditorVisibility = objectEditorVisibility;
		}

		public ObjectEditorVisibility ObjectEditorVisibility
		{
			get
			{
				return objectEditorVisibility;
			}
		}
	}
}
