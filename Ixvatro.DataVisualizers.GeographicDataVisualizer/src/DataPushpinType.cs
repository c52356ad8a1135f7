/*
 * Describes a marker type by its name and the fields it carries, as read back from the map page.
 * Equality and hash code use only Name, so two instances with the same name but different property
 * lists compare equal, and a null Name hashes to zero.
 */
using System;
using System.Collections.Generic;

namespace Ixvatro.DataVisualizers.GeographicDataVisualizer
{
  [Serializable]
  public class DataPushpinType
  {
    public string Name { get; private set; }
    public List<DataPushpinProperty> DataPushpinProperties { get; private set; }

    public DataPushpinType(string name)
    {
      Name = name;
      DataPushpinProperties = new List<DataPushpinProperty>();
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as DataPushpinType);
    }

    public bool Equals(DataPushpinType dataPushpinType)
    {
      return dataPushpinType != null && Name == dataPushpinType.Name;
    }

    public override int GetHashCode()
    {
      if (Name != null)
      {
        return Name.GetHashCode();
      }
      else
      {
        return 0;
      }
    }
  }
}
