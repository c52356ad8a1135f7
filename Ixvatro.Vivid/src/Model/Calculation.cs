/*
 * Models a user-defined calculated member or named set on a cube. The constructors seed Caption,
 * Formula, names and MemberType from a measure, a dimension item, a named set, a server calculated
 * member or raw strings, and FullyQualifiedName keeps NonUniqueName and Name in step.
 * AddOrUpdateCalculation then pushes the result into the pivot table, or into the AMO cube for
 * DAX, or through NamedDimensionSet for sets. It also files the result under FullPath in the
 * measure lists and hides the item it stands in for. The four persisted properties share one
 * setter pattern, whose explicitly-set flags decide which XML attributes the emit methods write.
 * CopyFrom, MergeFrom and DuplicateInto carry those same four values to other instances.
 */
namespace Ixvatro.Vivid.Model {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    
    
	    /// <summary>
	    /// The Calculation class defined in the Vivid Cube Model.
	    /// </summary>
		[AstSchemaTypeBindingAttribute("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
	    public class Calculation : MeasureCache
		    {
			
			#region Fields
			
						/// <summary>
						/// Dot-separated location in the measure list; only the first segment is
						/// matched against cube measures when the calculation is filed.
						/// </summary>
						private string _fullPath;
			/// <summary>
			/// Flag indicating whether the FullPath property has been explicitly set on this object or not.
			/// </summary>
			private bool _isFullPathExplicitlySet = false;
			/// <summary>
			/// Counts every permitted set attempt, including ones that leave the value unchanged or
			/// that run while change infrastructure is disabled.
			/// </summary>
			private int _countSetFullPath = 0;
			
						/// <summary>
						/// Expression text sent to the pivot table or AMO cube; for measure groups
						/// and dimensions it holds a user-facing notice instead.
						/// </summary>
						private string _formula;
			/// <summary>
			/// Flag indicating whether the Formula property has been explicitly set on this object or not.
			/// </summary>
			private bool _isFormulaExplicitlySet = false;
			private int _countSetFormula = 0;
			
						/// <summary>
						/// Cube item this calculation was built from or replaces; it is hidden once
						/// the calculation is added.
						/// </summary>
						private CubeItemCache _associatedCubeItemCache;
			
						/// <summary>
						/// Member selects the calculated-member path of AddOrUpdateCalculation; Set
						/// routes through NamedDimensionSet.
						/// </summary>
						private Ixvatro.ReportInterface.CalculatedMemberType _memberType;
			/// <summary>
			/// Flag indicating whether the MemberType property has been explicitly set on this object or not.
			/// </summary>
			private bool _isMemberTypeExplicitlySet = false;
			private int _countSetMemberType = 0;
			#endregion

			#region Constructors

			/// <summary>
			/// Framework constructor: sets no defaults, so MemberType keeps its enum default and
			/// Formula stays null until assigned.
			/// </summary>
			public Calculation(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) : 
					base(parentItem)
			{
				this.InitializeAstNode();
			}

				#region Calculation Define Constructor

				/// <summary>
				/// Defines a new instance of Calculation.
				/// </summary>
				public Calculation() 
					: base()
				{ 
					// Every constructor calls InitializeAstNode first, before any property is
					// assigned.
					this.InitializeAstNode();
					MemberType = Ixvatro.ReportInterface.CalculatedMemberType.CalculatedMember;
					try
					{
						// Seeds non-null empty strings so later string operations on NonUniqueName
						// and Formula do not meet null.
						this.NonUniqueName = string.Empty;
						this.Formula = string.Empty;
					}
					catch(Exception ex)
					{
					}
				}

				/// <summary>
				/// Builds a member calculation that mirrors an existing measure, copying its
				/// naming, folder, group and formats and keeping a reference to it.
				/// </summary>
				public Calculation(MeasureCache measure)
				{
				 	this.InitializeAstNode();
					MemberType = Ixvatro.ReportInterface.CalculatedMemberType.CalculatedMember;
					Caption = measure.Caption;
					Description = measure.Description;
					// A server-side calculated measure with a non-empty Expression keeps that
					// expression; any other measure is wrapped by referencing its NameInCube, so
					// the new calculation initially returns the same values.
					if (measure.IsServerCalculated && !string.IsNullOrEmpty(measure.Expression))
					{
						Formula = measure.Expression;
					}
					else
					{
						Formula = measure.NameInCube;
					}

					NonUniqueName = measure.NonUniqueName;
					NameInCube = measure.NameInCube;
					// Set through the property so the measure records a back-reference to this
					// calculation.
					AssociatedCubeItemCache = measure;
					MeasureGroup = measure.MeasureGroup;
					DisplayFolder = measure.DisplayFolder;
					NumberFormat = measure.NumberFormat;
					DefaultNumberFormat = measure.DefaultNumberFormat;

					// Checked last so that it overwrites the Formula chosen above; measure groups
					// have no expression to edit.
					if (measure is MeasureGroupCache)
					{
						Formula = "There are no formulas to edit in Measure Groups.\nRename is allowed for the Super Analyst role.";
					}
				}

				/// <summary>
				/// Builds a set-type calculation whose formula is the dimension item's unique name;
				/// Name is copied from the item rather than derived from FullyQualifiedName.
				/// </summary>
				public Calculation(DimensionItemCache dimensionItem)
				{
					InitializeAstNode();

					MemberType = Ixvatro.ReportInterface.CalculatedMemberType.CalculatedSet;
					Caption = dimensionItem.Caption;
					Formula = dimensionItem.NameInCube;
					NonUniqueName = dimensionItem.NonUniqueName;
					NameInCube = dimensionItem.NameInCube;
					Name = dimensionItem.Name;
					AssociatedCubeItemCache = dimensionItem;

					// Overwrites the formula assigned earlier with a notice, because a whole
					// dimension has no editable set expression.
					if (dimensionItem is DimensionCache)
					{
						Formula = "There are no formulas to edit in Dimensions.\nRename is allowed for the Super Analyst role.";
					}
				}

				/// <summary>
				/// Copies a named set's text and names only; AssociatedCubeItemCache and Name are
				/// left unset.
				/// </summary>
				public Calculation(NamedDimensionSet namedSet)
				{
				 	InitializeAstNode();

					MemberType = Ixvatro.ReportInterface.CalculatedMemberType.CalculatedSet;
					Caption = namedSet.Caption;
					Description = namedSet.Description;
					Formula = namedSet.Formula;
					NonUniqueName = namedSet.NonUniqueName;
					NameInCube = namedSet.NameInCube;
				}

				/// <summary>
				/// fullyQualifiedName is stored raw as NameInCube and also parsed by
				/// FullyQualifiedName, which derives NonUniqueName and Name from it.
				/// </summary>
				public Calculation(string caption, string formula, string fullyQualifiedName, string fullPath, string numberFormat, string defaultNumberFormat)
				{
					InitializeAstNode();

					MemberType = Ixvatro.ReportInterface.CalculatedMemberType.CalculatedMember;
					Caption = caption;
					Formula = formula;
					NameInCube = fullyQualifiedName;
					FullyQualifiedName = fullyQualifiedName;
					FullPath = fullPath;

					NumberFormat = numberFormat;
					DefaultNumberFormat = defaultNumberFormat;
				}

				/// <summary>
				/// Rebuilds a calculation from a member already on the pivot table; its Name may be
				/// bracketed, as in [Measures].[Margin], or bare.
				/// </summary>
				public Calculation(Ixvatro.ReportInterface.CalculatedMember calculatedMember)
				{
					InitializeAstNode();

					MemberType = Ixvatro.ReportInterface.CalculatedMemberType.CalculatedMember;
					if (calculatedMember.Name.Contains("["))
					{
						// A bracketed name is reduced by GetMeasureNameOnly so the caption carries
						// no MDX brackets.
						Caption = Utility.Helper.GetMeasureNameOnly(calculatedMember.Name);
					}
					else
					{
						Caption = calculatedMember.Name;
					}

					Formula = calculatedMember.Formula;
					// Must run before the next line: parsing the name fills NonUniqueName, which
					// NameInCube then copies. A name that lacks the [Measures].[ ] wrapper leaves
					// both empty.
					FullyQualifiedName = calculatedMember.Name;
					NameInCube = NonUniqueName;
				}

				/// <summary>
				/// When true, AddOrUpdateCalculation creates an AMO measure instead of a
				/// pivot-table calculated member.
				/// </summary>
				public bool IsDax { get; set; }

				/// <summary>
				/// Derived from NonUniqueName rather than stored: Sales yields [Measures].[Sales],
				/// and an empty or null NonUniqueName yields an empty string.
				/// </summary>
				public string FullyQualifiedName
				{
					get
					{                
						if (string.IsNullOrEmpty(NonUniqueName))
							return string.Empty;
						else
							return string.Format(System.Globalization.CultureInfo.CurrentCulture, "[Measures].[{0}]", NonUniqueName);
					}
					// Parses a [Measures].[...] name back into NonUniqueName and then sets Name to
					// the rebuilt full name.
					set
					{
						// Thirteen is the length of the bare wrapper, twelve characters of
						// [Measures].[ plus the closing ]; any string that is shorter or does not
						// match clears NonUniqueName.
						if ((string.IsNullOrEmpty(value)) ||
							(value.Length < 13) ||
							(!value.StartsWith("[Measures].[", StringComparison.CurrentCultureIgnoreCase)) ||
							(!value.EndsWith("]", StringComparison.CurrentCultureIgnoreCase)))
							NonUniqueName = string.Empty;
						else
							NonUniqueName = value.Substring(12, value.Length - 13);

						// Name is kept equal to the full form, so lookups by Name and by
						// FullyQualifiedName agree until a caller prefixes Name with a location.
						Name = FullyQualifiedName;
					}
				}

				/// <summary>
				/// After the base merge, only MemberType is taken from the calculation with the
				/// same Name in the updated cube's symbol table; nothing else changes if there is
				/// no match.
				/// </summary>
				public override void MergeCubes(CubeCache updatedCube)
				{
					base.MergeCubes(updatedCube);

					Calculation calc = updatedCube.SymbolTable[typeof(Calculation), this.Name] as Calculation;
					if (calc != null)
					{
						this.MemberType = calc.MemberType;
					}
				}

				/// <summary>
				/// Convenience overload that always replaces an existing calculated member of the
				/// same name.
				/// </summary>
				internal bool AddOrUpdateCalculation(PivotTableManager pivotTableManager, string location, bool isRealCalculatedMember)
				{
					return AddOrUpdateCalculation(pivotTableManager, location, true, isRealCalculatedMember);
				}

				/// <summary>
				/// Returns false after already telling the user why, so callers only need the flag.
				/// Member calculations are added to the pivot table or AMO; sets are delegated to
				/// NamedDimensionSet.
				/// </summary>
				internal bool AddOrUpdateCalculation(PivotTableManager pivotTableManager, string location, bool deleteIfExists, bool isRealCalculatedMember)
				{
					try
					{
				try
				{
						// Stays -1 unless an existing member is removed below; then it records
						// that member's slot so the replacement can be reinserted there.
						int index = -1;
					if (MemberType == Ixvatro.ReportInterface.CalculatedMemberType.CalculatedMember)
					{
						// RDL does not support making a calculation a set
						Ixvatro.ReportInterface.CalculatedMember calcMember = pivotTableManager.GetCalculatedMember(FullyQualifiedName);
						if (calcMember != null)
						{
							if (deleteIfExists)
							{
									// Read before the delete, since the position is no longer
									// available once the field is removed from the layout.
									index = Cube.PivotTableManager.CurrentLayout.FieldPositionInMeasureRegion(Name);
								DeleteCalculation(pivotTableManager);
							}
						}

						// Checked again after any delete, because a different member may still
						// hold the name.
						if (pivotTableManager.IsThereMemberWithThisName(FullyQualifiedName))
						{
							if (deleteIfExists)
							{
								// Replace mode appends an underscore (Sales becomes Sales_);
								// otherwise IncrementName derives a new name. Either way
								// FullyQualifiedName and every later name follow the new
								// NonUniqueName.
								NonUniqueName += "_";
							}
							else
								NonUniqueName = Utility.Helper.IncrementName(NonUniqueName);
						}

						if (!IsDax)
						{
							if (isRealCalculatedMember)
							{
								// Real calculated members are named inside the given location:
								// location L and NonUniqueName X give L.[X]. This prefixed Name is what the
								// private AddToUnderlyingPivotTable sends.
								Name = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.[{1}]", location, NonUniqueName);
							}
							// A null result means the pivot table rejected the member, usually
							// because of the formula, so the lists and counters below are left
							// untouched.
							Ixvatro.ReportInterface.CalculatedMember calcMember2 = AddToUnderlyingPivotTable(pivotTableManager, isRealCalculatedMember);
							if (calcMember2 == null)
							{
								System.Windows.Forms.MessageBox.Show(string.Format(System.Globalization.CultureInfo.CurrentCulture, "The calculation, {0}, was not created. Specified Formula was possibly incorrect.\r\n", NonUniqueName), "Vivid");
								return false;
							}
							// Only non-real calculations become entries in the measure lists; real
							// calculated members stop after being added to the pivot table.
							if (!isRealCalculatedMember)
							{
								AddCalculationToMeasureLists(pivotTableManager);
								// Kept in step with each calculation filed into the measure lists.
								Cube.CubeDefMeasuresCount++;
								if (AssociatedCubeItemCache != null)
								{
									// The calculation takes the place of its source item, so the
									// original is hidden from the lists.
									AssociatedCubeItemCache.Hidden = true;
								}
									// Reinserting at the recorded index keeps an updated
									// calculation where the user had placed it in the measures
									// region.
									if (index != -1)
									{
										Cube.PivotTableManager.CurrentLayout.MeasuresRegion.Items.Insert(index, new Vivid.ViewModel.CalculationViewModel(this, null, null));
									}
							}
						}
						else
						{
							// DAX calculations are created as AMO measures in the cube's dimension
							// named by location; a null result aborts without a message.
							if (Utility.Helper.CreateAmoMeasure(pivotTableManager.AmoCube, NonUniqueName, Formula, Utility.Helper.GetDimensionName(location)) == null)
							{
								return false;
							}
						}
					}
					else
					{
						// Set-type calculations take a separate path, and the deleteIfExists and
						// isRealCalculatedMember flags are not used there.
						return AddOrUpdateNamedSetViaCalculation(pivotTableManager, location);
					}
					return true;
					}
						catch (Exception ex)
					{
						// The inner handler reports failures while building the member, which are
						// most often caused by the formula text.
						System.Windows.Forms.MessageBox.Show(string.Format(System.Globalization.CultureInfo.CurrentCulture, "There was a problem creating the calculation {0}. Specified Formula was likely incorrect.\r\n{1}", NonUniqueName, ex.Message), "Vivid");
						return false;
					}
				}
						catch (Exception ex)
						{
							// The outer handler reports anything that escapes the inner handler.
							System.Windows.Forms.MessageBox.Show("There was an unexpected error creating the calculation:\r\n" + ex.Message, "Vivid");
						return false;
					}
				}

				/// <summary>
				/// Adds the member only if no member with the same full name exists yet, so
				/// repeated calls do not create duplicates; the base addition always runs
				/// afterwards.
				/// </summary>
				public override void AddToUnderlyingPivotTable()
				{
					if (!(Cube.PivotTableManager.IsThereMemberWithThisName(this.FullyQualifiedName)))
					{
						// Passing false resets Name to FullyQualifiedName before the member is
						// sent.
						AddToUnderlyingPivotTable(Cube.PivotTableManager, false);
					}
					base.AddToUnderlyingPivotTable();
				}

				/// <summary>
				/// Adds the object to the underlying Pivot Table, but does not add it to the lists (which you can do manually through, AddCalculationToMeasureLists())
				/// </summary>
				/// <param name="pivotTableManager"></param>
				/// <param name="isRealCalculatedMember"></param>
				/// <returns></returns>
				private Ixvatro.ReportInterface.CalculatedMember AddToUnderlyingPivotTable(PivotTableManager pivotTableManager, bool isRealCalculatedMember)
				{
					// Keeps the inherited Expression equal to Formula for code that reads the
					// MeasureCache view of this object.
					Expression = Formula;

					string name;
					if (isRealCalculatedMember)
						name = this.Name;
					else
					{
						// Drops any location prefix left from an earlier call, so non-real members
						// are always sent under their [Measures].[...] name.
						Name = FullyQualifiedName;
						name = this.Name;
					}
					
					// The pivot table manager builds the member from name, Formula and MemberType;
					// a null return marks failure to callers.
					return pivotTableManager.AddCalculatedMemberToUnderlyingPivotTable(name, Formula, MemberType, null);
				}

				/// <summary>
				/// Adds or updates a named set built from this calculation.
				/// </summary>
				/// <param name="pivotTableManager"></param>
				/// <param name="location"></param>
				/// <returns></returns>
				private bool AddOrUpdateNamedSetViaCalculation(PivotTableManager pivotTableManager, string location)
				{
					// The set is built from this calculation's fields against the current cube
					// cache, which holds the named-set logic.
					NamedDimensionSet namedDimensionSet = new NamedDimensionSet(this, pivotTableManager.CubeCache.CubeCache);
					if (!namedDimensionSet.AddOrUpdateNamedSet(pivotTableManager, location))
					{
						// Returns before the source item is hidden or the counter changes, so a
						// failed set leaves the lists as they were.
						return false;
					}
					if (AssociatedCubeItemCache != null)
					{
						AssociatedCubeItemCache.Hidden = true;
					}
					if (Cube != null)
						Cube.CubeDefNamedSetCount++;
					return true;
				}

				/// <summary>
				/// Files the calculation into the cube's measure lists under FullPath and then
				/// raises the measures change notification; nothing happens while the manager has
				/// no current layout.
				/// </summary>
				public void AddCalculationToMeasureLists(PivotTableManager pivotTableManager)
				{
					if (pivotTableManager == null)
					{
						throw new ArgumentNullException("pivotTableManager");
					}
					if (pivotTableManager.CurrentLayout != null)
					{
						// Falls back to the cube cache of the context's current pivot table when
						// the manager has none.
						Vivid.ViewModel.CubeCacheViewModel cube = pivotTableManager.CubeCache ?? VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache;
						AddCalculationToFullPath(this, cube.CubeCache);
						cube.ChangeNotifyMeasures();
					}
				}

				/// <summary>
				/// Places the calculation beneath the measure-list item named by the first FullPath
				/// segment: for A.B, the item whose Name matches A after StripBrackets. A null
				/// FullPath leaves the lists unchanged.
				/// </summary>
				static void AddCalculationToFullPath(Calculation calculation, CubeCache cube)
				{
					if (calculation.FullPath == null)
					{
						return;
					}

					string[] path = calculation.FullPath.Split('.');
					try
					{
						// First throws when no measure matches, and the catch below swallows that
						// exception, so an unmatched path leaves the calculation out of the lists.
						CubeItemCache cacheItem = cube.Measures.First(measureCache => (measureCache.Name == Utility.Helper.StripBrackets(path[0])));
						MeasureGroupCache measureGroup = cacheItem as MeasureGroupCache;
						if (measureGroup != null)
						{
							// A calculation filed under a measure group takes that group as its
							// MeasureGroup.
							calculation.MeasureGroup = measureGroup.MeasureGroupName;
						}

						calculation.AddCalculationNamedSetToFullPath(cacheItem, calculation.FullPath);
					}
					catch (Exception ex)
					{
					}
				}

				/// <summary>
				/// Deletes by the full [Measures].[...] name, which covers both calculated members
				/// and named sets.
				/// </summary>
				public void DeleteCalculation(PivotTableManager pivotTableManager)
				{
					pivotTableManager.DeleteCalculationOrNamedSet(FullyQualifiedName);
				}

				#endregion

				#region Objects.Equals

				/// <summary>
				/// Returns false for null and for anything that is not a Calculation; otherwise
				/// compares as below.
				/// </summary>
				public override bool Equals(object obj)
				{
					Calculation calc = obj as Calculation;

					return (calc == null) ? false : Equals(calc);
				}

				/// <summary>
				/// Two calculations are equal when their NonUniqueName matches; formula and type
				/// are ignored.
				/// </summary>
				public bool Equals(Calculation calculation)
				{
					return (NonUniqueName == calculation.NonUniqueName);
				}

				public override int GetHashCode()
				{
					return base.GetHashCode();
				}

				/// <summary>
				/// The pivot table manager reads Formula to find the measures it refers to.
				/// </summary>
				internal List<MeasureCache> GetConstituentMeasures()
				{
					return Cube.PivotTableManager.GetConstituentMeasures(this.Formula);
				}

				#endregion

			#endregion
			
			#region Properties
			
		    	/// <summary>
		    	/// Gets/sets the value of the FullPath property.
		    	/// </summary>
				[System.ComponentModel.Browsable(true)]
				[System.ComponentModel.DisplayName("Full Path")]
				[AstXNameBindingAttribute("FullPath")]
				public string FullPath
				{
					get
					{
						return this._fullPath;
					}
					set
					{
						// A read-only node rejects the assignment silently unless the global
						// override is on; the same gate guards all four setters.
						if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly))
						{
							this._countSetFullPath++;
							
							// With change infrastructure disabled the value is stored without the
							// explicit flag or notifications, so FullPath_EmitSingletonXml will
							// not write it unless the flag was set earlier.
							if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
							{
								this._fullPath = value;
								return;
							}
							
							if (this._fullPath != value)
							{
								string old = this._fullPath;
								this._fullPath = value;
								// The explicit flag controls whether the value is written back to
								// the XML attribute when emitting.
								this._isFullPathExplicitlySet = true;
								base.VulcanOnPropertyChanged("FullPath", old , this._fullPath);
								
					if (this.PropertyChangeNotificationTarget != null)
					{
						this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("FullPath"));
					}
							}
						}
					}
				}
				[AstXNameBindingAttribute("Formula")]
				[System.ComponentModel.Browsable(true)]
				[System.ComponentModel.DisplayName("Formula")]
				public string Formula
				{
					get
					{
						return this._formula;
					}
					set
					{
						// Same pattern as FullPath. Note that the empty Formula set by the
						// parameterless constructor still counts as a change from null.
						if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly))
						{
							this._countSetFormula++;
							
							if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
							{
								this._formula = value;
								return;
							}
							
							if (this._formula != value)
							{
								string old = this._formula;
								this._formula = value;
								this._isFormulaExplicitlySet = true;
								base.VulcanOnPropertyChanged("Formula", old , this._formula);
								
					if (this.PropertyChangeNotificationTarget != null)
					{
						this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Formula"));
					}
							}
						}
					}
				}
				[AstXNameBindingAttribute("AssociatedCubeItemCacheName", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Reference, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Attribute)]
				[System.ComponentModel.Browsable(true)]
				[System.ComponentModel.DisplayName("Associated Cube Item Cache")]
				public CubeItemCache AssociatedCubeItemCache
				{
					get
					{
						return this._associatedCubeItemCache;
					}
					set
					{
						// No set counter here; the setter otherwise follows the same read-only and
						// infrastructure gates as the others.
						if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly))
						{
							
							if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
							{
								this._associatedCubeItemCache = value;
								return;
							}
							
							if (this._associatedCubeItemCache != value)
							{
								// Releases the reference held on the old item before switching, so
								// each item's references list only the calculations that still
								// point at it.
								if (this._associatedCubeItemCache != null)
								{
									this._associatedCubeItemCache.Unreference(this, "AssociatedCubeItemCache");
								}
								CubeItemCache old = this._associatedCubeItemCache;
								this._associatedCubeItemCache = value;
								if (this._associatedCubeItemCache != null)
								{
									// The new item records that this calculation references it
									// through AssociatedCubeItemCache.
									this._associatedCubeItemCache.Reference(this, "AssociatedCubeItemCache");
								}
								base.VulcanOnPropertyChanged("AssociatedCubeItemCache", old , this._associatedCubeItemCache);
								
					if (this.PropertyChangeNotificationTarget != null)
					{
						this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("AssociatedCubeItemCache"));
					}
							}
						}
					}
				}
				[System.ComponentModel.Browsable(true)]
				[System.ComponentModel.DisplayName("Member Type")]
				[AstXNameBindingAttribute("MemberType")]
				public Ixvatro.ReportInterface.CalculatedMemberType MemberType
				{
					get
					{
						return this._memberType;
					}
					set
					{
						// Same gating as the other setters; because the enum is never null, the
						// explicit flag alone decides whether MemberType is emitted.
						if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly))
						{
							this._countSetMemberType++;
							
							if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
							{
								this._memberType = value;
								return;
							}
							
							if (this._memberType != value)
							{
								Ixvatro.ReportInterface.CalculatedMemberType old = this._memberType;
								this._memberType = value;
								this._isMemberTypeExplicitlySet = true;
								base.VulcanOnPropertyChanged("MemberType", old , this._memberType);
								
					if (this.PropertyChangeNotificationTarget != null)
					{
						this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MemberType"));
					}
							}
						}
					}
				}
			#endregion
			
			#region Methods
			
			#region Copy/Merge
			
			/// <summary>
			/// Copies the state of an AstNode instance 
			/// </summary>
			/// <param name="frameworkItem">An AstNode instance to copy from</param>
			/// <param name="unboundReferences">For the items that should be updated by a source system,
			/// the information about the item being updated is added to the unboundReferences.</param>
			public override void CopyFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences) 
			{
				// The base state is copied first; the four fields below are copied only when the
				// source is a Calculation. They go through the setters, so flags, references and
				// notifications apply.
				base.CopyFrom(frameworkItem, unboundReferences);
				
				Calculation sourceAstNode = (frameworkItem as Calculation);
				if(sourceAstNode != null)
				{
					this.FullPath = sourceAstNode.FullPath;
					this.Formula = sourceAstNode.Formula;
					this.AssociatedCubeItemCache = sourceAstNode.AssociatedCubeItemCache;
					this.MemberType = sourceAstNode.MemberType;
				}
			}

			/// <summary>
			/// Merges the state of an AstNode instance into another
			/// </summary>
			/// <param name="frameworkItem">An AstNode instance to merge from</param>
			/// <param name="unboundReferences">For the items that should be updated by a source system,
			/// the information about the item being updated is added to the unboundReferences.</param>
			/// <param name="mergeBoundXObjects">True if XObject binding should be copied, false if XObject binding should remain with the target object only.</param>
			public override void MergeFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects) 
			{
				// Unresolved bindings for the source are read before the base merge, and are used
				// below to decide whether a null AssociatedCubeItemCache may clear the target's
				// value.
				System.Collections.Generic.HashSet<Ixvatro.Flow.FlowFramework.Engine.Binding.BindingItem> bindings = unboundReferences[frameworkItem];

				base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
				
				Calculation sourceAstNode = (frameworkItem as Calculation);
				if (sourceAstNode != null)
				{				
					System.Xml.Linq.XElement xElement = this.BoundXObject.XObject as System.Xml.Linq.XElement;

					System.Xml.Linq.XName xAttributeName = System.Xml.Linq.XName.Get("FullPath");
					
					//Remove the attribute from being associated with the existing object
					if (xElement != null)
					{
						System.Xml.Linq.XAttribute xAttribute = xElement.Attribute(xAttributeName);
						
						if (xAttribute != null)
						{
							// Re-annotating the existing attribute ties it to this object before
							// the merged value is assigned, so the XML attribute stays bound to
							// the target. The same step repeats for Formula and MemberType.
							xAttribute.RemoveAnnotations(typeof(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem));
							xAttribute.AddAnnotation(this);
						}
					}
					
					this.FullPath = sourceAstNode.FullPath;
					xAttributeName = System.Xml.Linq.XName.Get("Formula");
					
					//Remove the attribute from being associated with the existing object
					if (xElement != null)
					{
						System.Xml.Linq.XAttribute xAttribute = xElement.Attribute(xAttributeName);
						
						if (xAttribute != null)
						{
							xAttribute.RemoveAnnotations(typeof(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem));
							xAttribute.AddAnnotation(this);
						}
					}
					
					this.Formula = sourceAstNode.Formula;
					if (sourceAstNode.AssociatedCubeItemCache == null)
					{
						// A null source value clears the target only when no binding for
						// AssociatedCubeItemCache is still pending; otherwise the reference is
						// left for the binder to resolve.
						if (!bindings.Any(item => item.BoundProperty.Name == "AssociatedCubeItemCache"))
						{
							this.AssociatedCubeItemCache = null;
						}
					}
					else
					{
						this.AssociatedCubeItemCache = sourceAstNode.AssociatedCubeItemCache;
					}

					xAttributeName = System.Xml.Linq.XName.Get("MemberType");
					
					//Remove the attribute from being associated with the existing object
					if (xElement != null)
					{
						System.Xml.Linq.XAttribute xAttribute = xElement.Attribute(xAttributeName);
						
						if (xAttribute != null)
						{
							xAttribute.RemoveAnnotations(typeof(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem));
							xAttribute.AddAnnotation(this);
						}
					}
					
					this.MemberType = sourceAstNode.MemberType;
				}
			}
			
			/// <summary>
			/// Emits XML for an update action in a language-neutral setting.
			/// </summary>
			/// <param name="action">An update action to emit XML for.</param>
			/// <param name="bimlFileManager">Represents the manager of a collection of files to be emitted as XML.</param>
			public override void EmitXmlForAction(Ixvatro.Flow.FlowFramework.Engine.Actions.AstEnginePropertyAction action, Ixvatro.Flow.FlowFramework.Engine.BimlFileManager bimlFileManager) 
						{
				// The base emits its own properties; each matching name below rewrites one
				// attribute of this node.
				base.EmitXmlForAction(action, bimlFileManager);

				if (action.PropertyName == "FullPath")
				{
					this.FullPath_EmitSingletonXml();
				}
				if (action.PropertyName == "Formula")
				{
					this.Formula_EmitSingletonXml();
				}
				if (action.PropertyName == "AssociatedCubeItemCache")
				{
					this.AssociatedCubeItemCache_EmitSingletonXml();
				}
				if (action.PropertyName == "MemberType")
				{
					this.MemberType_EmitSingletonXml();
				}
			}

			/// <summary>
			/// Same dispatch as EmitXmlForAction, keyed by a property name; index is used only by
			/// the base.
			/// </summary>
			public override void EmitXmlForProperty(string propertyName, int index)
			{
				base.EmitXmlForProperty(propertyName, index);
				
				if (propertyName == "FullPath")
				{
					this.FullPath_EmitSingletonXml();
				}
				if (propertyName == "Formula")
				{
					this.Formula_EmitSingletonXml();
				}
				if (propertyName == "AssociatedCubeItemCache")
				{
					this.AssociatedCubeItemCache_EmitSingletonXml();
				}
				if (propertyName == "MemberType")
				{
					this.MemberType_EmitSingletonXml();
				}
			}

			/// <summary>
			/// Emits XML for this object and its child elements.
			/// </summary>
			/// <param name="bimlFileManager">Represents the manager of a collection of files to be emitted as XML.</param>
			public override void EmitAllXml(Ixvatro.Flow.FlowFramework.Engine.BimlFileManager bimlFileManager) 
			{
				// Rewrites all four attributes after the base properties have been emitted.
				base.EmitAllXml(bimlFileManager);

				this.FullPath_EmitSingletonXml();
				this.Formula_EmitSingletonXml();
				this.AssociatedCubeItemCache_EmitSingletonXml();
				this.MemberType_EmitSingletonXml();
			}

			/// <summary>
			/// Does nothing when the node has no bound XML element. A null FullPath removes the
			/// attribute; a non-null one is written only if it was explicitly set.
			/// </summary>
			private void FullPath_EmitSingletonXml() 
			{
				System.Xml.Linq.XElement xElement = this.BoundXObject.XObject as System.Xml.Linq.XElement;
				
				if (xElement != null) 
				{
					if (this.FullPath == null)
					{
						System.Xml.Linq.XAttribute xAttribute = xElement.Attribute(System.Xml.Linq.XName.Get("FullPath"));
						
						if (xAttribute != null) 
						{
							xAttribute.Remove();
						}
					}
					else
					{
						System.Xml.Linq.XName xAttributeName = System.Xml.Linq.XName.Get("FullPath");
						if (this._isFullPathExplicitlySet)
						{
							// The null branch of this expression cannot be reached here, because
							// null was handled above.
							xElement.SetAttributeValue(xAttributeName, this.FullPath != null ? this.FullPath.ToString() : string.Empty);
						}
					}
				}
			}

			/// <summary>
			/// Same rules as FullPath: a null value removes the attribute, and only an explicitly
			/// set value is written.
			/// </summary>
			private void Formula_EmitSingletonXml() 
			{
				System.Xml.Linq.XElement xElement = this.BoundXObject.XObject as System.Xml.Linq.XElement;
				
				if (xElement != null) 
				{
					if (this.Formula == null)
					{
						System.Xml.Linq.XAttribute xAttribute = xElement.Attribute(System.Xml.Linq.XName.Get("Formula"));
						
						if (xAttribute != null) 
						{
							xAttribute.Remove();
						}
					}
					else
					{
						System.Xml.Linq.XName xAttributeName = System.Xml.Linq.XName.Get("Formula");
						if (this._isFormulaExplicitlySet)
						{
							xElement.SetAttributeValue(xAttributeName, this.Formula != null ? this.Formula.ToString() : string.Empty);
						}
					}
				}
			}

			/// <summary>
			/// No explicit flag is used: a non-null item is always written, as the least-qualified
			/// name that resolves from this node.
			/// </summary>
			private void AssociatedCubeItemCache_EmitSingletonXml() 
			{
				System.Xml.Linq.XElement xElement = this.BoundXObject.XObject as System.Xml.Linq.XElement;
				
				if (xElement != null) 
				{
					if (this.AssociatedCubeItemCache == null)
					{
						System.Xml.Linq.XAttribute xAttribute = xElement.Attribute(System.Xml.Linq.XName.Get("AssociatedCubeItemCacheName"));
						
						if (xAttribute != null) 
						{
							xAttribute.Remove();
						}
					}
					else
					{
						System.Xml.Linq.XName xAttributeName = System.Xml.Linq.XName.Get("AssociatedCubeItemCacheName");
						xElement.SetAttributeValue(xAttributeName, this.AssociatedCubeItemCache == null ? string.Empty : Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetLeastQualifiedName(this.AssociatedCubeItemCache, this));
					}
				}
			}

			/// <summary>
			/// There is no removal branch, because the enum is never null; a stale attribute
			/// remains if the flag was never set.
			/// </summary>
			private void MemberType_EmitSingletonXml() 
			{
				System.Xml.Linq.XElement xElement = this.BoundXObject.XObject as System.Xml.Linq.XElement;
				
				if (xElement != null) 
				{
					System.Xml.Linq.XName xAttributeName = System.Xml.Linq.XName.Get("MemberType");
					if (this._isMemberTypeExplicitlySet)
					{
						xElement.SetAttributeValue(xAttributeName, this.MemberType.ToString());
					}
				}
			}

			/// <summary>
			/// Called by every constructor before any property is assigned.
			/// </summary>
			private void InitializeAstNode() 
			{
			}

			#endregion
			
			#region Validation
			
			/// <summary>
			/// Performs validation for this object and its child elements.
			/// </summary>
			/// <param name="validationReporter">Provide a mechanism to tell the consuming class about any validation warnings or errors</param>
			public override void Validate(Ixvatro.Flow.FlowFramework.Validation.ValidationReporter validationReporter) 
			{
				// Adds no checks beyond the base validation.
				base.Validate(validationReporter);
			}

			#endregion
			
			#region Enumerations

			/// <summary>
			/// Contributes no child nodes of its own; it returns a new collection holding the base
			/// nodes.
			/// </summary>
			public override Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> DefinedAstNodes()
			{
				Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> ret = new Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>();
				ret.AddRange(base.DefinedAstNodes());
				return ret;
			}

			#endregion
			
			#region Binding

			/// <summary>
			/// When this object is a MeasureCache's AssociatedCalculation, it is serialized as the
			/// reference attribute AssociatedCalculationName rather than under the base element
			/// name.
			/// </summary>
			public override System.Xml.Linq.XName GetXObjectName() 
			{
				if (this.ParentItem is MeasureCache && this.BoundXObject.PropertyName == "AssociatedCalculation") 
				{
				    System.Xml.Linq.XName retValReference = System.Xml.Linq.XName.Get("AssociatedCalculationName");
					return retValReference;
				}
				
				return base.GetXObjectName();
			}
			
			/// <summary>
			/// Name resolution from this node is limited to its single ScopeBoundary.
			/// </summary>
			public override System.Collections.Generic.IEnumerable<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries() 
			{
				return new System.Collections.Generic.List<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary>()
				{
					ScopeBoundary
				};
			}
			
			#endregion
			
			#region Duplication
			
			/// <summary>
			/// Duplicates under the same parent, using a fresh mapping.
			/// </summary>
			public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate()
			{
				return this.Duplicate(this.ParentItem);
			}
			
			public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
			{
				return this.Duplicate(this.ParentItem, duplicateMapping);
			}
			
			/// <summary>
			/// A new mapping keeps this copy's source-to-duplicate pairs separate from any caller's
			/// dictionary.
			/// </summary>
			public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
			{
				//Don't pollute the original collection.
				System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping = new System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>();
				return Duplicate(parentItem, duplicateMapping);
			}
			
			public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem, System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
			{
				// Must leave an entry for this object in duplicateMapping, because the next lines
				// index it directly and a missing key throws.
				Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
				
				this.DuplicateInto(duplicateMapping[this], duplicateMapping);
                
				return duplicateMapping[this];
			}
			
			public override void DuplicateInto(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem targetItem, System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
			{
				base.DuplicateInto(targetItem, duplicateMapping);
				
				// Rejects null and any target that is not a Calculation, after the base has
				// already copied its part.
				if (targetItem == null || !typeof(Calculation).IsAssignableFrom(targetItem.GetType()))
				{
					throw new System.ArgumentException("Provided target node is not of the correct type.");
				}
				
				Calculation target = (Calculation)targetItem;
				target.FullPath = this.FullPath;
				target.Formula = this.Formula;
				// An associated item duplicated in the same operation is replaced by its copy;
				// otherwise the duplicate shares the original item and records a reference to it
				// through the setter.
				if (this.AssociatedCubeItemCache == null)
				{
					target.AssociatedCubeItemCache = null;
				}
				else if (duplicateMapping.ContainsKey(this.AssociatedCubeItemCache))
				{
				    target.AssociatedCubeItemCache = (CubeItemCache)duplicateMapping[this.AssociatedCubeItemCache];
				}
				else
				{
				    target.AssociatedCubeItemCache = this.AssociatedCubeItemCache;
				}
				target.MemberType = this.MemberType;
			}
			
			public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem DuplicateHusk(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
            {
                // The husk uses the framework constructor, so it starts without defaults. Copying
                // the bound property name keeps GetXObjectName choosing the same XML name as the
                // source.
                var husk = new Calculation(parentItem);
                husk.BoundXObject.PropertyName = this.BoundXObject.PropertyName;
                return husk;
            }
			#endregion
			#endregion
			
		}
}
