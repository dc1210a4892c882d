/*
 * Stores property values as a sequence of binary-formatted objects in one memory stream. Recording
 * appends them, and applying reads them back in the same order. Callers must therefore use the
 * same property list both times and rewind between passes.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace FormSaver
{
  [Serializable]
  class PropertySaver
  {
    protected MemoryStream stream = new MemoryStream();

    internal void TransferObject(bool recording, IFormatter formatter, ref object obj)
    {
      if (recording)
        formatter.Serialize(stream, obj);
      else
        obj = formatter.Deserialize(stream);
    }

    void TransferProperty(List<ValueToSet> valuesToSet, object ownerObject, PropertySaver originalPropertySaver, IFormatter formatter, PropertyInfo property)
    {
      object objValue = property.GetValue(ownerObject, null);
      if (valuesToSet == null)
        formatter.Serialize(stream, objValue);
      else
      {
        object obj = formatter.Deserialize(stream);
        // With an original snapshot, a stored value is queued only if the live value still equals
        // the snapshot's value. For example, if the snapshot recorded a width of 120 and the
        // column is now 150, the column keeps 150.
        if (originalPropertySaver != null)
        {
          object originalObj = formatter.Deserialize(originalPropertySaver.stream);
          if (!SafeCompare(originalObj, objValue))
            return;
        }
        ValueToSet vts;
        vts.property = property;
        vts.ownerObject = ownerObject;
        vts.value = obj;
        valuesToSet.Add(vts);
      }
    }

    bool SafeCompare(object first, object second)
    {
      // Two nulls count as equal.
      if (first == null)
        return second == null;
      if (second == null)
        return false;
      return first.Equals(second);
    }

    internal void TransferProperties(List<ValueToSet> valuesToSet, object obj, PropertySaver originalPropertySaver, IFormatter formatter, string[] properties)
    {
      Type type = obj.GetType();
      foreach (string s in properties)
        TransferProperty(valuesToSet, obj, originalPropertySaver, formatter, type.GetProperty(s));
    }

    internal void Rewind()
    {
      stream.Seek(0, SeekOrigin.Begin);
    }
  }

}
