using RENDALOR.Toolbox.CS.Declarations.IUCLID6;
using RENDALOR.Toolbox.CS.Declarations.Session.SessionAPIParameters.IUCLIDImport;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6Tools;
using Toolbox.General.EndpointTree;
using Toolbox.General.IUCLID;
using Toolbox.General.IUCLID.Id;
using Toolbox.General.Metadata;
using Toolbox.General.Substance;
using Toolbox.General.Substance.Connectivity;
using Toolbox.Server.Business.IUCLID6RestApiClient.Definitions;
using Toolbox.Server.Business.IUCLID6RestApiClient.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools
{
    /// <summary>
    /// Translates the IUCLID web service types into the packets of a Toolbox import session
    /// </summary>
    public static class WSTypesToTransportableTypes
    {
        /// <summary>
        /// Converts a substance (or a dossier's snapshot of it) into an import substance
        /// </summary>
        /// <param name="substance"></param>
        /// <param name="dossierUUID"></param>
        /// <param name="logger"></param>
        /// <param name="referenceSubstanceUUIDToInputSubstance"></param>
        /// <returns></returns>
        public static Task<IUCLIDImportSubstance> ExtendedSubstanceToTransportableSubstance(ExtendedSubstance substance, string dossierUUID, Action<string> logger, Func<string, IIUCLIDEntityId, InputSubstance> referenceSubstanceUUIDToInputSubstance)
        {
            return Task.Run(() =>
            {
                var substanceUUID = RestAPIClientTools.KeyToUUID(substance.Key);
                var entityId = new IUCLIDEntityId(substanceUUID, IUCLIDIdType.Substance, dossierUUID, substance.Name);

                // The structure is the substance's reference substance, stored under the
                // substance's own entity. Without one the substance is stored by its name alone.
                InputSubstance inputSubstance;
                if (!string.IsNullOrEmpty(substance.ReferenceSubstanceUuid))
                {
                    inputSubstance = referenceSubstanceUUIDToInputSubstance(RestAPIClientTools.KeyToUUID(substance.ReferenceSubstanceUuid), entityId);
                }
                else
                {
                    inputSubstance = new InputSubstance(0, substance.Name.RemoveUnnamedInchiOrCAS(), "");
                    inputSubstance.SetIUCLIDntity(substanceUUID, IUCLIDIdType.Substance, dossierUUID, substance.Name);
                    foreach (var id in WSCompositionToToolboxComposition.PrepareIUCLIDIdsList(dossierUUID, substanceUUID, null, null))
                        inputSubstance.AddIUCLIDId(id);
                }

                // A composition that cannot be converted is logged and left out; the others go on.
                var compositions = new List<Composition<AbstractSubstance<string, string>, string>>();
                foreach (var composition in substance.Compositions)
                {
                    try
                    {
                        compositions.Add(composition.Value.ToToolboxComposition(substance, composition.Key, dossierUUID, referenceSubstanceUUIDToInputSubstance));
                    }
                    catch (Exception ex)
                    {
                        logger($"Exception:\tComposition\tUUID: {composition.Key}\tMessage: {ex.Message}");
                    }
                }

                return new IUCLIDImportSubstance(inputSubstance, compositions, entityId);
            });
        }

        /// <summary>
        /// Converts a test material of a substance into an import substance whose reference
        /// substances come from referenceSubstanceUUIDToInputSubstance, so inside a dossier they
        /// are the dossier's own
        /// </summary>
        /// <param name="testMaterial"></param>
        /// <param name="testMaterialUUID"></param>
        /// <param name="dossierUUID"></param>
        /// <param name="substanceUUID"></param>
        /// <param name="iuclidVersion"></param>
        /// <param name="referenceSubstanceUUIDToInputSubstance"></param>
        /// <returns></returns>
        public static IUCLIDImportSubstance ToTransportableSubstance(TestMaterial testMaterial, string testMaterialUUID, string dossierUUID, string substanceUUID, string iuclidVersion, Func<string, IIUCLIDEntityId, InputSubstance> referenceSubstanceUUIDToInputSubstance)
        {
            var inputSubstance = testMaterial.ToInputSubstance(referenceSubstanceUUID => referenceSubstanceUUIDToInputSubstance(referenceSubstanceUUID, null), dossierUUID);
            return new IUCLIDImportSubstance(inputSubstance, null, inputSubstance.IUCLIDEntityId);
        }

        /// <summary>
        /// Converts an endpoint study record into its Toolbox data points. A record that fails is
        /// logged and gives none.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="iuclidServer"></param>
        /// <param name="literatureByKey"></param>
        /// <param name="dossierUUID"></param>
        /// <param name="logger"></param>
        /// <param name="testMaterialUUIDToInputSubstance"></param>
        /// <returns></returns>
        public static IEnumerable<IUCLIDImportEndpointStudyRecord> ToTransportable(TedraEndpoint record, string iuclidServer, Func<string, Literature> literatureByKey, string dossierUUID, Action<string> logger, Func<string, InputSubstance> testMaterialUUIDToInputSubstance)
        {
            try
            {
                return DataPoints(record, iuclidServer, literatureByKey, logger, testMaterialUUIDToInputSubstance).ToList();
            }
            catch (Exception ex)
            {
                logger($"Exception:\tEndpointStudyRecord\tUUID: {RestAPIClientTools.KeyToUUID(record.Key)}\tMessage: {ex.Message}");
                return new List<IUCLIDImportEndpointStudyRecord>();
            }
        }

        /// <summary>
        /// The section's template says where the data is: in each mapping variant the field
        /// labelled "Value" gives one data point per value it reaches, and every other field of
        /// the variant a text metadata item of that point.
        /// </summary>
        private static IEnumerable<IUCLIDImportEndpointStudyRecord> DataPoints(TedraEndpoint record, string iuclidServer, Func<string, Literature> literatureByKey, Action<string> logger, Func<string, InputSubstance> testMaterialUUIDToInputSubstance)
        {
            var recordUUID = RestAPIClientTools.KeyToUUID(record.Key);
            if (!IUCLID6Templates.Templates.TryGetValue(record.Section, out IUCLID6Template template))
            {
                logger($"EndpointStudyRecord UUID {recordUUID} was skipped: no template for section {record.Section}");
                yield break;
            }

            var reference = string.IsNullOrEmpty(record.ReferenceKey) ? null : literatureByKey(record.ReferenceKey).Name;
            var testMaterial = string.IsNullOrEmpty(record.TestMaterialUuid) ? null : testMaterialUUIDToInputSubstance(RestAPIClientTools.KeyToUUID(record.TestMaterialUuid));

            foreach (var variant in template.MappingVariants)
            {
                var valueField = variant.Fields.FirstOrDefault(field => field.FieldLabel == "Value");
                if (valueField == null)
                    continue;
                var valuePath = valueField.DocumentPath.Split('.').ToList();

                foreach (var valueChain in ESRNavigator.FindProperty(record.Document, valuePath, valueField))
                {
                    var value = valueChain.Last().ToToolboxDataValue(valueField, template, null);
                    if (value == null)
                        continue;

                    var rigidPath = new RigidPath(template.EndpointPath);
                    if (!string.IsNullOrEmpty(valueField.ExpandEndpointPath))
                        rigidPath.Add(valueField.ExpandEndpointPath);
                    var metadata = new DataPointMetadata(rigidPath);
                    foreach (var field in variant.Fields.Where(field => field != valueField))
                    {
                        var text = MetadataText(record.Document, valuePath, valueChain, field);
                        if (text != null)
                            metadata.DescriptionObject.AddStringMetaData(new MetaDText(field.FieldLabel, text));
                    }

                    var dataPoint = new IUCLIDImportEndpointStudyRecord(value, metadata)
                    {
                        EndpointStudyId = recordUUID,
                        SourceServer = iuclidServer,
                        Reference = reference,
                        TestMaterial = testMaterial
                    };
                    yield return dataPoint.ApplyHacks(record.Section, valueField, template.AddUnitToBiodeg);
                }
            }
        }

        /// <summary>
        /// Reads a metadata field for one data point. When the field's path runs through a
        /// repeated entry of the value's path, it is read on the entry the value came from;
        /// otherwise on the whole document. Picklists give their phrase text, other values their
        /// invariant text, and a field that is not set gives null.
        /// </summary>
        private static string MetadataText(object document, List<string> valuePath, List<ESRProperty> valueChain, IUCLID6FieldMappingRecord field)
        {
            var path = field.DocumentPath.Split('.').ToList();
            int shared = 0;
            while (shared < path.Count - 1 && shared < valuePath.Count - 1 && path[shared] == valuePath[shared])
                shared++;
            int entry = shared == 0 ? -1 : path.LastIndexOf("entry", shared - 1);

            object node = document;
            if (entry >= 0)
            {
                // The value chain holds no element for "entry" steps, so the step after this entry
                // sits that many places earlier; its parent is the entry's element.
                int stepAfterEntry = entry + 1 - valuePath.Take(entry + 1).Count(step => step == "entry");
                node = valueChain[stepAfterEntry].ParentObject;
                path = path.GetRange(entry + 1, path.Count - entry - 1);
            }

            var property = ESRNavigator.FindProperty(node, path, field).FirstOrDefault()?.LastOrDefault();
            if (property == null)
                return null;
            return property.Value is I6Picklist picklist ? picklist.ToToolboxString(field) : Convert.ToString(property.Value, CultureInfo.InvariantCulture);
        }
    }
}
