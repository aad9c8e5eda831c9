/*
 * Builds the documents and data points the tests share. Unit asks the StructureMap container for
 * the unit family group, so any test using it needs that container set up. The IUCLID keys carry
 * the "/0" suffix that the conversion strips.
 */
using System.Collections.Generic;
using RENDALOR.StructureMap2;
using RENDALOR.Toolbox.CS.Declarations.Session.SessionAPIParameters.IUCLIDImport;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6Tools;
using RENDALOR.UoM.Interfaces;
using Toolbox.General.Data;
using Toolbox.General.EndpointTree;
using Toolbox.General.Metadata;
using Toolbox.Server.Business.IUCLID6RestApiClient.Definitions;

namespace IUCLIDImportWizard.Tests
{
    /// <summary>Builds the IUCLID documents and data points the tests start from.</summary>
    internal static class TestRecords
    {
        public static IUnitInfo Unit(string name) => StructureMapContainer.Container.GetInstance<IFamilyGroup>().Unit(name);

        /// <summary>
        /// A picklist with only its code; the converter turns the code into phrase text.
        /// </summary>
        public static I6Picklist Phrase(int code) => new I6Picklist { Code = code.ToString() };

        /// <summary>A data point with text metadata and, when given, a numeric "Temperature" in °C.</summary>
        public static IUCLIDImportEndpointStudyRecord DataPoint(double? temperature, params (string Label, string Text)[] texts)
        {
            // Every point is 1.0 mPa s under the same viscosity path, so the filter tests vary
            // only the metadata.
            var metadata = new DataPointMetadata(new RigidPath(new[] { "Physical Chemical Properties", "Viscosity" }));
            foreach (var text in texts)
                metadata.DescriptionObject.AddStringMetaData(new MetaDText(text.Label, text.Text));
            if (temperature != null)
                metadata.DescriptionObject.AddValueMetaData(new MetaDValue("Temperature", temperature, Unit("°C")));
            return new IUCLIDImportEndpointStudyRecord(new ToolboxData(1.0, DataQualifier.eq, Unit("mPa s")), metadata);
        }

        public static TedraReferenceSubstance Ethanol() => new TedraReferenceSubstance
        {
            Key = "rs-ethanol/0",
            ChemicalName = "ethanol",
            CasNumber = "64-17-5",
            Smiles = " CCO ",
            Synonyms = new List<TedraSynonym> { new TedraSynonym { Identifier = "", Identity = "ethyl alcohol" }, new TedraSynonym { Identifier = "", Identity = "Unnamed" } },
            InventoryList = new Dictionary<string, string> { { "EC", "200-578-6" }, { "TSCA", "listed" } }
        };

        /// <summary>
        /// Every component gets this concentration, "&gt;=" 95 to "&lt;=" 99.5 with typical 96, so
        /// components differ only in reference substance and type.
        /// </summary>
        public static SubstanceCompostionComponent Component(string referenceSubstanceKey, ComponentType type) => new SubstanceCompostionComponent
        {
            ReferenceSubstanceUuid = referenceSubstanceKey,
            ComponentType = type,
            Concentration = new I6Range { LowerQualifier = ">=", LowerValue = 95, UpperQualifier = "<=", UpperValue = 99.5, Unit = Phrase(2) },
            ProportionTypical = new I6Range { LowerValue = 96, Unit = Phrase(2) }
        };
    }
}
