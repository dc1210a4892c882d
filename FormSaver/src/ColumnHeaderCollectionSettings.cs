/*
 * Keeps one ColumnHeaderSettings per list view column, keyed by column name. The constructor
 * records every column. Apply walks the live columns again, looks each one up by the same key and
 * lets it queue values. When the original snapshot has an entry under that key, that entry is
 * passed along.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace FormSaver
{
  [Serializable]
  class ColumnHeaderCollectionSettings : Settings
  {
    Dictionary<string, ColumnHeaderSettings> columnHeaderSettings = new Dictionary<string, ColumnHeaderSettings>();

    public ColumnHeaderCollectionSettings(ListView.ColumnHeaderCollection columnHeaderCollection, bool _includeContent)
      : base(columnHeaderCollection, _includeContent)
    {
      this.includeContent = _includeContent;

      Transfer(null, columnHeaderCollection,null);

    }
    public override void Apply(List<ValueToSet> valuesToSet, object obj, Settings originalSettings)
    {
      base.Apply(valuesToSet, obj, originalSettings);
      Transfer(valuesToSet, (ListView.ColumnHeaderCollection)obj, (ColumnHeaderCollectionSettings)originalSettings);
    }

    void Transfer(List<ValueToSet> valuesToSet, ListView.ColumnHeaderCollection columnHeaderCollection, ColumnHeaderCollectionSettings originalSettings)
    {
      List<string> usedNames = new List<string>();
      foreach (ColumnHeader columnHeader in columnHeaderCollection)
      {
        string name = columnHeader.Name;
        // A duplicate name gets one star per earlier use, so columns named col, col and col become
        // col, col* and col**. Both passes walk the columns in order, so the keys match up.
        while (usedNames.Contains(name))
          name += "*";
        usedNames.Add(name);

        if (valuesToSet == null)
          this.columnHeaderSettings.Add(name, new ColumnHeaderSettings(columnHeader, includeContent));
        else
          if (columnHeaderSettings.ContainsKey(name))
          {
            // Only columns that existed at recording time reach this point; columns added since
            // then are left as they are.
            ColumnHeaderSettings cs = columnHeaderSettings[name];
            ColumnHeaderSettings os = null;
            if(originalSettings!=null && originalSettings.columnHeaderSettings.ContainsKey(name))
              os = originalSettings.columnHeaderSettings[name];
            
            cs.Apply(valuesToSet, columnHeader, os);
          }
      }
    }
  }

}
