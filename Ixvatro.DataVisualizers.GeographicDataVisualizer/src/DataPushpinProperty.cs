/*
 * Pairs a marker field's name with a type name string, both taken as the map page gives them.
 */
using System;

namespace Ixvatro.DataVisualizers.GeographicDataVisualizer
{
  [Serializable]
  public class DataPushpinProperty
  {
    public string Name { get; private set; }
    public string TypeName { get; private set; }

    public DataPushpinProperty(string name, string typeName)
    {
      Name = name;
      TypeName = typeName;
    }
  }
}
