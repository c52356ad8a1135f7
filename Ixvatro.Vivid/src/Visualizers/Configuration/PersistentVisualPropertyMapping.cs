/*
 * Turns a live VisualPropertyMapping into a serializable snapshot and back again.
 * FromVisualPropertyMapping records the mapping's concrete runtime type and refers to its measure
 * by cube name rather than by object. It turns the constant and range values into strings and
 * converts each discrete and manual pair through PersistentPropertyMappingPair. Loading reverses
 * this: the overload taking a configuration builds an instance of the recorded type by reflection,
 * then hands it to the overload taking a ready instance. That overload resolves the measure in the
 * cube cache's symbol table and parses values back with the mapping's own TargetFromString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.Visualizers.Configuration
{
    /// <summary>
    /// Persistent property mapping that carries just enough data to reconstitute the data mapping at a later time.
    /// </summary>
    [Serializable]
    public class PersistentVisualPropertyMapping
    {
        /// <summary>
        /// The measure is kept by its NameInCube, or null when the mapping had no measure cache;
        /// loading resolves it again through the cube cache symbol table.
        /// </summary>
        private String _measureCacheName;
        private VisualPropertyMappingSourceType _visualPropertyMappingSourceType;
        /// <summary>
        /// Concrete runtime type of the saved mapping, captured with GetType, so loading can
        /// construct the same derived class rather than the base one.
        /// </summary>
        private Type _visualPropertyMappingDerivedType;
        /// <summary>
        /// The source type is stored as a Type object, while the target is kept only by its name.
        /// </summary>
        private Type _sourceType;
        private String _targetTypeName;
        private VisualPropertyMappingType _visualPropertyMappingType;
        /// <summary>
        /// The constant and both range bounds are kept as ToString text and stay null when the
        /// source value was null; on load they are parsed back with TargetFromString.
        /// </summary>
        private String _constant;
        private String _continuousMinimum;
        private String _continuousMaximum;
        private Boolean _isSmoothBetweenDiscreteSetPoints;
        /// <summary>
        /// FromVisualPropertyMapping sets both pair lists to new lists even when the source has no
        /// pairs, so the loading loops can iterate them directly.
        /// </summary>
        private List<PersistentPropertyMappingPair> _discreteMappings;
        private List<PersistentPropertyMappingPair> _manualMappings;

        public string Name { get; set; }

        /// <summary>
        /// Converts a visual property mapping to a persistent form.
        /// </summary>
        /// <param name="visualPropertyMapping">Visual property mapping to convert.</param>
        /// <returns>Persistent representation of the visual property mapping.</returns>
        public static PersistentVisualPropertyMapping FromVisualPropertyMapping(VisualPropertyMapping visualPropertyMapping)
        {
            PersistentVisualPropertyMapping persistentVisualPropertyMapping = new PersistentVisualPropertyMapping();

            persistentVisualPropertyMapping.Name = visualPropertyMapping.Name;
            
            // A missing measure cache is saved as a null name, which the loader treats like an
            // empty one and skips.
            if (visualPropertyMapping.MeasureCache == null)
            {
                persistentVisualPropertyMapping._measureCacheName = null;
            }
            else
            {
                persistentVisualPropertyMapping._measureCacheName = visualPropertyMapping.MeasureCache.NameInCube;
            }

            persistentVisualPropertyMapping._visualPropertyMappingSourceType = visualPropertyMapping.VisualPropertyMappingSourceType;

            persistentVisualPropertyMapping._sourceType = visualPropertyMapping.SourceType;

            persistentVisualPropertyMapping._targetTypeName = visualPropertyMapping.TargetTypeName;

            persistentVisualPropertyMapping._visualPropertyMappingDerivedType = visualPropertyMapping.GetType();

            persistentVisualPropertyMapping._visualPropertyMappingType = visualPropertyMapping.VisualPropertyMappingType;

            if (visualPropertyMapping.Constant != null)
            {
                persistentVisualPropertyMapping._constant = visualPropertyMapping.Constant.ToString();
            }

            if (visualPropertyMapping.ContinuousMinimum != null)
            {
                persistentVisualPropertyMapping._continuousMinimum = visualPropertyMapping.ContinuousMinimum.ToString();
            }

            if (visualPropertyMapping.ContinuousMaximum != null)
            {
                persistentVisualPropertyMapping._continuousMaximum = visualPropertyMapping.ContinuousMaximum.ToString();
            }

            persistentVisualPropertyMapping._isSmoothBetweenDiscreteSetPoints = visualPropertyMapping.IsSmoothBetweenDiscreteSetPoints;

            // Pairs are converted one by one in source order, so the saved list keeps the order of
            // the live one.
            persistentVisualPropertyMapping._discreteMappings = new List<PersistentPropertyMappingPair>();
            foreach (PropertyMappingPair propertyMappingPair in visualPropertyMapping.DiscreteMappings)
            {
                persistentVisualPropertyMapping._discreteMappings.Add(PersistentPropertyMappingPair.FromPropertyMappingPair(propertyMappingPair));
            }

            persistentVisualPropertyMapping._manualMappings = new List<PersistentPropertyMappingPair>();
            foreach (PropertyMappingPair propertyMappingPair in visualPropertyMapping.ManualMappings)
            {
                persistentVisualPropertyMapping._manualMappings.Add(PersistentPropertyMappingPair.FromPropertyMappingPair(propertyMappingPair));
            }

            return persistentVisualPropertyMapping;
        }

        /// <summary>
        /// Converts a persistent visual property mapping to a visual property mapping. This operation determines and
        /// utilizes the appropriate visual property mapping derived class constructor to create the data mapping as
        /// well as the base <see cref="VisualPropertyMapping"/>. If the property mappings you want to load cannot be
        /// inflated with this function, then construct your property mappings and use
        /// <see cref="ToVisualPropertyMapping(Ixvatro.Vivid.Model.CubeCache,VisualPropertyMapping)"/>.
        /// </summary>
        /// <param name="visualizerConfiguration">Configuration to associate with this data mapping.</param>
        /// <param name="cubeCache">Cube cache containing definition of the cube and measure groups, dimensions, and other model items.</param>
        /// <returns>Visual property mapping that has been hydrated in COM space.</returns>
        public VisualPropertyMapping ToVisualPropertyMapping(VisualizerConfiguration visualizerConfiguration, CubeCache cubeCache)
        {
            VisualPropertyMapping visualPropertyMapping = null;

            // Looks up a public instance constructor on the recorded type that takes exactly one
            // VisualizerConfiguration. If the type has none, nothing is built and null is
            // returned, and the caller must construct the mapping itself and use the other
            // overload.
            var constructor = _visualPropertyMappingDerivedType.GetConstructor(new Type[] { typeof(VisualizerConfiguration) });
            if (constructor != null)
            {
                // The new instance receives the configuration through its constructor; every other
                // saved value is copied in by the call below.
                visualPropertyMapping = (VisualPropertyMapping)constructor.Invoke(new VisualizerConfiguration[] { visualizerConfiguration });

                ToVisualPropertyMapping(cubeCache, visualPropertyMapping);
            }

            return visualPropertyMapping;
        }

        /// <summary>
        /// Converts a persistent visual property mapping to a visual property mapping. The visual property mapping
        /// must be a type that derives from <see cref="VisualPropertyMapping"/>.
        /// </summary>
        /// <param name="cubeCache">Cube cache containing definition of the cube and measure groups, dimensions, and other model items.</param>
        /// <param name="visualPropertyMapping">Visual property mapping instance to hydrate in COM space.</param>
        /// <returns>Visual property mapping that has been hydrated in COM space.</returns>
        public VisualPropertyMapping ToVisualPropertyMapping(CubeCache cubeCache, VisualPropertyMapping visualPropertyMapping)
        {
            visualPropertyMapping.Name = Name;

            // A null or empty name leaves whatever MeasureCache the instance already has. If the
            // symbol table returns something other than a MeasureCache, the as cast sets null.
            if (!String.IsNullOrEmpty(_measureCacheName))
            {
                visualPropertyMapping.MeasureCache = cubeCache.SymbolTable[typeof(MeasureCache), _measureCacheName] as MeasureCache;
            }

            visualPropertyMapping.VisualPropertyMappingSourceType = _visualPropertyMappingSourceType;

            visualPropertyMapping.SourceType = _sourceType;

            visualPropertyMapping.TargetTypeName = _targetTypeName;

            visualPropertyMapping.VisualPropertyMappingType = _visualPropertyMappingType;

            // These conversions run only after SourceType and TargetTypeName have been restored on
            // the same instance that will hold the parsed values.
            visualPropertyMapping.Constant = visualPropertyMapping.TargetFromString(_constant);

            visualPropertyMapping.ContinuousMinimum = visualPropertyMapping.TargetFromString(_continuousMinimum);

            visualPropertyMapping.ContinuousMaximum = visualPropertyMapping.TargetFromString(_continuousMaximum);

            visualPropertyMapping.IsSmoothBetweenDiscreteSetPoints = _isSmoothBetweenDiscreteSetPoints;

            // Pairs are appended to the instance's existing lists without clearing them, and each
            // is rebuilt against this mapping instance.
            foreach (PersistentPropertyMappingPair discreteMapping in _discreteMappings)
            {
                visualPropertyMapping.DiscreteMappings.Add(discreteMapping.ToPropertyMappingPair(visualPropertyMapping));
            }

            foreach (PersistentPropertyMappingPair manualMapping in _manualMappings)
            {
                visualPropertyMapping.ManualMappings.Add(manualMapping.ToPropertyMappingPair(visualPropertyMapping));
            }

            return visualPropertyMapping;
        }
    }
}
