/*
 * Base for control settings that recurse into child controls. The constructor creates a
 * ControlCollectionSettings only when the control has children. Apply forwards to it, along with
 * the original snapshot's child settings. Its own Transfer stores nothing, so subclasses add the
 * properties they keep.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;



namespace FormSaver
{
  [Serializable]
  class ControlSettings : Settings
  {
    ControlCollectionSettings controlCollectionSettings;

    public ControlSettings(Control target, bool _includeContent)
      : base(target, _includeContent)
    {
      this.includeContent = _includeContent;

      Transfer(true, target, null, new BinaryFormatter());

      
      // A control without children keeps a null field, and Apply checks for it before recursing.
      if (target.Controls.Count > 0)
        controlCollectionSettings = new ControlCollectionSettings(target.Controls, includeContent);
    }

    public override void Apply(System.Collections.Generic.List<ValueToSet> valuesToSet, object obj, Settings originalSettings)
    {
      base.Apply(valuesToSet, obj, originalSettings);
      Control control = (Control)obj;
      ControlSettings original = (ControlSettings)originalSettings;
      Transfer(false, control, original, new BinaryFormatter());
      if (controlCollectionSettings != null)
        if (original == null)
          controlCollectionSettings.Apply(valuesToSet, control.Controls, null);
        else
          controlCollectionSettings.Apply(valuesToSet, control.Controls, original.controlCollectionSettings);
            
    }

    void Transfer(bool recording, Control target, ControlSettings originalSettings,  IFormatter formatter)
    {
    }
  }

}
