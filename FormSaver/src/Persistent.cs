using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PersistentObjects
{
  /// <summary>
  /// An object saved whole to a file and read back from it. A file saved under another
  /// CurrentVersion is refused on Load.
  /// </summary>
  [Serializable]
  public abstract class Persistent
  {
    int savedVersion;

    public abstract int CurrentVersion();

    public void Save(string filename)
    {
      savedVersion = CurrentVersion();
      using (FileStream stream = File.Create(filename))
        new BinaryFormatter().Serialize(stream, this);
    }

    public static Persistent Load(string filename)
    {
      using (FileStream stream = File.OpenRead(filename))
      {
        Persistent persistent = (Persistent)new BinaryFormatter().Deserialize(stream);
        if (persistent.savedVersion != persistent.CurrentVersion())
          throw new Exception(filename + " was saved by version " + persistent.savedVersion + ", not " + persistent.CurrentVersion());
        return persistent;
      }
    }
  }
}
