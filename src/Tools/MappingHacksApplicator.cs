/*
 * Post-processes an imported endpoint study record by running a fixed sequence of section-specific
 * and general corrections to its metadata and unit. ApplyHacks picks the corrections from the
 * section name, edits metadata in place through ExecuteMetadataHack, and changes a unit by
 * building a new record around the same value and metadata. Later steps work on the latest record,
 * so step order decides which unit wins, and the unrecognized-units table, which runs last, can
 * replace any earlier override.
 */
using System.Collections.Generic;
using System.Linq;
using RENDALOR.StructureMap2;
using RENDALOR.Toolbox.CS.Declarations.IUCLID6;
using RENDALOR.Toolbox.CS.Declarations.Session.SessionAPIParameters.IUCLIDImport;
using RENDALOR.Toolbox.HTReaderWriter.MappingHacks;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6;
using Toolbox.General.Data;
using Toolbox.General.Metadata;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools
{
	public static class MappingHacksApplicator
	{

		/// <summary>
		/// StringDescription must be a Dictionary&lt;string, IStringMetaData&gt;, or the cast gives
		/// null and Clear throws; if the hack leaves two items with the same label, Add throws.
		/// </summary>
		public static void ExecuteMetadataHack(this IUCLIDImportEndpointStudyRecord dataPoint, System.Action<List<TextData>> metadataHack)
		{
			var stringDescription = dataPoint.Metadata.DescriptionObject.StringDescription as Dictionary<string, IStringMetaData>;

			// Items are built from each entry's Name and Value, not from the dictionary key.
			var metadataBoxed = dataPoint.Metadata.DescriptionObject.StringDescription.Select(x => new TextData(x.Value.Name, x.Value.Value)).ToList();

			metadataHack(metadataBoxed);

			// Clearing and refilling makes the edited list the whole description: removed items
			// vanish, and every entry comes back as MetaDText.
			stringDescription.Clear();

			foreach (var label in metadataBoxed)
			{
				stringDescription.Add(label.Label, new MetaDText(label.Label, label.Value));
			}
		}

		/// <summary>
		/// Applies mapping hacks to the data point being created
		/// </summary>
		/// <param name="dataPoint"></param>
		/// <param name="newSectionName"></param>
		/// <param name="valueField"></param>
		/// <param name="addUnitToBiodeg"></param>
		public static IUCLIDImportEndpointStudyRecord ApplyHacks(this IUCLIDImportEndpointStudyRecord dataPoint, string newSectionName, IUCLID6FieldMappingRecord valueField, bool addUnitToBiodeg)
		{
			//a group of fields that determine eligibility for some metadata hacks and unit overriding
			bool isRespiratorySensitisation = newSectionName == "ENDPOINT_STUDY_RECORD.RespiratorySensitisation";
			bool isSkinSensitisation = newSectionName == "ENDPOINT_STUDY_RECORD.SkinSensitisation";
			bool isViscosity = newSectionName == "ENDPOINT_STUDY_RECORD.Viscosity";
			bool isSkinIrritation = newSectionName == "ENDPOINT_STUDY_RECORD.SkinIrritationCorrosion";
			bool isEyeIrritation = newSectionName == "ENDPOINT_STUDY_RECORD.EyeIrritation";
			bool isGeneticToxicity = newSectionName == "ENDPOINT_STUDY_RECORD.GeneticToxicityVitro";
			bool isBiodegradation = newSectionName == "ENDPOINT_STUDY_RECORD.BiodegradationInWaterScreeningTests";

			//do metadata hacks if active:
			if (isRespiratorySensitisation)
			{
				// These sensitisation rewrites run before the general cleanups below, so the
				// cleanups see their output.
				ExecuteMetadataHack(dataPoint, RespiratorySensitizationMappingHack.RespiratorySensitizationBug13103Hack);
			}

			if (isSkinSensitisation)
			{
				ExecuteMetadataHack(dataPoint, SkinSensitizationMappingHack.InterpretationOfResultTypeOfMethodOnTheFly);
			}

			//override unit for viscosity
			if (isViscosity)
			{
				// With no Endpoint entry, or a null override, the record is left as it is;
				// otherwise only its unit is swapped.
				if (dataPoint.Metadata.Description.StringDescription.TryGetValue("Endpoint", out IStringMetaData endp))
				{
					var overrideUnitViscosity = ViscosityMappingHack.Feature13250ImplementationUnitOverride(endp.Value);
					if (overrideUnitViscosity != null)
						dataPoint = new IUCLIDImportEndpointStudyRecord(new ToolboxData(dataPoint.Value, overrideUnitViscosity), dataPoint.Metadata, dataPoint);
				}
			}


			//metadata
			ExecuteMetadataHack(dataPoint, GeneralHack.SpeciesCleanup);
			ExecuteMetadataHack(dataPoint, GeneralHack.GenericReplacements);
			if (isSkinIrritation)
			{
				if (dataPoint.Metadata.Description.StringDescription.TryGetValue("Endpoint", out IStringMetaData end))
				{
					// The unit swap comes before the metadata hack, so the hack edits the
					// replacement record.
					var overrideUnit = SkinIrritationMappingHack.PDIIBug13394OverrideUnit(end?.Value);
					if (overrideUnit != null)
						dataPoint = new IUCLIDImportEndpointStudyRecord(new ToolboxData(dataPoint.Value, overrideUnit), dataPoint.Metadata, dataPoint);
				}
				ExecuteMetadataHack(dataPoint, SkinIrritationMappingHack.InterpretationOfResultTypeOfMethodOnTheFly);
			}
			if (isEyeIrritation)
			{
				ExecuteMetadataHack(dataPoint, EyeIrritationMappingHack.InterpretationOfResultTypeOfMethodOnTheFly);
			}
			//not auto-mapped genetic toxicity metadata
			if (isGeneticToxicity)
			{
				ExecuteMetadataHack(dataPoint, GeneticToxicityVitroMappingHack.Feature13628Implementation);
				ExecuteMetadataHack(dataPoint, GeneticToxicityVitroMappingHack.Feature13629Implementation);
			}
			//handling HQM for repeated doses and for some endpoints in general
			ExecuteMetadataHack(dataPoint, RepeatedDoseToxicityMappingHack.Feature13620Implementation);
			ExecuteMetadataHack(dataPoint, GeneralHack.Feature13630Implementation);
			// The base unit of the Biodegradability (%) family is applied only when the flag is
			// set, the value has no known unit, and the field's expand path is null or %
			// Degradation.
			if (isBiodegradation)
			{
				//Feature 13616: Add missing units to biodegradation % values
				var overrideUnit = addUnitToBiodeg && dataPoint.Value.Unit == RENDALOR.UoM.Interfaces.NoUnit.UnknownDataType
					&& (valueField.ExpandEndpointPath == null || valueField.ExpandEndpointPath == "% Degradation") ?
						StructureMapContainer.Container.GetInstance<RENDALOR.UoM.Interfaces.IFamilyGroup>().FamilyByNameThrow("Biodegradability (%)").BaseUnit : null;

				if (overrideUnit != null)
					dataPoint = new IUCLIDImportEndpointStudyRecord(new ToolboxData(dataPoint.Value, overrideUnit), dataPoint.Metadata, dataPoint);
			}
			//EC3 implementation
			if (isSkinSensitisation)
			{
				// For a missing Endpoint key, FirstOrDefault returns a default pair whose Value is
				// null, so the pattern fails and no EC3 override happens.
				if (dataPoint?.Metadata?.Description?.StringDescription?.FirstOrDefault(x => x.Key == "Endpoint").Value is IStringMetaData strmetaendp)
				{
					var overrideUnit = SkinSensitizationMappingHack.EC3Bug13273OverrideUnit(strmetaendp?.Value);
					if (overrideUnit != null)
					{
						dataPoint = new IUCLIDImportEndpointStudyRecord(new ToolboxData(dataPoint.Value, overrideUnit), dataPoint.Metadata, dataPoint);
					}
				}

				ExecuteMetadataHack(dataPoint, SkinSensitizationMappingHack.Feature13635Implementation);
			}

			//see Bug #13394
			var rigidPath = dataPoint.Metadata.RigidPath.ToList();

			// The second rigid-path element must be one of the five listed categories, and Count >
			// 1 guards that index; a route of "inhalation" in any case matches, because it is
			// upper-cased before comparing.
			if (dataPoint?.Value?.Unit.Unit == "ppm" && rigidPath.Count > 1 && rigidPath[1].In(new string[] { "Acute Toxicity", "Developmental Toxicity / Teratogenicity", "Neurotoxicity",
				"Repeated Dose Toxicity", "Toxicity to Reproduction"}))
				if (dataPoint.Metadata.Description.StringDescription.TryGetValue("Route of administration", out IStringMetaData routeOfAdm))
				{
					if (routeOfAdm?.Value.ToUpperInvariant() == "INHALATION")
					{
						var inVol = StructureMapContainer.Container.GetInstance<RENDALOR.UoM.Interfaces.IFamilyGroup>().UnitThrow("ppm (air)");
						dataPoint = new IUCLIDImportEndpointStudyRecord(new ToolboxData(dataPoint.Value, inVol), dataPoint.Metadata, dataPoint);
					}
				}

			//handling unrecognized units
			var pathString = (dataPoint.Metadata.RigidPath as Toolbox.General.EndpointTree.RigidPath).DelimitedString();
			string unitTBstring = dataPoint.Value.Unit.Unit;

			string endpointString = dataPoint.Metadata.Description.StringDescription.TryGetValue("Endpoint", out IStringMetaData endpMeta) ? endpMeta?.Value : null;

			var key = UnrecognizedUnitsHack.PrepareKey(pathString, endpointString, unitTBstring);

			// When the key with the endpoint text has no entry, the lookup is retried with an
			// empty endpoint, so an entry without an endpoint applies to every endpoint under that
			// path and unit.
			if (UnrecognizedUnitsHack.UnrecognizedUnitsList.TryGetValue(key, out IUCLID6UnrecognizedUnitReplacement newUnit) || UnrecognizedUnitsHack.UnrecognizedUnitsList.TryGetValue(UnrecognizedUnitsHack.PrepareKey(pathString, "", unitTBstring), out newUnit))
			{

				var unit = StructureMapContainer.Container.GetInstance<RENDALOR.UoM.Interfaces.IFamilyGroup>().UnitThrow(newUnit.NewUnit);

				dataPoint = new IUCLIDImportEndpointStudyRecord(new ToolboxData(dataPoint.Value, unit), dataPoint.Metadata, dataPoint);

				// Optional notes from the replacement become extra Unit details and Unit comments
				// metadata on the new record.
				if (!string.IsNullOrEmpty(newUnit.Metadata))
					dataPoint.Metadata.DescriptionObject.AddStringMetaData(new MetaDText("Unit details", newUnit.Metadata));

				if (!string.IsNullOrEmpty(newUnit.NewUnitComment))
					dataPoint.Metadata.DescriptionObject.AddStringMetaData(new MetaDText("Unit comments", newUnit.NewUnitComment));
			}
			// Unit changes exist only on the returned record, so callers must use it; metadata
			// edits were made in place.
			return dataPoint;
		}
	}
}
