// Stand-in for the RENDALOR.Toolbox.HTReaderWriter library: the IUCLID 6 template and phrase
// catalogue (read from its own data, IUCLID6Catalogue.json), the picklist look-up, the IUCLID 6
// value types, and the mapping hacks. The product's mapping rules are not rebuilt: each metadata
// hack leaves the metadata as it is, each unit override finds none, and the unrecognised-unit
// list holds the catalogue's entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RENDALOR.Toolbox.CS.Declarations.IUCLID6;
using RENDALOR.UoM.Interfaces;
using Toolbox.General.Data;

namespace RENDALOR.Toolbox.HTReaderWriter.IUCLID6
{
    public class IUCLID6Phrase
    {
        public int Code { get; set; }
        public string PhraseText { get; set; }
        public bool IsObsolete { get; set; }
    }

    /// <summary>
    /// The catalogue: templates by document section, phrases by phrase group and revision
    /// (e.g. "A36 - v1.0"), unrecognised units by the key UnrecognizedUnitsHack.PrepareKey gives.
    /// </summary>
    public static class IUCLID6Templates
    {
        internal class Catalogue
        {
            public Dictionary<string, IUCLID6Template> Templates { get; set; }
            public Dictionary<string, List<IUCLID6Phrase>> Phrases { get; set; }
            public Dictionary<string, IUCLID6UnrecognizedUnitReplacement> UnrecognizedUnits { get; set; }
        }

        internal static readonly Lazy<Catalogue> Data = new Lazy<Catalogue>(() =>
        {
            using (Stream stream = typeof(IUCLID6Templates).Assembly.GetManifestResourceStream("Toolbox.Stubs.IUCLID6Catalogue.json"))
            using (StreamReader reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<Catalogue>(reader.ReadToEnd());
            }
        });

        public static Dictionary<string, IUCLID6Template> Templates => Data.Value.Templates;
        public static Dictionary<string, List<IUCLID6Phrase>> phrasegroupRevisionToPhrase => Data.Value.Phrases;
    }
}

namespace RENDALOR.Toolbox.HTReaderWriter.Services
{
    public static class IUCLID6PicklistsService
    {
        /// <summary>The phrase text of a code in a phrase group such as "N24 - v2.0", or null.</summary>
        public static string GetPicklistValue(string phrasegroupWithRevision, int code)
        {
            if (phrasegroupWithRevision == null || !IUCLID6.IUCLID6Templates.phrasegroupRevisionToPhrase.TryGetValue(phrasegroupWithRevision, out List<IUCLID6.IUCLID6Phrase> phrases))
                return null;
            return phrases.FirstOrDefault(p => p.Code == code)?.PhraseText;
        }

        public static string GetPicklistValue(string phrasegroup, string revision, int code)
        {
            return GetPicklistValue(phrasegroup + " - " + revision, code);
        }
    }
}

namespace RENDALOR.Toolbox.HTReaderWriter.IUCLID6Tools
{
    /// <summary>A picklist value: the phrase code, or free text for "other:".</summary>
    public class I6Picklist
    {
        public string Code { get; set; }
        public string Other { get; set; }
    }

    /// <summary>A value range; either bound may be missing. Qualifiers are IUCLID's texts.</summary>
    public class I6Range
    {
        public string LowerQualifier { get; set; }
        public double? LowerValue { get; set; }
        public string UpperQualifier { get; set; }
        public double? UpperValue { get; set; }
        public I6Picklist Unit { get; set; }
    }

    /// <summary>A range that may instead hold a single value.</summary>
    public class I6RangeWithValue : I6Range
    {
        public double? Value { get; set; }
    }

    public class I6ValueWithUnit
    {
        public double? Value { get; set; }
        public I6Picklist Unit { get; set; }
    }

    public static class IUCLID6Platform
    {
        /// <summary>
        /// The Toolbox scale family name of a picklist: the phrase group without its revision
        /// ("A36 - v1.0" gives "A36").
        /// </summary>
        public static string IUCLIDPicklistToToolboxScaleName(string picklist)
        {
            int revision = picklist.IndexOf(" - ", StringComparison.Ordinal);
            return revision < 0 ? picklist : picklist.Substring(0, revision);
        }
    }
}

namespace RENDALOR.Toolbox.HTReaderWriter.MappingHacks
{
    public static class GeneralHack
    {
        public static void SpeciesCleanup(List<TextData> metadata) { }
        public static void GenericReplacements(List<TextData> metadata) { }
        public static void Feature13630Implementation(List<TextData> metadata) { }
    }

    public static class RespiratorySensitizationMappingHack
    {
        public static void RespiratorySensitizationBug13103Hack(List<TextData> metadata) { }
    }

    public static class SkinSensitizationMappingHack
    {
        public static void InterpretationOfResultTypeOfMethodOnTheFly(List<TextData> metadata) { }
        public static void Feature13635Implementation(List<TextData> metadata) { }
        public static IUnitInfo EC3Bug13273OverrideUnit(string endpoint) => null;
    }

    public static class SkinIrritationMappingHack
    {
        public static void InterpretationOfResultTypeOfMethodOnTheFly(List<TextData> metadata) { }
        public static IUnitInfo PDIIBug13394OverrideUnit(string endpoint) => null;
    }

    public static class EyeIrritationMappingHack
    {
        public static void InterpretationOfResultTypeOfMethodOnTheFly(List<TextData> metadata) { }
    }

    public static class GeneticToxicityVitroMappingHack
    {
        public static void Feature13628Implementation(List<TextData> metadata) { }
        public static void Feature13629Implementation(List<TextData> metadata) { }
    }

    public static class RepeatedDoseToxicityMappingHack
    {
        public static void Feature13620Implementation(List<TextData> metadata) { }
    }

    public static class ViscosityMappingHack
    {
        public static IUnitInfo Feature13250ImplementationUnitOverride(string endpoint) => null;
    }

    public static class UnrecognizedUnitsHack
    {
        public static string PrepareKey(string endpointPath, string endpoint, string unit)
        {
            return endpointPath + "|" + endpoint + "|" + unit;
        }

        public static Dictionary<string, IUCLID6UnrecognizedUnitReplacement> UnrecognizedUnitsList => IUCLID6.IUCLID6Templates.Data.Value.UnrecognizedUnits;
    }
}
