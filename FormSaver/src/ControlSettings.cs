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

      
      if (target.Controls.Count > 0)
        controlCollectionSettings = new ControlCollectionSettings(target.Controls, includeContent);
    }

    public override void Apply(System.Collections.Generic.List<ValueToSet> valuesToSet, object obj, Settings originalSettings)
    {
      base.Apply(valuesToSet, obj, originalSettings);
      System.Windows.Forms.Control c = (System.Windows.Forms.Control)obj;
      ControlSettings o = (ControlSettings)originalSettings;
      Transfer(false, c, (ControlSettings)originalSettings, new BinaryFormatter());
      if (controlCollectionSettings != null)
        if (o == null)
          controlCollectionSettings.Apply(valuesToSet, c.Controls, null);
        else
          controlCollectionSettings.Apply(valuesToSet, c.Controls, o.controlCollectionSettings);
            
    }

    void Transfer(bool recording, Control target, ControlSettings originalSettings,  IFormatter formatter)
    {
    }
  }

}
