/*
 * Builds one measure of a cube in one of three ways: from a server schema row, as an implicit
 * measure tied to a dimension item, or empty. The schema row's numeric aggregator and data-type
 * codes are converted into enums. After construction, recursive walks over the measure tree
 * collect implicit measures by dimension item, or mark the matching measures of another cube as
 * implicit; each cross-cube lookup goes through that cube's symbol table by unique name.
 * MergeCubes refreshes only the server-derived type, aggregation and default format. Pivot fields,
 * constituent measures and measure groups are found by scanning the cube's pivot table manager and
 * measure list on every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Ixvatro.ReportInterface;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Vivid.Model
{
	/// <summary>
	/// Measure object model.
	/// </summary>
	public partial class MeasureCache : CubeItemCache
	{
		/// <summary>
		/// Creates a measure below the given parent item.
		/// </summary>
		/// <param name="parentItem">The parent item.</param>
		public MeasureCache(IFrameworkItem parentItem)
			: base(parentItem)
		{
			InitializeAstNode();
		}

		/// <summary>
		/// Creates an empty measure without a cube.
		/// </summary>
		public MeasureCache()
			: this((DataRow)null, (CubeCache)null)
		{
			InitializeAstNode();
		}

		/// <summary>
		/// Creates a measure from a measure schema row of the cube.
		/// </summary>
		/// <param name="row">The schema row, or null.</param>
		/// <param name="cube">The cube holding the measure.</param>
		public MeasureCache(DataRow row, CubeCache cube)
			: this((IFrameworkItem)cube)
		{
			// A null row leaves every schema-derived property at its default; only the number
			// format and the server-calculated flag below are still assigned.
			if (row != null)
			{
				Caption = row["MEASURE_CAPTION"].ToString();
				Description = row["DESCRIPTION"].ToString();
				DisplayFolder = row["MEASURE_DISPLAY_FOLDER"].ToString();
				Expression = row["EXPRESSION"].ToString();
				NonUniqueName = row["MEASURE_NAME"].ToString();
				NumericPrecision = Convert.ToInt32(row["NUMERIC_PRECISION"], CultureInfo.CurrentCulture);
				NumericScale = Convert.ToInt32(row["NUMERIC_SCALE"], CultureInfo.InvariantCulture);
				// NameInCube starts equal to the unique name, so a row with MEASURE_UNIQUE_NAME
				// "[Measures].[Sales]" gives that same string for both.
				Name = row["MEASURE_UNIQUE_NAME"].ToString();
				NameInCube = Name;
				Units = row["MEASURE_UNITS"].ToString();
				MeasureGroup = row["MEASUREGROUP_NAME"].ToString();
				IsLocalCalculated = false;

				int dataTypeValue;
				// TryParse lets a missing or non-numeric DATA_TYPE or MEASURE_AGGREGATOR cell
				// leave DataType or Aggregation at its default instead of throwing.
				if (int.TryParse(row["DATA_TYPE"].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out dataTypeValue))
				{
					DataType = MapDataTypeIntToMeasureDataType(dataTypeValue);
				}

				int aggregationValue;
				if (int.TryParse(row["MEASURE_AGGREGATOR"].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out aggregationValue))
				{
					Aggregation = MapAggregationIntToAggregationType(aggregationValue);
				}

				DefaultNumberFormat = row["DEFAULT_FORMAT_STRING"].ToString();
			}

			NumberFormat = "General";
			// A measure counts as server calculated exactly when its expression is non-empty; for
			// a null row Expression was never set, so this is false.
			IsServerCalculated = !string.IsNullOrEmpty(Expression);
		}

		/// <summary>
		/// Creates an implicit measure that belongs to a dimension item.
		/// </summary>
		public MeasureCache(string caption, string description, string name, string expression, string dimensionItemName, CubeCache cube)
			: this((IFrameworkItem)cube)
		{
			Caption = caption;
			Description = description;
			Expression = expression;
			NonUniqueName = name;
			// SetName wraps the plain name, so name "Margin" gives Name "[Measures].[Margin]"
			// while NonUniqueName keeps "Margin"; NameInCube then copies the wrapped form.
			SetName(name);
			NameInCube = Name;
			IsLocalCalculated = false;
			DataType = MeasureDataType.Variant;
			NumberFormat = "General";
			AssociatedImplicitDimensionItem = dimensionItemName;
			IsImplicit = true;
			IsServerCalculated = !string.IsNullOrEmpty(Expression);
		}

		/// <summary>
		/// Sets the unique name of the measure from its plain name.
		/// </summary>
		/// <param name="nameWithoutBraces">The name without brackets.</param>
		public void SetName(string nameWithoutBraces)
		{
			// The invariant culture keeps the result independent of the user's locale.
			Name = string.Format(CultureInfo.InvariantCulture, "[Measures].[{0}]", nameWithoutBraces);
		}

		/// <summary>
		/// Maps the schema aggregator number to an aggregation type.
		/// </summary>
		public static AggregationType MapAggregationIntToAggregationType(int aggregationValue)
		{
			// Codes 1 to 7 and 127 have their own types; 0 and any unlisted value fall back to
			// Unknown, so for example 9 yields Unknown.
			switch (aggregationValue)
			{
				case 0:
					return AggregationType.Unknown;
				case 1:
					return AggregationType.Sum;
				case 2:
					return AggregationType.Count;
				case 3:
					return AggregationType.Min;
				case 4:
					return AggregationType.Max;
				case 5:
					return AggregationType.Avg;
				case 6:
					return AggregationType.Var;
				case 7:
					return AggregationType.Stdev;
				case 127:
					return AggregationType.Calculated;
				default:
					return AggregationType.Unknown;
			}
		}

		/// <summary>
		/// Maps the schema data type number to a measure data type.
		/// </summary>
		public static MeasureDataType MapDataTypeIntToMeasureDataType(int dataTypeValue)
		{
			// Any unlisted code, for example 11, falls back to WideChar, the same result as 130.
			switch (dataTypeValue)
			{
				case 2:
					return MeasureDataType.Short;
				case 3:
					return MeasureDataType.Long;
				case 4:
					return MeasureDataType.Float;
				case 5:
					return MeasureDataType.Double;
				case 6:
					return MeasureDataType.Currency;
				case 7:
					return MeasureDataType.Date;
				case 8:
					return MeasureDataType.Bstr;
				case 12:
					return MeasureDataType.Variant;
				case 18:
					return MeasureDataType.UnsignedShort;
				case 19:
					return MeasureDataType.UnsignedLong;
				case 129:
					return MeasureDataType.Char;
				case 130:
					return MeasureDataType.WideChar;
				default:
					return MeasureDataType.WideChar;
			}
		}

		/// <summary>
		/// Adds this implicit measure and its implicit child measures to the dictionary,
		/// keyed by the associated dimension item.
		/// </summary>
		public void GetImplicitMeasureDictionary(Dictionary<string, MeasureCache> implicitMeasureDictionary)
		{
			// A non-implicit measure adds nothing and its children are not visited, so an implicit
			// measure below a non-implicit parent is never collected by this walk.
			if (IsImplicit)
			{
				// On a duplicate key the earlier entry is kept unless this measure is in the
				// overlay, in which case it replaces the earlier one. Overlay measures therefore
				// win over those met earlier in the walk.
				if (implicitMeasureDictionary.ContainsKey(AssociatedImplicitDimensionItem))
				{
					if (IsInOverlay)
					{
						implicitMeasureDictionary.Remove(AssociatedImplicitDimensionItem);
						implicitMeasureDictionary.Add(AssociatedImplicitDimensionItem, this);
					}
				}
				else
				{
					implicitMeasureDictionary.Add(AssociatedImplicitDimensionItem, this);
				}

				foreach (CubeItemCache child in Children)
				{
					MeasureCache childMeasure = child as MeasureCache;
					if (childMeasure != null)
					{
						childMeasure.GetImplicitMeasureDictionary(implicitMeasureDictionary);
					}
				}
			}
		}

		/// <summary>
		/// Copies the implicit state of this measure and its child measures to the matching measures of another cube.
		/// </summary>
		public void CopyIsImplicit(CubeCache destinationCube)
		{
			if (IsImplicit)
			{
				// The match is by unique Name; when the destination cube has no such measure
				// nothing is copied, and the walk still continues into the children.
				MeasureCache destinationMeasure = destinationCube.SymbolTable[typeof(MeasureCache), Name] as MeasureCache;
				if (destinationMeasure != null)
				{
					destinationMeasure.AssociatedImplicitDimensionItem = AssociatedImplicitDimensionItem;
					destinationMeasure.IsImplicit = true;
				}
			}

			// Unlike GetImplicitMeasureDictionary, children are visited even when this measure is
			// not implicit.
			foreach (CubeItemCache child in Children)
			{
				MeasureCache childMeasure = child as MeasureCache;
				if (childMeasure != null)
				{
					childMeasure.CopyIsImplicit(destinationCube);
				}
			}
		}

		/// <summary>
		/// Takes the server data of the matching measure of an updated cube.
		/// </summary>
		public override void MergeCubes(CubeCache updatedCube)
		{
			// The base merge runs before the null check, so it also sees a null updatedCube.
			base.MergeCubes(updatedCube);
			if (updatedCube == null)
			{
				return;
			}

			// Only data type, aggregation and default number format are taken over; caption,
			// expression and the user-set NumberFormat stay as they are.
			MeasureCache updatedMeasure = updatedCube.SymbolTable[typeof(MeasureCache), Name] as MeasureCache;
			if (updatedMeasure != null)
			{
				DataType = updatedMeasure.DataType;
				Aggregation = updatedMeasure.Aggregation;
				DefaultNumberFormat = updatedMeasure.DefaultNumberFormat;
			}
		}

		/// <summary>
		/// Returns the data field of the pivot table that shows this measure, or null.
		/// </summary>
		public override PivotField GetPivotField()
		{
			// Fields are matched by exact unique name against the pivot table's data fields; null
			// entries are skipped.
			foreach (PivotField field in Cube.PivotTableManager.PivotTableExcel.GetDataFields)
			{
				if (field != null && field.Name == Name)
				{
					return field;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the measures this measure is built from.
		/// </summary>
		internal List<MeasureCache> GetConstituentMeasures()
		{
			List<MeasureCache> constituentMeasures = new List<MeasureCache>();
			// A measure without an expression is its own single constituent; otherwise the pivot
			// table manager resolves the measures that the expression refers to.
			if (string.IsNullOrEmpty(Expression))
			{
				constituentMeasures.Add(this);
				return constituentMeasures;
			}

			return Cube.PivotTableManager.GetConstituentMeasures(Expression);
		}

		/// <summary>
		/// The measure groups of the cube that contain this measure.
		/// </summary>
		public IList<MeasureGroupCache> MeasureGroups
		{
			get
			{
				// Without a cube the result is null, not an empty list.
				if (Cube == null)
				{
					return null;
				}

				List<MeasureGroupCache> measureGroups = new List<MeasureGroupCache>();
				// Groups are found among Cube.Measures. Each group's measures are compared by
				// reference, so an equal but distinct instance does not count, and the break adds
				// each group at most once.
				foreach (MeasureCache measure in Cube.Measures)
				{
					MeasureGroupCache measureGroup = measure as MeasureGroupCache;
					if (measureGroup != null)
					{
						foreach (MeasureCache groupMeasure in measureGroup.Measures)
						{
							if (ReferenceEquals(groupMeasure, this))
							{
								measureGroups.Add(measureGroup);
								break;
							}
						}
					}
				}

				return measureGroups;
			}
		}
	}
}
