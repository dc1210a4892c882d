/*
 * Abstract root of all settings classes: it holds the content flag and a no-op Apply, so every
 * override can call base.Apply.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace FormSaver
{
  [Serializable]
  abstract class Settings
  {
    protected bool includeContent;
    public Settings(Object target, bool _includeContent)
    {
      this.includeContent = _includeContent;
    }
    public virtual void Apply(System.Collections.Generic.List<ValueToSet> valuesToSet, object obj, Settings originalSettings)
    {

    }

  }
}
