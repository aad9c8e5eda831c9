/*
 * Checks how WSTypesToTransportableTypes.ToTransportable turns endpoint study records into Toolbox
 * data points. Every test converts through Convert, which fixes the source server and dossier,
 * supplies the literature and test material lookups, and collects the converter's messages in
 * _log. xUnit makes a new instance for each test, so _log starts empty every time.
 */
using System.Collections.Generic;
using System.Linq;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6Tools;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools;
using Toolbox.General.Data;
using Toolbox.General.Substance;
using Toolbox.Server.Business.IUCLID6RestApiClient.Definitions;
using Xunit;

namespace IUCLIDImportWizard.Tests
{
    /// <summary>An endpoint study record becomes Toolbox data points, as the window converts it.</summary>
    public class EndpointRecordTests
    {
        /// <summary>
        /// Every message the converter reports; an empty log means the record converted without
        /// problems.
        /// </summary>
        private readonly List<string> _log = new List<string>();
        private readonly InputSubstance _testMaterial = new InputSubstance(0, "test material", "");

        private List<RENDALOR.Toolbox.CS.Declarations.Session.SessionAPIParameters.IUCLIDImport.IUCLIDImportEndpointStudyRecord> Convert(TedraEndpoint record)
        {
            // Literature is looked up by the reference key as given, so "lit-1/0" becomes "Report
            // lit-1/0". The test material resolver answers only "tm-1", so getting _testMaterial
            // back proves the converter strips the "/0" suffix from TestMaterialUuid before
            // resolving.
            return WSTypesToTransportableTypes.ToTransportable(record, "localhost:8080", key => new Literature { Name = "Report " + key }, "dos-1", _log.Add,
                uuid => uuid == "tm-1" ? _testMaterial : null).ToList();
        }

        [Fact]
        public void RepeatedBlockGivesOnePointPerEntryWithItsMetadataAndUnit()
        {
            var record = new TedraEndpoint
            {
                Key = "rec-1/0",
                Section = "ENDPOINT_STUDY_RECORD.Viscosity",
                ReferenceKey = "lit-1/0",
                TestMaterialUuid = "tm-1/0",
                Document = new ViscosityDocument
                {
                    AdministrativeData = new AdministrativeData { Reliability = TestRecords.Phrase(18), StudyResultType = new I6Picklist { Code = "1342", Other = "read-across from a report" } },
                    ResultsAndDiscussion = new ViscosityResults
                    {
                        Viscosity = new List<ViscosityEntry>
                        {
                            new ViscosityEntry { Value = new I6RangeWithValue { Value = 1.2, Unit = TestRecords.Phrase(13) }, Temperature = 20 },
                            new ViscosityEntry { Value = new I6RangeWithValue { Unit = TestRecords.Phrase(13) }, Temperature = 30 },
                            new ViscosityEntry { Value = new I6RangeWithValue { LowerQualifier = ">", LowerValue = 5, Unit = TestRecords.Phrase(14) }, Temperature = 50.5 }
                        }
                    }
                }
            };

            var points = Convert(record);

            Assert.Empty(_log);
            // Each tuple is value, qualifier, unit text and temperature as text metadata, e.g.
            // 50.5 becomes "50.5".
            Assert.Equal(new[] { (1.2, DataQualifier.eq, "mPa s", "20"), (5.0, DataQualifier.gt, "Pa s", "50.5") },
                points.Select(p => (p.Value.Value.Value, p.Value.Qualifier, p.Value.Unit.Unit, p.Metadata.Description.StringDescription["Temperature (°C)"].Value)));
            var first = points[0];
            Assert.Equal("2 (reliable with restrictions)", first.Metadata.Description.StringDescription["Reliability"].Value);
            // The picklist's Other text, not its code, is what the metadata shows.
            Assert.Equal("read-across from a report", first.Metadata.Description.StringDescription["Study result type"].Value);
            // A field the record leaves empty adds no metadata key at all, not an empty one.
            Assert.False(first.Metadata.Description.StringDescription.ContainsKey("Purpose flag"));
            // The record key loses its "/0" suffix in EndpointStudyId.
            Assert.Equal(("rec-1", "localhost:8080", "Report lit-1/0"), (first.EndpointStudyId, first.SourceServer, first.Reference));
            Assert.Same(_testMaterial, first.TestMaterial);
            Assert.Equal(new[] { "Physical Chemical Properties", "Viscosity" }, first.Metadata.RigidPath);
        }

        [Fact]
        public void RecordWithoutTemplateOrThatFailsIsLoggedAndGivesNoPoint()
        {
            // A section with no known template gives no point; the message names the key without
            // suffix and the section.
            Assert.Empty(Convert(new TedraEndpoint { Key = "rec-2/0", Section = "ENDPOINT_STUDY_RECORD.Unknown", Document = new EndpointStudyDocument() }));
            // A record with no Document fails during conversion; the failure is logged rather than
            // thrown, and no point comes out.
            Assert.Empty(Convert(new TedraEndpoint { Key = "rec-3/0", Section = "ENDPOINT_STUDY_RECORD.Viscosity" }));

            Assert.Equal(2, _log.Count);
            Assert.Contains("rec-2", _log[0]);
            Assert.Contains("ENDPOINT_STUDY_RECORD.Unknown", _log[0]);
            // Messages are logged in call order, so the failure from rec-3 is second.
            Assert.StartsWith("Exception:\tEndpointStudyRecord\tUUID: rec-3", _log[1]);
        }

        [Fact]
        public void BiodegradationPercentWithoutUnitGetsTheBiodegradationUnitAndOthersKeepTheirs()
        {
            var record = new TedraEndpoint
            {
                Key = "rec-4/0",
                Section = "ENDPOINT_STUDY_RECORD.BiodegradationInWaterScreeningTests",
                Document = new BiodegradationInWaterScreeningTestsDocument
                {
                    ResultsAndDiscussion = new BiodegradationResults
                    {
                        Degradation = new List<DegradationEntry>
                        {
                            new DegradationEntry { Value = new I6RangeWithValue { Value = 60 }, SamplingTime = "28 d" },
                            new DegradationEntry { Value = new I6RangeWithValue { Value = 0.5, Unit = TestRecords.Phrase(4) } },
                            new DegradationEntry { Value = new I6RangeWithValue { LowerQualifier = ">", LowerValue = 70 } }
                        }
                    }
                }
            };

            var points = Convert(record);

            Assert.Empty(_log);
            // The plain value with no unit gets "%" in the Biodegradability (%) family. The entry
            // with its own unit keeps it. The lower-bounded entry without a unit gets "%" in the
            // plain Percentage family.
            Assert.Equal(new[] { ("%", "Biodegradability (%)"), ("% (v/v)", "Percentage"), ("%", "Percentage") }, points.Select(p => (p.Value.Unit.Unit, p.Value.Unit.Family.Name)));
            // Sampling time is kept as text metadata on the point.
            Assert.Equal("28 d", points[0].Metadata.Description.StringDescription["Sampling time"].Value);
            Assert.Equal("% Degradation", points[0].Metadata.RigidPath.Last());
        }
    }
}
