/*
 * Converts IUCLID composition data into Toolbox compositions, composition records and input
 * substances. The data comes in two forms: TEDRA types held in an ExtendedSubstance, and REST API
 * types fetched through an Iuclid6RestApiClient. ToToolboxComposition sets the purity range and
 * files each component as additive, constituent or impurity. Each component's reference substance
 * becomes an InputSubstance through ToInputSubstance, using a caller-supplied delegate, a lookup
 * in the ExtendedSubstance or a download by UUID. Every built object gets its IUCLID id chain from
 * PrepareIUCLIDIdsList, and names and inventory numbers are cleaned by RemoveUnnamedInchiOrCAS and
 * AddInventoryRecords; the class holds no state.
 */
using RENDALOR.Toolbox.CS.Declarations.IUCLID6;
using RENDALOR.Tools.IDNumbers;
using RENDALOR.UoM.Interfaces;
using Toolbox.General;
using Toolbox.General.Data;
using Toolbox.General.IUCLID;
using Toolbox.General.IUCLID.Id;
using Toolbox.General.Substance;
using Toolbox.General.Substance.Connectivity;
using Toolbox.General.Substance.Id;
using Toolbox.Server.Business.IUCLID6RestApiClient;
using Toolbox.Server.Business.IUCLID6RestApiClient.Definitions;
using Toolbox.Server.Business.IUCLID6RestApiClient.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools
{
    public static class WSCompositionToToolboxComposition
    {
        /// <summary>
        /// A null input stays null; otherwise the double is narrowed to float, so digits beyond
        /// float precision are lost.
        /// </summary>
        public static float? ToNullableFloat(this double? val)
        {
            return val.HasValue ? (float?)val.Value : null;
        }

        /// <summary>
        /// Routes each inventory entry to one of two callbacks. The "EC" key goes to addIntId as a
        /// number, and every other key goes to addStringId with the key used as the id type. A null
        /// dictionary adds nothing.
        /// </summary>
        public static void AddInventoryRecords(Dictionary<string,string> inventoryList, Action<string,long?> addIntId, Action<string,string> addStringId)
        {
            if (inventoryList != null)
            {
                foreach (var record in inventoryList)
                {
                    if (record.Key == "EC")
                    {
                        // EC numbers are written with dashes, so they are removed before parsing;
                        // for example "200-001-8" becomes "2000018" and is stored as 2000018. A
                        // value that still fails int.TryParse is skipped without any error.
                        var val = record.Value.Replace("-", "");
                        if (int.TryParse(val, out int numEC))
                            addIntId(ToolboxConsts.ChemIdEc, numEC);
                    }
                    else
                        addStringId(record.Key, record.Value);
                }
            }

        }

        /// <summary>
        /// Feeds the substance's own AddIntId and AddStringId methods to the callback overload, so
        /// entries land directly on that substance.
        /// </summary>
        public static void AddInventoryRecords(Dictionary<string, string> inventoryList, Toolbox.General.Substance.BaseSubstance record)
        {
            AddInventoryRecords(inventoryList, record.AddIntId, record.AddStringId);
        }



        /// <summary>
        /// Only a null composition or a null Components list counts as empty; an empty list returns
        /// false.
        /// </summary>
        public static bool EmptyComposition(this TedraComposition composition)
        {
            if (composition == null)
                return true;
            if (composition.Components == null)
                return true;
            return false;

        }

        /// <summary>
        /// Converts a IUCLID composition to a Toolbox Composition
        /// </summary>
        /// <param name="composition"></param>
        /// <param name="substance"></param>
        /// <param name="compositionUUID"></param>
        /// <param name="dossierUUID"></param>
        /// <param name="referenceSubstanceUUIDToInputSubstance"></param>
        /// <returns></returns>
        public static Composition<AbstractSubstance<string, string>, string> ToToolboxComposition(this TedraComposition composition, ExtendedSubstance substance, string compositionUUID, string dossierUUID, Func<string, IIUCLIDEntityId, InputSubstance> referenceSubstanceUUIDToInputSubstance)
        {
            // Without a purity unit code the composition is created with a null unit and null
            // bounds, so a purity given without a unit is dropped. Otherwise the unit is mapped
            // through the "N24 - v2.0" picklist and both bounds are narrowed to float.
            var comp = (composition?.DegreeOfPurity == null || composition==null || composition.DegreeOfPurity?.Unit?.Code==null) ? new Composition<AbstractSubstance<string, string>, string>(null, null, null) : new Composition<AbstractSubstance<string, string>, string>(ESRPropertyToToolboxData.ToToolboxString(composition.DegreeOfPurity.Unit, "N24 - v2.0"),
            composition.DegreeOfPurity.LowerValue.ToNullableFloat(), 
            composition.DegreeOfPurity.UpperValue.ToNullableFloat());

            // Converts the substance key to the UUID used both in the id chain and by each
            // component record below.
            var substanceUUID = RestAPIClientTools.KeyToUUID(substance.Key);
            // Passing compositionUUID has no effect because PrepareIUCLIDIdsList clears it. The
            // composition's ids stop at the substance.
            var ids = PrepareIUCLIDIdsList(dossierUUID, substanceUUID, compositionUUID, null);
            foreach (var id in ids)
                comp.AddIUCLIDId(id);

            if (composition?.Components != null)
            {
                foreach (var component in composition.Components)
                {
                    // The record is built before the type is checked, so it resolves the reference
                    // substance even for components that are not added.
                    var record = component.ToCompositionRecord(substance, compositionUUID, dossierUUID, referenceSubstanceUUIDToInputSubstance);
                    // A ComponentType outside these three cases matches no branch, and its record
                    // is discarded.
                    switch (component.ComponentType)
                    {
                        case Toolbox.Server.Business.IUCLID6RestApiClient.Definitions.ComponentType.Additive:
                            comp.AddAdditive(record);
                            break;
                        case Toolbox.Server.Business.IUCLID6RestApiClient.Definitions.ComponentType.Constituent:
                            comp.AddConstituent(record);
                            break;
                        case Toolbox.Server.Business.IUCLID6RestApiClient.Definitions.ComponentType.Impurity:
                            comp.AddImpurity(record);
                            break;
                    }
                }
            }
            return comp;
        }

        public static Composition<AbstractSubstance<string, string>, string> ToToolboxComposition(this SubstanceComposition composition, Iuclid6RestApiClient client, string substanceUUID, string dossierUUID)
        {

            // Builds the REST API counterpart of the composition. The purity unit, lower bound and
            // upper bound come from DegreeOfPurity.Purity rather than DegreeOfPurity directly, and
            // a missing Purity or unit again gives a composition with null unit and bounds.
            var comp = composition.DegreeOfPurity == null || composition.DegreeOfPurity.Purity == null || composition.DegreeOfPurity.Purity.Unit == null ? new Composition<AbstractSubstance<string, string>, string>(null, null, null) : new Composition<AbstractSubstance<string, string>, string>(ESRPropertyToToolboxData.ToToolboxString(composition.DegreeOfPurity.Purity.Unit, "N24 - v2.0"),
            composition.DegreeOfPurity.Purity.LowerValue.ToNullableFloat(),
            composition.DegreeOfPurity.Purity.UpperValue.ToNullableFloat());
            // Here the composition key stands in as the composition UUID and the substance UUID is
            // supplied by the caller rather than derived from a key.
            var ids = PrepareIUCLIDIdsList(dossierUUID, substanceUUID, composition.Key, null);
            foreach (var id in ids)
                comp.AddIUCLIDId(id);
            if (composition.Additives != null && composition.Additives.Additives != null)
            {
                // Entries that are null or lack a reference substance are skipped. Each remaining
                // one downloads its reference substance through the client, so every additive,
                // impurity and constituent costs one REST call.
                foreach (var additive in composition.Additives.Additives.Where(record => record != null && record.ReferenceSubstance != null))
                {
                    comp.AddAdditive(additive.ToCompositionRecord(client, composition.Key, substanceUUID, dossierUUID));
                }
            }
            if (composition.Impurities != null && composition.Impurities.Impurities != null)
            {
                foreach (var impurity in composition.Impurities.Impurities.Where(record=> record !=null && record.ReferenceSubstance !=null))
                {
                    comp.AddImpurity(impurity.ToCompositionRecord(client, composition.Key, substanceUUID, dossierUUID));
                }
            }
            if (composition.Constituents != null && composition.Constituents.Constituents != null)
            {
                foreach (var constituent in composition.Constituents.Constituents.Where(record => record != null && record.ReferenceSubstance != null))
                {
                    comp.AddConstituent(constituent.ToCompositionRecord(client, composition.Key, substanceUUID, dossierUUID));
                }
            }

            return comp;
        }

        /// <summary>
        /// Builds the id chain for a test material: dossier, then test material, skipping null or
        /// empty UUIDs. With dossier D and material T the result is [T with path [D], D with empty
        /// path].
        /// </summary>
        public static List<IUCLIDIdPathImp> PrepareIUCLIDIdsList(string dossierUUID, string testMaterialUUID)
        {
            var ids = new List<IIUCLIDId>();
            if (!string.IsNullOrEmpty(dossierUUID))
                ids.Add(new IUCLIDIdImp(dossierUUID, IUCLIDIdType.Dossier));
            if (!string.IsNullOrEmpty(testMaterialUUID))
                ids.Add(new IUCLIDIdImp(testMaterialUUID, IUCLIDIdType.TestMaterial));

            var output = new List<IUCLIDIdPathImp>();
            // Walks from the deepest id upward, and each entry's PathEdit holds all ids before it.
            // The most specific id therefore comes first in the output.
            for (int i = ids.Count - 1; i >= 0; i--)
            {
                var refId = ids[i];
                output.Add(new IUCLIDIdPathImp(refId.IUCLIDEntityId, refId.Type)
                {
                    PathEdit = ids.Take(i).ToList()
                });
            }
            return output;
        }
        /// <summary>
        /// Same chain builder for substance data, ordered dossier, substance, composition,
        /// reference substance. For dossier D, substance S and reference R it gives [R with path
        /// [D,S], S with path [D], D with empty path]. When every UUID is empty the list is empty.
        /// </summary>
        public static List<IUCLIDIdPathImp> PrepareIUCLIDIdsList(string dossierUUID, string substanceUUID, string compositionUUID, string referenceSubstanceUUID)
        {
            compositionUUID = null;
            var ids = new List<IIUCLIDId>();
            if (!string.IsNullOrEmpty(dossierUUID))
                ids.Add(new IUCLIDIdImp(dossierUUID, IUCLIDIdType.Dossier));
            if (!string.IsNullOrEmpty(substanceUUID))
                ids.Add(new IUCLIDIdImp(substanceUUID, IUCLIDIdType.Substance));            
            if (!string.IsNullOrEmpty(compositionUUID))
                ids.Add(new IUCLIDIdImp(compositionUUID, IUCLIDIdType.Composition));
            if (!string.IsNullOrEmpty(referenceSubstanceUUID))
                ids.Add(new IUCLIDIdImp(referenceSubstanceUUID, IUCLIDIdType.ReferenceSubstance));

            var output = new List<IUCLIDIdPathImp>();
            for (int i = ids.Count - 1; i >= 0; i--)
            {
                var refId = ids[i];
                output.Add(new IUCLIDIdPathImp(refId.IUCLIDEntityId, refId.Type)
                {
                    PathEdit = ids.Take(i).ToList()
                });
            }
            return output;
        }

        /// <summary>
        /// Converts a component to a composition record
        /// </summary>
        /// <param name="component"></param>
        /// <param name="substance"></param>
        /// <param name="compositionUUID"></param>
        /// <param name="dossierUUID"></param>
        /// <param name="referenceSubstanceUUIDToInputSubstance"></param>
        /// <returns></returns>
        public static CompositionRecord<AbstractSubstance<string, string>, string> ToCompositionRecord(this SubstanceCompostionComponent component, ExtendedSubstance substance, string compositionUUID, string dossierUUID,
            Func<string, IIUCLIDEntityId, InputSubstance> referenceSubstanceUUIDToInputSubstance)
        {
            // The component's own UUID pieces are derived from the parent substance key, not from
            // the component.
            var substanceUUID = Toolbox.Server.Business.IUCLID6RestApiClient.Tools.RestAPIClientTools.KeyToUUID(substance.Key);
            // With a delegate, the reference UUID is resolved by the caller and no entity override
            // is passed. Without one, the UUID is looked up in the substance's
            // ReferenceSubstances, which must contain it, and converted directly.
            InputSubstance refSubstance = referenceSubstanceUUIDToInputSubstance != null ? referenceSubstanceUUIDToInputSubstance(Toolbox.Server.Business.IUCLID6RestApiClient.Tools.RestAPIClientTools.KeyToUUID(component.ReferenceSubstanceUuid),null)
                :
                Toolbox.Server.Business.IUCLID6RestApiClient.Tools.RestAPIClientTools.KeyToUUID(component.ReferenceSubstanceUuid).ToReferenceSubstance(substance).ToInputSubstance(dossierUUID, substanceUUID, compositionUUID, null);

            // Both the concentration and the typical proportion are mapped with the "N24 - v2.0"
            // picklist. A missing value gives null here, which below turns into Exact qualifiers,
            // null numbers and an empty unit string.
            var conc = component.Concentration != null ? component.Concentration.ToToolboxData(new IUCLID6FieldMappingRecord() { Picklist = "N24 - v2.0" }) : null;
            var typicalAmount = component.ProportionTypical != null ? component.ProportionTypical.ToToolboxData(new IUCLID6FieldMappingRecord() { Picklist = "N24 - v2.0" }) : null;
            // The arguments run: minimum qualifier and value, maximum qualifier and value, typical
            // qualifier and value, typical unit, then concentration unit. Swapping any two of
            // these changes the meaning silently.
            var record = new CompositionRecord<AbstractSubstance<string, string>, string>(refSubstance,
                conc?.MinQualifier ?? DataQualifier.Exact,
                conc?.MinValue == null ? null : (float?)conc.MinValue.Value,
                conc?.MaxQualifier ?? DataQualifier.Exact,
                conc?.MaxValue == null ? null : (float?)conc?.MaxValue.Value,
                typicalAmount?.Qualifier ?? DataQualifier.Exact,
                typicalAmount?.Value == null ? null : (float?)typicalAmount.Value.Value,
                typicalAmount?.Unit == null ? "" : typicalAmount.Unit.Abreviation,
                conc?.Unit == null ? "" : conc.Unit.Abreviation);

            return record;
        }

        /// <summary>
        /// Converts an additive to a composition record
        /// </summary>
        /// <param name="additive"></param>
        /// <param name="client"></param>
        /// <param name="compositionUUID"></param>
        /// <param name="substanceUUID"></param>
        /// <param name="dossierUUID"></param>
        /// <returns></returns>
        public static CompositionRecord<AbstractSubstance<string, string>, string> ToCompositionRecord(this Additive additive, Iuclid6RestApiClient client, string compositionUUID, string substanceUUID, string dossierUUID)
        {
            // Only the reference substance is carried over; the record gets no amounts or
            // qualifiers. Its input substance is downloaded through the client.
            return new CompositionRecord<AbstractSubstance<string, string>, string>(RestAPIClientTools.KeyToUUID(additive.ReferenceSubstance).ToInputSubstance(client, dossierUUID, substanceUUID, compositionUUID));
        }

        public static CompositionRecord<AbstractSubstance<string, string>, string> ToCompositionRecord(this Impurity impurity, Iuclid6RestApiClient client, string compositionUUID, string substanceUUID, string dossierUUID)
        {
            return new CompositionRecord<AbstractSubstance<string, string>, string>(RestAPIClientTools.KeyToUUID(impurity.ReferenceSubstance).ToInputSubstance(client, dossierUUID, substanceUUID, compositionUUID));
        }

        /// <summary>
        /// Converts a UUID to a ReferenceSubstance from an extended substance
        /// </summary>
        /// <param name="UUID"></param>
        /// <param name="substance"></param>
        /// <returns></returns>
        public static TedraReferenceSubstance ToReferenceSubstance(this string UUID, ExtendedSubstance substance)
        {
            // The dictionary indexer throws KeyNotFoundException if the UUID is not among the
            // substance's reference substances.
            return substance.ReferenceSubstances[UUID];
        }

        /// <summary>
        /// Returns an empty string for null, for "Unnamed" in any letter case, for any string
        /// CasNumber.IsValidCas accepts, and for strings starting with "InChI=" (case-sensitive).
        /// This keeps placeholders, CAS numbers and InChI strings from being used as chemical
        /// names.
        /// </summary>
        public static string RemoveUnnamedInchiOrCAS(this string chemicalName)
        {
            if (chemicalName == null)
                return "";
            if (string.Equals(chemicalName, "Unnamed", StringComparison.InvariantCultureIgnoreCase))
                return "";
            if (CasNumber.IsValidCas(chemicalName))
                return "";
            if (chemicalName.StartsWith("InChI="))
                return "";
            return chemicalName;
        }
        /// <summary>
        /// Converts an iuclid Reference Substance into a toolbox input substance
        /// </summary>
        /// <param name="refSubst"></param>
        /// <param name="dossierUUID"></param>
        /// <param name="substanceUUID"></param>
        /// <param name="compositionUUID"></param>
        /// <returns></returns>
        public static InputSubstance ToInputSubstance(this TedraReferenceSubstance refSubst, string dossierUUID, string substanceUUID, string compositionUUID, IIUCLIDEntityId overrideEntityID)
        {
            long casNumber = 0;
            // casNumber starts at 0 and the TryParse result is discarded, so the constructor gets
            // whatever TryParse leaves in casNumber.
            _ = CasNumber.TryParse(refSubst.CasNumber, ref casNumber);
            var inputSubstance = new InputSubstance(casNumber, RemoveUnnamedInchiOrCAS(refSubst.ChemicalName), (refSubst?.Smiles ?? "").Trim());
            // An override entity replaces the reference substance's own entity, including its
            // name. The id chain built below still uses the reference substance key either way.
            if (overrideEntityID == null)
                inputSubstance.SetIUCLIDntity(RestAPIClientTools.KeyToUUID(refSubst.Key), IUCLIDIdType.ReferenceSubstance, dossierUUID, refSubst.ChemicalName);
            else
                inputSubstance.SetIUCLIDntity(overrideEntityID.IUCLIDEntityId, overrideEntityID.Type, overrideEntityID.DossierId, overrideEntityID.IUCLIDName);

            if (refSubst.Synonyms != null)
            {
                // Only synonyms with an empty Identifier are taken, and any whose Identity
                // RemoveUnnamedInchiOrCAS blanks out is dropped.
                inputSubstance.Names.AddSynonims(refSubst.Synonyms.Where(synonym => synonym.Identifier == "").
                Select(synonym => synonym.Identity).
                Where(chemName => !string.IsNullOrEmpty(chemName.RemoveUnnamedInchiOrCAS())));
            }
            inputSubstance.Names.IupacName = refSubst.IupacName;

            AddInventoryRecords(refSubst.InventoryList, inputSubstance);

            // The composition UUID passed here has no effect, since PrepareIUCLIDIdsList clears
            // it, so the chain reads dossier, substance, reference substance.
            var ids = PrepareIUCLIDIdsList(dossierUUID, substanceUUID, compositionUUID, RestAPIClientTools.KeyToUUID(refSubst.Key));
            foreach (var id in ids)
                inputSubstance.AddIUCLIDId(id);

            return inputSubstance;
        }


        /// <summary>
        /// Binds the client into the delegate overload, so each component of the test material
        /// triggers a download of its reference substance.
        /// </summary>
        public static InputSubstance ToInputSubstance(this TestMaterial testMaterial, Iuclid6RestApiClient client, string dossierUUID, string substanceUUID, string iuclidVersion)
        {
            // An empty compositionUUID is passed here. PrepareIUCLIDIdsList ignores it in any case.
            return testMaterial.ToInputSubstance(referenceSubstanceUUID => referenceSubstanceUUID.ToInputSubstance(client, dossierUUID, substanceUUID, ""), dossierUUID);
        }

        /// <summary>
        /// Converts a test material into a toolbox input substance whose components are the
        /// reference substances that referenceSubstanceUUIDToInputSubstance gives for their UUIDs
        /// </summary>
        public static InputSubstance ToInputSubstance(this TestMaterial testMaterial, Func<string, InputSubstance> referenceSubstanceUUIDToInputSubstance, string dossierUUID)
        {
            var comp = new Composition<AbstractSubstance<string, string>, string>();
            if (testMaterial?.Composition?.CompositionList != null)
            {
                foreach (var item in testMaterial.Composition.CompositionList)
                {
                    // The type stays None when it is missing or its "PG6-60016 - v1.3" picklist
                    // text matches none of the three names, compared ignoring case.
                    var componentType = Toolbox.General.Substance.Connectivity.ComponentType.None;
                    if (item?.Type != null)
                    {
                        var type = item.Type.ToToolboxString("PG6-60016 - v1.3");
                        if (string.Compare("CONSTITUENT", type, true) == 0)
                            componentType = Toolbox.General.Substance.Connectivity.ComponentType.Constituent;
                        if (string.Compare("ADDITIVE", type, true) == 0)
                            componentType = Toolbox.General.Substance.Connectivity.ComponentType.Additive;
                        if (string.Compare("IMPURITY", type, true) == 0)
                            componentType = Toolbox.General.Substance.Connectivity.ComponentType.Impurity;
                    }
                    // The delegate receives the UUID from the item's ReferenceSubstance key; each
                    // record carries only the substance, without amounts.
                    var rec = new CompositionRecord<AbstractSubstance<string, string>, string>(referenceSubstanceUUIDToInputSubstance(Toolbox.Server.Business.IUCLID6RestApiClient.Tools.RestAPIClientTools.KeyToUUID(item.ReferenceSubstance)));
                    comp.AddComponent(componentType, rec);
                }
            }

            // The test material has an empty name and an empty id collection. Its identity comes
            // from its components plus the IUCLID entity and ids set below.
            var inputSubstance = new InputSubstance("", comp, new IDCollection())
            { IsTestMaterial = true  };

            // The test material's entity and id chain are both built from its own key, with the
            // dossier as the only parent.
            inputSubstance.SetIUCLIDntity(RestAPIClientTools.KeyToUUID(testMaterial.Key), IUCLIDIdType.TestMaterial, dossierUUID, testMaterial.Name);

            var ids = PrepareIUCLIDIdsList(dossierUUID, RestAPIClientTools.KeyToUUID(testMaterial.Key));
            foreach (var id in ids)
                inputSubstance.AddIUCLIDId(id);
            return inputSubstance;

        }

        /// <summary>
        /// Converts a Reference Substance from IUCLID into a toolbox input substance
        /// </summary>
        /// <param name="refSubst"></param>
        /// <param name="dossierUUID"></param>
        /// <param name="substanceUUID"></param>
        /// <param name="compositionUUID"></param>
        /// <returns></returns>
        public static InputSubstance ToInputSubstance(this ReferenceSubstance refSubst, string dossierUUID, string substanceUUID, string compositionUUID, IIUCLIDEntityId overrideEntityID)
        {
            long casNumber = 0;
            // The CAS number is read from the inventory section; a missing inventory passes null
            // to TryParse.
            _ = CasNumber.TryParse(refSubst?.Inventory?.CasNumber, ref casNumber);

            // A null reference substance name stays null instead of becoming an empty string. The
            // SMILES falls back to an empty string but, unlike the TEDRA overload, is not trimmed.
            var inputSubstance = new InputSubstance(casNumber, refSubst?.ReferenceSubstanceName?.RemoveUnnamedInchiOrCAS(), refSubst?.MolecularStructuralInfo?.SmilesNotation ?? "");
            if (overrideEntityID == null)
                inputSubstance.SetIUCLIDntity(RestAPIClientTools.KeyToUUID(refSubst.Key), IUCLIDIdType.ReferenceSubstance, dossierUUID, refSubst.Name);
            else
                inputSubstance.SetIUCLIDntity(overrideEntityID.IUCLIDEntityId, overrideEntityID.Type, overrideEntityID.DossierId, refSubst.Name);

            // Synonym names that RemoveUnnamedInchiOrCAS blanks out are skipped.
            if (refSubst?.Synonyms?.Synonyms != null)
                inputSubstance.Names.AddSynonims(refSubst.Synonyms.Synonyms.Select(synonym => synonym.Name).Where(chemName => !string.IsNullOrEmpty(RemoveUnnamedInchiOrCAS(chemName))));
            inputSubstance.Names.IupacName = refSubst?.IupacName;

            // Each inventory entry has the form "value@key" and becomes key→value, so "1234@EC"
            // yields EC→1234 for AddInventoryRecords. An entry with no '@' makes split[1] throw,
            // and two entries with the same key make ToDictionary throw.
            var invEntries = refSubst?.Inventory?.InventoryEntry?.Select(x => { var split = x.Split(new char[] { '@' }).ToList(); return (split[1], split[0]); }).ToDictionary(x => x.Item1, y => y.Item2);
            if (invEntries != null)
            {
                AddInventoryRecords(invEntries, inputSubstance);
            }

            // As in the TEDRA overload, the composition UUID is cleared inside
            // PrepareIUCLIDIdsList, so the chain reads dossier, substance, reference substance.
            var ids = PrepareIUCLIDIdsList(dossierUUID, substanceUUID, compositionUUID, RestAPIClientTools.KeyToUUID(refSubst.Key));
            foreach (var id in ids)
                inputSubstance.AddIUCLIDId(id);

            return inputSubstance;
        }

        /// <summary>
        /// Downloads a Reference Substance from IUCLID and converts it into a toolbox input substance
        /// </summary>
        /// <param name="UUID"></param>
        /// <param name="client"></param>
        /// <param name="dossierUUID"></param>
        /// <param name="substanceUUID"></param>
        /// <param name="compositionUUID"></param>
        /// <returns></returns>
        public static InputSubstance ToInputSubstance(this string UUID, Iuclid6RestApiClient client, string dossierUUID, string substanceUUID, string compositionUUID)
        {
            // The reference substance is fetched within the dossier's scope, one request per call;
            // the result is converted with no entity override.
            var refSubst = client.GetReferenceSubstanceByGuid(UUID, dossierUUID);
            return refSubst.ToInputSubstance(dossierUUID, substanceUUID, compositionUUID, null);
        }
    }
}
