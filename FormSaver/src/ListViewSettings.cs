/*
 * Keeps a list view's column settings. The constructor captures them only when there are columns,
 * and Apply forwards to them, along with the original snapshot's column settings when given. It
 * derives from Settings rather than ControlSettings, so child controls of the list view are not
 * visited, and its own Transfer stores nothing.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace FormSaver
{
  [Serializable]
  class ListViewSettings : Settings
  {
    ColumnHeaderCollectionSettings columnHeaderCollectionSettings;

    public ListViewSettings(ListView target, bool _includeContent)
      : base(target, _includeContent)
    {
      this.includeContent = _includeContent;

      Transfer(true, target, null, new BinaryFormatter());
      

      if (target.Columns.Count > 0)
        columnHeaderCollectionSettings = new ColumnHeaderCollectionSettings(target.Columns, includeContent);
    }


    public override void Apply(List<ValueToSet> valuesToSet, object obj, Settings originalSettings)
    {
      base.Apply(valuesToSet, obj, originalSettings);
      ListView listView = (ListView)obj;
      ListViewSettings original = (ListViewSettings)originalSettings;
      Transfer(false, listView, original, new BinaryFormatter());
      // A list view recorded with no columns skips this step.
      if (columnHeaderCollectionSettings != null)
        if (original == null)
          columnHeaderCollectionSettings.Apply(valuesToSet, listView.Columns, null);
        else
          columnHeaderCollectionSettings.Apply(valuesToSet, listView.Columns, original.columnHeaderCollectionSettings);
            
    }


    void Transfer(bool recording, ListView target, ListViewSettings originalSettings, IFormatter formatter)
    {
    }
  }

}
