/*
 * Records a check box's Checked value when content saving is on. On Apply, after the base
 * ControlSettings has handled child controls, it queues the stored value to be set back on the
 * check box. Recording happens once, in the constructor.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace FormSaver
{
  [Serializable]
  class CheckBoxSettings : ControlSettings
  {
    PropertySaver propertySaver = new PropertySaver();

    public CheckBoxSettings(CheckBox target, bool _includeContent)
      : base(target, _includeContent)
    {
      this.includeContent = _includeContent;

      // A null value list puts the saver in record mode.
      Transfer(null, target, null, new BinaryFormatter());

    }

    public override void Apply(List<ValueToSet> valuesToSet, object obj, Settings originalSettings)
    {
      base.Apply(valuesToSet, obj, originalSettings);
      Transfer(valuesToSet, (CheckBox)obj, (CheckBoxSettings)originalSettings, new BinaryFormatter());
    }

    void Transfer(List<ValueToSet> valuesToSet, CheckBox target, CheckBoxSettings originalSettings, IFormatter formatter)
    {
      if (this.includeContent)
        propertySaver.TransferProperties(
          valuesToSet,
          target,
          originalSettings == null ? null : originalSettings.propertySaver,
          formatter,
          new string[] { "Checked" }
        );
      // Rewinding after both recording and applying lets every Apply read the stored value from
      // the first position.
      propertySaver.Rewind();
    }
  }

}
