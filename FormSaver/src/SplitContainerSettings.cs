/*
 * Records a split container's SplitterDistance after the base ControlSettings has handled its
 * panels, whether or not content saving is on. On Apply, it queues the stored distance to be set
 * back. The stream is rewound after each pass so the next Apply reads from the start.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace FormSaver
{
  [Serializable]
  class SplitContainerSettings : ControlSettings
  {
    PropertySaver propertySaver = new PropertySaver();

    public SplitContainerSettings(SplitContainer target, bool _includeContent)
      : base(target, _includeContent)
    {
      this.includeContent = _includeContent;

      Transfer(null, target, null, new BinaryFormatter());

    }

    public override void Apply(List<ValueToSet> valuesToSet, object obj, Settings originalSettings)
    {
      base.Apply(valuesToSet, obj, originalSettings);
      Transfer(valuesToSet, (SplitContainer)obj, (SplitContainerSettings)originalSettings, new BinaryFormatter());
    }

    void Transfer(List<ValueToSet> valuesToSet, SplitContainer target, SplitContainerSettings originalSettings, IFormatter formatter)
    {
      // Unlike the check box, combo box and text settings, this runs without checking
      // includeContent.
      propertySaver.TransferProperties(
        valuesToSet,
        target,
        originalSettings==null?null:originalSettings.propertySaver,
        formatter,
        new string[] { "SplitterDistance" }
      );
      propertySaver.Rewind();
    }
  }

}
