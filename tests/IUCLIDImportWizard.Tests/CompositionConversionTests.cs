/*
 * Checks how IUCLID records become Toolbox substances. One test converts a composition, with its
 * purity range and one constituent, through ToToolboxComposition; the other converts a lone
 * reference substance through ToInputSubstance. Each test builds its inputs by hand, partly with
 * TestRecords helpers, and compares the result field by field, including the IUCLID ids and their
 * paths of parent types. The expectations show keys losing their "/0" suffix, CAS and EC numbers
 * stored as integers without separators, and the empty values expected for a purity without a unit
 * or an unusable name and CAS number.
 */
using System.Collections.Generic;
using System.Linq;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools;
using Toolbox.General;
using Toolbox.General.Data;
using Toolbox.General.IUCLID;
using Toolbox.General.Substance;
using Toolbox.Server.Business.IUCLID6RestApiClient.Definitions;
using Xunit;
using Connectivity = Toolbox.General.Substance.Connectivity;

namespace IUCLIDImportWizard.Tests
{
    /// <summary>IUCLID compositions and reference substances become Toolbox substances.</summary>
    public class CompositionConversionTests
    {
        [Fact]
        public void CompositionKeepsPurityComponentsAndIds()
        {
            // This dictionary is the only source of ethanol given to the conversion. The
            // constituent's substance is expected to be this entry, which is reached from the
            // component's reference "rs-ethanol/0".
            var substance = new ExtendedSubstance { Key = "sub-1/0", ReferenceSubstances = { { "rs-ethanol", TestRecords.Ethanol() } } };
            var composition = new TedraComposition
            {
                DegreeOfPurity = new RENDALOR.Toolbox.HTReaderWriter.IUCLID6Tools.I6Range { LowerValue = 95, UpperValue = 99.5, Unit = TestRecords.Phrase(2) },
                Components = new List<SubstanceCompostionComponent> { TestRecords.Component("rs-ethanol/0", ComponentType.Constituent) }
            };

            // "dos-1" becomes the Dossier id of the result and the dossier id of the reference
            // substance. The substance key "sub-1/0" yields the id "sub-1".
            var result = composition.ToToolboxComposition(substance, "comp-1", "dos-1", null);

            // The purity range 95 to 99.5 is kept as floats, and the phrase passed as its unit is
            // expected to read "%".
            Assert.Equal(("%", 95f, 99.5f), (result.PurityUnit, result.MinPurity, result.MaxPurity));
            // Each id is written as type:id<path types separated by commas. The substance id
            // therefore sits under a Dossier, and the Dossier id has an empty path.
            Assert.Equal(new[] { "Substance:sub-1<Dossier", "Dossier:dos-1<" }, result.IUCLIDIds.Select(id => $"{id.Type}:{id.IUCLIDEntityId}<{string.Join(",", id.PathEdit.Select(p => p.Type))}"));
            var constituent = result.ComponentsOf(Connectivity.ComponentType.Constituent).Single();
            Assert.Equal((DataQualifier.ge, 95f, DataQualifier.le, 99.5f, "%"), (constituent.MinQualifier, constituent.MinValue, constituent.MaxQualifier, constituent.MaxValue, constituent.ConcentrationUnit));
            Assert.Equal((96f, "%"), (constituent.TypicalValue, constituent.TypicalUnit));
            var ethanol = (InputSubstance)constituent.Substance;
            // The CAS number is held as a long without hyphens, as the water case below shows for
            // 7732-18-5 giving 7732185.
            Assert.Equal((64175L, "ethanol", "CCO"), (ethanol.CasNumber, ethanol.Names.Name, ethanol.Smiles));
            Assert.Equal(new[] { "ethyl alcohol" }, ethanol.Names.Synonyms);
            // The EC number is also stored as an integer under ChemIdEc, while other inventory
            // entries such as TSCA keep their text under their own name.
            Assert.Equal(2005786L, ethanol.Ids.IntIds[ToolboxConsts.ChemIdEc]);
            Assert.Equal("listed", ethanol.Ids.StringIds["TSCA"]);
            Assert.Equal((IUCLIDIdType.ReferenceSubstance, "rs-ethanol", "dos-1"), (ethanol.IUCLIDEntityId.Type, ethanol.IUCLIDEntityId.IUCLIDEntityId, ethanol.IUCLIDEntityId.DossierId));
            // The reference substance's path runs Dossier, then Substance, one level deeper than
            // the substance id's own path.
            Assert.Equal(new[] { IUCLIDIdType.Dossier, IUCLIDIdType.Substance }, ethanol.IUCLIDIds.First().PathEdit.Select(p => p.Type).ToArray());

            // This purity has a lower value but no unit. The test expects neither a unit nor a
            // minimum in the result, and accepts a null dossier id.
            var withoutUnit = new TedraComposition { DegreeOfPurity = new RENDALOR.Toolbox.HTReaderWriter.IUCLID6Tools.I6Range { LowerValue = 95 } };
            var unitless = withoutUnit.ToToolboxComposition(substance, "comp-2", null, null);
            Assert.Equal((null, (float?)null), (unitless.PurityUnit, unitless.MinPurity));
        }

        [Fact]
        public void ReferenceSubstanceKeepsCasInventoryAndEntity()
        {
            var referenceSubstance = new ReferenceSubstance
            {
                Key = "rs-water/0",
                Name = "water",
                ReferenceSubstanceName = "water",
                Inventory = new ReferenceSubstanceInventory { CasNumber = "7732-18-5", InventoryEntry = new List<string> { "231-791-2@EC" } },
                MolecularStructuralInfo = new MolecularStructuralInfo { SmilesNotation = "O" },
                Synonyms = new ReferenceSubstanceSynonyms { Synonyms = new List<ReferenceSubstanceSynonym> { new ReferenceSubstanceSynonym { Name = "7732-18-5" }, new ReferenceSubstanceSynonym { Name = "dihydrogen oxide" } } }
            };

            var water = referenceSubstance.ToInputSubstance(null, null, null, null);

            // "7732-18-5" becomes 7732185 and "231-791-2@EC" becomes 2317912: the hyphens are
            // removed and the "@EC" suffix is dropped.
            Assert.Equal((7732185L, "water", "O"), (water.CasNumber, water.Names.Name, water.Smiles));
            Assert.Equal(2317912L, water.Ids.IntIds[ToolboxConsts.ChemIdEc]);
            // The synonym that equals the CAS number is left out, so only "dihydrogen oxide"
            // remains.
            Assert.Equal(new[] { "dihydrogen oxide" }, water.Names.Synonyms);
            // The key "rs-water/0" gives the entity id "rs-water", and ReferenceSubstanceName
            // gives the IUCLID name.
            Assert.Equal((IUCLIDIdType.ReferenceSubstance, "rs-water", "water"), (water.IUCLIDEntityId.Type, water.IUCLIDEntityId.IUCLIDEntityId, water.IUCLIDEntityId.IUCLIDName));

            // The name becomes an InChI string, and 7732-18-4 fails the CAS check digit: 8×1 + 1×2
            // + 2×3 + 3×4 + 7×5 + 7×6 = 105, whose last digit is 5, not 4. For this input the test
            // expects CAS 0 and an empty name.
            referenceSubstance.ReferenceSubstanceName = "InChI=1S/H2O/h1H2";
            referenceSubstance.Inventory.CasNumber = "7732-18-4";
            var placeholder = referenceSubstance.ToInputSubstance(null, null, null, null);
            Assert.Equal((0L, ""), (placeholder.CasNumber, placeholder.Names.Name));
        }
    }
}
