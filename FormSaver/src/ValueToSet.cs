/*
 * One queued assignment: the property, its target object and the value to set.
 */
using System.Reflection;

namespace FormSaver
{
  struct ValueToSet
  {
    public PropertyInfo property;
    public object ownerObject;
    public object value;
  }
}
