/*
 * Builds a settings object for each child control. It walks the control's type hierarchy from most
 * derived upward and uses the first FormSaver class named after that type plus a Settings suffix.
 * Recording, with a null list, creates and stores these under a key. Applying walks the same
 * controls, finds each key and lets the stored settings queue values, passing the original
 * snapshot's entry when there is one.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Collections.Generic;

namespace FormSaver
{
  [Serializable]
  class ControlCollectionSettings : Settings
  {
    Dictionary<string, Settings> controlsSettings = new Dictionary<string, Settings>();

    public ControlCollectionSettings(Control.ControlCollection controlCollection, bool _includeContent)
      : base(controlCollection, _includeContent)
    {
      this.includeContent = _includeContent;

      Transfer(null, controlCollection, null);


    }


    public override void Apply(List<ValueToSet> valuesToSet, object obj, Settings originalSettings)
    {
      base.Apply(valuesToSet, obj, originalSettings);
      Transfer(valuesToSet, (Control.ControlCollection)obj, (ControlCollectionSettings)originalSettings);
    }

    void Transfer(List<ValueToSet> valuesToSet, Control.ControlCollection controlCollection, ControlCollectionSettings originalSettings)
    {
      Assembly thisExe = Assembly.GetExecutingAssembly();
      List<string> usedNames = new List<string>();
      foreach (Control control in controlCollection)
      {
        Type type = control.GetType();
        // Example: a TextBox named txt finds no TextBoxSettings, then finds TextBoxBaseSettings,
        // which gives the key TextBox(TextBoxBase)txt. Controls with no closer match end at
        // ControlSettings.
        for (Type baseType = type; baseType != null; baseType = baseType.BaseType)
        {
          Type t = thisExe.GetType("FormSaver." + baseType.Name + "Settings");
          if (t != null && t.IsClass)
          {
            string name = type.Name + "(" + baseType.Name + ")" + control.Name;
            while (usedNames.Contains(name))
              name += "*";
            usedNames.Add(name);

            if (valuesToSet == null)
            {
              object[] arguments = { control, includeContent };
              Settings cs = null;
              try
              {
                cs = (Settings) Activator.CreateInstance(t, arguments);
              }
              catch (TargetInvocationException tie)
              {
                // Activator wraps constructor exceptions, so the inner exception is rethrown to
                // show the real error.
                throw tie.InnerException;
              }
              if (cs != null)
              {
                this.controlsSettings.Add(name, cs);
                break;
              }
            }
            else
              if (controlsSettings.ContainsKey(name))
              {
                Settings cs = controlsSettings[name];
                Settings os = null;
                if(originalSettings!=null && originalSettings.controlsSettings.ContainsKey(name))
                  os = originalSettings.controlsSettings[name];

                cs.Apply(valuesToSet, control, os);
                // The loop breaks only once a stored entry is found. If the key is missing, it
                // goes on to the next base type, under a new key.
                break;
              }

          }
        }
      }
    }
  }

}
