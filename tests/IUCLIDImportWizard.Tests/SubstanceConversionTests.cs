/*
 * Checks how a IUCLID substance and a test material become import packets. Resolver does the
 * window's lookup of reference substances inside a dossier: it finds each one by uuid without the
 * "/0" suffix and tags it with dossier "dos-1". Conversion messages go to _log, as in the endpoint
 * tests.
 */
using System.Collections.Generic;
using System.Linq;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools;
using Toolbox.General.IUCLID;
using Toolbox.General.IUCLID.Id;
using Toolbox.General.Substance;
using Toolbox.Server.Business.IUCLID6RestApiClient.Definitions;
using Xunit;
using Connectivity = Toolbox.General.Substance.Connectivity;

namespace IUCLIDImportWizard.Tests
{
    /// <summary>Substances, dossiers and test materials become import packets, as the window converts them.</summary>
    public class SubstanceConversionTests
    {
        private readonly List<string> _log = new List<string>();

        /// <summary>The window's resolver inside a dossier: the dossier's own reference substances.</summary>
        private static System.Func<string, IIUCLIDEntityId, InputSubstance> Resolver(ExtendedSubstance substance) =>
            (uuid, overrideEntityID) => substance.ReferenceSubstances[uuid].ToInputSubstance("dos-1", "sub-1", "", overrideEntityID);

        [Fact]
        public async System.Threading.Tasks.Task SubstanceIsStoredAsItselfWithTheCompositionsThatConvert()
        {
            var substance = new ExtendedSubstance
            {
                Key = "sub-1/0",
                Name = "Ethanol",
                ReferenceSubstanceUuid = "rs-ethanol/0",
                ReferenceSubstances = { { "rs-ethanol", TestRecords.Ethanol() } },
                Compositions =
                {
                    { "comp-good", new TedraComposition { Components = new List<SubstanceCompostionComponent> { TestRecords.Component("rs-ethanol/0", ComponentType.Constituent) } } },
                    { "comp-bad", new TedraComposition { Components = new List<SubstanceCompostionComponent> { TestRecords.Component("rs-missing/0", ComponentType.Impurity) } } }
                }
            };

            // Each composition is converted on its own, so one failing does not stop the packet.
            var packet = await WSTypesToTransportableTypes.ExtendedSubstanceToTransportableSubstance(substance, "dos-1", _log.Add, Resolver(substance));

            Assert.Equal(("sub-1", IUCLIDIdType.Substance, "dos-1", "Ethanol"), (packet.EntityId.IUCLIDEntityId, packet.EntityId.Type, packet.EntityId.DossierId, packet.EntityId.IUCLIDName));
            // The reference substance's CAS text "64-17-5" becomes the number 64175.
            Assert.Equal((64175L, "sub-1", IUCLIDIdType.Substance), (packet.InputSubstance.CasNumber, packet.InputSubstance.IUCLIDEntityId.IUCLIDEntityId, packet.InputSubstance.IUCLIDEntityId.Type));
            Assert.Single(packet.Compositions);
            Assert.Single(packet.Compositions[0].ComponentsOf(Connectivity.ComponentType.Constituent));
            // rs-missing is not among the reference substances, so comp-bad fails. It is logged
            // under its uuid without suffix and left out, and comp-good is the single composition
            // kept.
            Assert.StartsWith("Exception:\tComposition\tUUID: comp-bad", Assert.Single(_log));

            var unnamed = new ExtendedSubstance { Key = "sub-2/0", Name = "Unnamed" };
            // A null dossier and no reference substance are accepted. The entity id still carries
            // the IUCLID name, while the substance's own name stays empty.
            var plain = (await WSTypesToTransportableTypes.ExtendedSubstanceToTransportableSubstance(unnamed, null, _log.Add, Resolver(unnamed))).InputSubstance;
            Assert.Equal(("sub-2", IUCLIDIdType.Substance, "Unnamed", ""), (plain.IUCLIDEntityId.IUCLIDEntityId, plain.IUCLIDEntityId.Type, plain.IUCLIDEntityId.IUCLIDName, plain.Names.Name));
        }

        [Fact]
        public void TestMaterialGetsItsEntityAndTheResolvedComponents()
        {
            var substance = new ExtendedSubstance { Key = "sub-1/0", ReferenceSubstances = { { "rs-ethanol", TestRecords.Ethanol() } } };
            var testMaterial = new TestMaterial
            {
                Key = "tm-1/0",
                Name = "Ethanol 96 %",
                Composition = new TestMaterialComposition
                {
                    CompositionList = new List<TestMaterialComponent>
                    {
                        new TestMaterialComponent { Type = TestRecords.Phrase(1), ReferenceSubstance = "rs-ethanol/0" },
                        new TestMaterialComponent { Type = TestRecords.Phrase(3), ReferenceSubstance = "rs-ethanol/0" },
                        new TestMaterialComponent { ReferenceSubstance = "rs-ethanol/0" }
                    }
                }
            };

            // Unlike the substance conversion this call is synchronous. The test material's uuid
            // is passed without suffix, and dossier, substance and version are given explicitly.
            var packet = WSTypesToTransportableTypes.ToTransportableSubstance(testMaterial, "tm-1", "dos-1", "sub-1", "8.0.0", Resolver(substance));

            var entity = packet.InputSubstance.IUCLIDEntityId;
            Assert.Equal(("tm-1", IUCLIDIdType.TestMaterial, "dos-1", "Ethanol 96 %"), (entity.IUCLIDEntityId, entity.Type, entity.DossierId, entity.IUCLIDName));
            Assert.True(packet.InputSubstance.IsTestMaterial);
            // Component types follow each component's Type picklist in list order, and a component
            // with no Type gets None.
            Assert.Equal(new[] { Connectivity.ComponentType.Constituent, Connectivity.ComponentType.Additive, Connectivity.ComponentType.None },
                packet.InputSubstance.Composition.Components.Select(c => c.Type).ToArray());
            // Every component was resolved through Resolver, so each carries the dossier it set.
            Assert.All(packet.InputSubstance.Composition.Components, c => Assert.Equal("dos-1", ((InputSubstance)c.Record.Substance).IUCLIDEntityId.DossierId));
        }
    }
}
