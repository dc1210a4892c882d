/*
 * Bundles the recorded form settings with the load-time snapshot they are later compared against.
 * It also holds the name used as the file to save under, for storage through the Persistent base
 * class.
 */
using System;
using PersistentObjects;
using System.Windows.Forms;

namespace FormSaver
{
  [Serializable]
  class PersistentFormSettings : Persistent
  {
    FormSettings formSettings;
    string name;
    FormSettings basedOnOriginal;

    public FormSettings FormSettings  {get { return formSettings; } set {formSettings = value;}}
    public FormSettings BasedOnOriginal { get { return basedOnOriginal; } }
    
    public PersistentFormSettings(string _name, FormSettings _formSettings, FormSettings _basedOnOriginal)
    {
      basedOnOriginal = _basedOnOriginal;
      name = _name;
      FormSettings = _formSettings;
    }
    public override int CurrentVersion()
    {
      return 112;
    }

    internal string Filename()
    {
      return name;
    }
  }
}
