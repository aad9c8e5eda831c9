using RENDALOR.StructureMap2;
using RENDALOR.Toolbox.CS.Declarations.IUCLID6;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6Tools;
using RENDALOR.Toolbox.HTReaderWriter.Services;
using RENDALOR.UoM.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.General.Data;
using Toolbox.Server.Business.IUCLID6RestApiClient.Definitions;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools
{
	/// <summary>
	/// Helpers for translating the <see cref="IExtendedSummaryResponse"/> from IUCLID6 to Toolbox Data
	/// </summary>
	public static class ESRPropertyToToolboxData
	{


		/// <summary>
		/// Shortcut that takes the phrase group from the mapping's Picklist field, so a mapping
		/// without a picklist passes null on to the lookup.
		/// </summary>
		public static string ToToolboxString(this I6Picklist plValue, IUCLID6FieldMappingRecord mapping)
		{
			return ToToolboxString(plValue, mapping.Picklist);
		}

		/// <summary>
		/// Returns the Toolbox String representation of an IUCLID6 Picklist value
		/// </summary>
		/// <param name="plValue"></param>
		/// <param name="phrasegroup"></param>
		/// <param name="revision"></param>
		/// <returns></returns>
		public static string ToToolboxString(this I6Picklist plValue, string phrasegroup, string revision)
		{
			// If Other is filled, the result is the looked-up phrase plus the free text, or the
			// free text alone when the phrase is missing or is the bare "other:" placeholder.
			int picklistId;
			if (!String.IsNullOrEmpty(plValue.Other))
			{
				//other was specified
				var phrase = int.TryParse(plValue.Code, out picklistId) ? IUCLID6PicklistsService.GetPicklistValue(phrasegroup, revision, picklistId) : null;
				if (!String.IsNullOrEmpty(phrase) && phrase != "other:")
					return phrase + " " + plValue.Other;
				return plValue.Other;
			}
			else
			{
				// A Code that is not an integer yields null, not an exception.
				return int.TryParse(plValue.Code, out picklistId) ? IUCLID6PicklistsService.GetPicklistValue(phrasegroup, revision, picklistId) : null;
			}
		}

		/// <summary>
		/// Returns the Toolbox String representation of an IUCLID6 Picklist value
		/// </summary>
		/// <param name="plValue"></param>
		/// <param name="phrasegroupWithRevision"></param>
		/// <returns></returns>
		public static string ToToolboxString(this I6Picklist plValue, string phrasegroupWithRevision)
		{
			// Same rules as the overload above, but the revision is carried inside the phrase
			// group string.
			int picklistId;
			if (!String.IsNullOrEmpty(plValue.Other))
			{
				//other was specified - replace the placeholder by the actual value
				var phrase = int.TryParse(plValue.Code, out picklistId) ? IUCLID6PicklistsService.GetPicklistValue(phrasegroupWithRevision, picklistId) : null;
				if (!String.IsNullOrEmpty(phrase) && phrase != "other:")
					return phrase + " " + plValue.Other;
				return plValue.Other;
			}
			else
			{
				return int.TryParse(plValue.Code, out picklistId) ? IUCLID6PicklistsService.GetPicklistValue(phrasegroupWithRevision, picklistId) : null;
			}
		}

		/// <summary>
		/// Returns NoUnit.UnknownDataType for a missing picklist or a bare "other:", null when the
		/// name matches no unit, and null for a non-scale unit when scaleUnit is true.
		/// </summary>
		public static IUnitInfo ToToolboxUnit(I6Picklist plValue, IUCLID6FieldMappingRecord mapping, bool scaleUnit = false)
		{
			if (plValue == null)
			{
				return NoUnit.UnknownDataType;
			}
			var unitName = ToToolboxString(plValue, mapping);
			if (unitName == "other:")
			{
				return NoUnit.UnknownDataType;
			}
			var fg = StructureMapContainer.Container.GetInstance<IFamilyGroup>();
			IUnitInfo ui;
			try
			{
				// A picklist whose scale name matches a custom family is looked up inside that
				// family, otherwise the name is resolved as a standard unit.
				if (!string.IsNullOrEmpty(mapping.Picklist))
				{
					//Scale picklists should be matched against scale units
					//there should not be units that match a scale picklist name AND a standard unit
					//as far as I know there are no standard units equal to scale picklist name
					var scaleFamilyName = IUCLID6Platform.IUCLIDPicklistToToolboxScaleName(mapping.Picklist);
					var scaleFamily = fg.CustomFamilies().FirstOrDefault(x => x.Name == scaleFamilyName);
					ui = scaleFamily != null ? fg.Unit(scaleFamilyName, unitName) : fg.Unit(unitName);
				}
				else
				{
					ui = fg.Unit(unitName);
				}
			}
			catch (ArgumentException)
			{
				ui = null;
			}
			return ui == null ? null : (!(scaleUnit && !(ui.Family is ICustomFamily)) ? ui : null);
		}

		/// <summary>
		/// Picklist values become data only if they name a scale unit; unknown or non-scale values
		/// give null, so the property is skipped.
		/// </summary>
		public static ToolboxData ToToolboxData(I6Picklist plValue , IUCLID6FieldMappingRecord mapping)
		{
			var unit = ToToolboxUnit(plValue, mapping, scaleUnit: true);

			if (unit == null || unit == NoUnit.UnknownDataType)
			{
				return null;
			}
			else
			{
				return new ToolboxData(unit);
			}
		}

		/// <summary>
		/// Reads as value.In(list); it throws if list is null.
		/// </summary>
		public static bool In<T>(this T value, IEnumerable<T> list)
		{
			return list.Contains(value);
		}

		/// <summary>
		/// Returns the Toolbox data representation of an IUCLID6 range type
		/// </summary>
		/// <param name="rangeValue"></param>
		/// <param name="mapping"></param>
		/// <param name="overrideUnit"></param>
		/// <param name="addUnitToBiodeg"></param>
		/// <returns></returns>
		public static ToolboxData ToToolboxData(this I6Range rangeValue, IUCLID6FieldMappingRecord mapping, IUnitInfo overrideUnit = null, bool addUnitToBiodeg = false)
		{
			//Unit
			IUnitInfo u = rangeValue.Unit != null && (rangeValue.Unit.Code != null || rangeValue.Unit.Other != null) ? ToToolboxUnit(rangeValue.Unit, mapping) : NoUnit.UnknownDataType;

			//Feature 13616: Add missing units to biodegradation % values
			if (overrideUnit == null)
				overrideUnit = (addUnitToBiodeg && u == NoUnit.UnknownDataType && mapping.FieldLabel == "Value" && mapping.ExpandEndpointPath == "% Degradation" ? StructureMapContainer.Container.GetInstance<IFamilyGroup>().Unit("%") : null);

			//Since bug 9760 (iuc_documents#33) we account for situations where the biodegradation data presents explicitly stating that the missing unit is a %
			if (overrideUnit != null) u = overrideUnit; //this override unit should be only for the Biodegradation endpoint

			//Regular value
			if (rangeValue.UpperValue == null)
			{
				// Only one bound set means a single value whose qualifier comes from that bound,
				// e.g. lower ">" 5 becomes >5.
				return new ToolboxData(rangeValue.LowerValue, rangeValue.LowerQualifier.FromString(true), u);
			}
			else if (rangeValue.LowerValue == null)
			{
				return new ToolboxData(rangeValue.UpperValue, rangeValue.UpperQualifier.FromString(true), u);
			}
			else
			{
				// Both bounds set give a range with no point value; each end keeps its own
				// qualifier.
				return new ToolboxData(null, DataQualifier.eq, u, rangeValue.LowerValue, rangeValue.LowerQualifier.FromString(true), rangeValue.UpperValue, rangeValue.UpperQualifier.FromString(true));
			}
		}

		/// <summary>
		/// Converts the data value of an ExtendedSummary property into ToolboxData
		/// </summary>
		/// <param name="dataValueESR"></param>
		/// <param name="template"></param>
		/// <param name="overrideUnit"></param>
		public static ToolboxData ToToolboxDataValue(this ESRProperty dataValueESR, IUCLID6FieldMappingRecord mapping, IUCLID6Template template, IUnitInfo overrideUnit)
		{
			// The order of type tests matters: I6RangeWithValue is checked before the general
			// range handling, and an empty range without a value yields null.
			if (dataValueESR.Value is I6Picklist plValue)
			{
				return ToToolboxData(plValue, mapping);
			}
			if (dataValueESR.Value is I6Range rangeValue)
			{
				//try single value first
				if (dataValueESR.Value is I6RangeWithValue singleValue && rangeValue.UpperValue == null && rangeValue.LowerValue == null)
				{
					if (singleValue.Value == null)
						return null;
					IUnitInfo u = ToToolboxUnit(rangeValue.Unit, mapping);
					return new ToolboxData(singleValue.Value, DataQualifier.eq, u);
				}
				//try range (either the whole range is defined or any part of it except lower qualifier)
				else if (rangeValue.UpperValue != null || rangeValue.LowerValue != null)
				{
					return ToToolboxData(rangeValue, mapping, overrideUnit, template.AddUnitToBiodeg);
				}
				//this should be a none-range, skip it:
				return null;
			}
			if (dataValueESR.Value is I6ValueWithUnit unitvalue)
			{
				IUnitInfo ui = ToToolboxUnit(unitvalue.Unit, mapping);

				if (overrideUnit != null) ui = overrideUnit;

				return new ToolboxData(unitvalue.Value, DataQualifier.eq, ui);
			}
			else
			{
				// Plain numbers carry no unit and are stored with NoUnit.UnknownDataType; decimal
				// is converted to double, so precision beyond double is lost.
				if (dataValueESR.Value == null)
					return null;
				if (dataValueESR.Value is float floatValue)
				{
					return new ToolboxData(floatValue, DataQualifier.eq, NoUnit.UnknownDataType);
				}
				else if (dataValueESR.Value is float?)
				{
					float? nullableFloatValue = (float?)dataValueESR.Value;
					return new ToolboxData(nullableFloatValue == null ? (double?)null : (double)nullableFloatValue, DataQualifier.eq, NoUnit.UnknownDataType);
				}
				else if (dataValueESR.Value is double doubleValue)
				{
					return new ToolboxData(doubleValue, DataQualifier.eq, NoUnit.UnknownDataType);
				}
				else if (dataValueESR.Value is double?)
				{
					return new ToolboxData((double?)dataValueESR.Value, DataQualifier.eq, NoUnit.UnknownDataType);
				}
				else if (dataValueESR.Value is decimal decimalValue)
				{
					return new ToolboxData((double)decimalValue, DataQualifier.eq, NoUnit.UnknownDataType);
				}
				else
				{
					// Types not listed here are dropped silently rather than raising an error.
					return null;
				}
			}
		}
	}
}
