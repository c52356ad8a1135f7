/*
 * Serializable snapshot of a PropertyMappingPair. The source object is stored as it is and the
 * target as its ToString text, which ToPropertyMappingPair turns back into a target through the
 * given mapping's TargetFromString.
 */
using System;

namespace Ixvatro.Vivid.Visualizers.Configuration
{
	[Serializable]
	public class PersistentPropertyMappingPair
	{
		private object _source;
		private string _target;

		public static PersistentPropertyMappingPair FromPropertyMappingPair(PropertyMappingPair propertyMappingPair)
		{
			return new PersistentPropertyMappingPair
			{
				_source = propertyMappingPair.Source,
				_target = propertyMappingPair.Target.ToString()
			};
		}

		public PropertyMappingPair ToPropertyMappingPair(VisualPropertyMapping visualPropertyMapping)
		{
			return new PropertyMappingPair(visualPropertyMapping)
			{
				Source = _source,
				Target = visualPropertyMapping.TargetFromString(_target)
			};
		}
	}
}
