/*
 * Records a form's Bounds together with its child controls. Apply(obj, original) works in two
 * steps: it first gathers the queued values from the whole control tree, with children before
 * Bounds, and then assigns the list. Bounds are stored whether or not content saving is on.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace FormSaver
{
  [Serializable]
  class FormSettings : ControlSettings
  {
    PropertySaver propertySaver = new PropertySaver();

    public FormSettings(Form target, bool _includeContent) : base(target, _includeContent)
    {
      this.includeContent = _includeContent;

      Transfer(null, target, null, new BinaryFormatter());
    }

    public override void Apply(List<ValueToSet> valuesToSet, object obj, Settings originalSettings)
    {
      base.Apply(valuesToSet, obj, originalSettings);
      Transfer(valuesToSet, (Form)obj, (FormSettings)originalSettings, new BinaryFormatter());
    }

    void Transfer(List<ValueToSet> valuesToSet, Form target, FormSettings originalSettings, IFormatter formatter)
    {
      propertySaver.TransferProperties(
        valuesToSet,
        target,
        originalSettings == null ? null : originalSettings.propertySaver,
        formatter,
        new string[] { "Bounds" }
      );

      propertySaver.Rewind();
    }
    internal void Apply(object obj, Settings originalSettings)
    {
      List<ValueToSet> valuesToSet = new List<ValueToSet>();
      Apply(valuesToSet, obj, originalSettings);
      // The list is assigned twice. A value changed as a side effect of a later assignment is set
      // again in the second pass.
      Apply(valuesToSet);
      Apply(valuesToSet);
    }

    void Apply(List<ValueToSet> valuesToSet)
    {
      foreach (ValueToSet vts in valuesToSet)
        vts.property.SetValue(vts.ownerObject, vts.value, null);
    }
  }
}
