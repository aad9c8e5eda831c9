// Stand-in for the IUCLID 6 REST API client (Toolbox.Server.Business.IUCLID6RestApiClient) and the
// IUCLID 6 server behind it. It answers from an IUCLID data set: one JSON file per server and port,
// "<server>_<port>.json", in the folder that DataFolder names (app setting "IUCLIDDataFolder").
// The data set holds the server's version, user and password, and its documents. No host or
// address is contacted.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6Tools;
using Toolbox.Server.Business.IUCLID6RestApiClient.Definitions;
using Toolbox.Server.Business.IUCLID6RestApiClient.Tools;

namespace Toolbox.Server.Business.IUCLID6RestApiClient
{
    public class Iuclid6RestApiClient
    {
        /// <summary>The folder of the data sets; tests set it in code.</summary>
        public static string DataFolder { get; set; } = ConfigurationManager.AppSettings["IUCLIDDataFolder"];

        private static readonly StringBuilder RequestLog = new StringBuilder();

        /// <summary>Every request made so far, one line each.</summary>
        public static string requestLogString
        {
            get { lock (RequestLog) return RequestLog.ToString(); }
        }

        private readonly IUCLIDDataSet _dataSet;

        public Iuclid6RestApiClient(string serverName, string port, string username, string password, int timeout)
        {
            if (!TryOpen(serverName, port, username, password, out _dataSet, out string error))
                throw new InvalidOperationException(error);
        }

        public static bool TestConnectionOptions(string serverName, string port, string username, SecureString password, out string error)
        {
            return TryOpen(serverName, port, username, new NetworkCredential("", password).Password, out _, out error);
        }

        private static bool TryOpen(string serverName, string port, string username, string password, out IUCLIDDataSet dataSet, out string error)
        {
            Log($"CONNECT {serverName}:{port} as {username}");
            dataSet = null;
            string file = Path.Combine(DataFolder ?? "", serverName + "_" + port + ".json");
            if (!File.Exists(file))
            {
                error = $"No IUCLID server answers at {serverName}:{port}.";
                return false;
            }
            IUCLIDDataSet read = JsonConvert.DeserializeObject<IUCLIDDataSet>(File.ReadAllText(file));
            if (read.Username != username || read.Password != (password ?? ""))
            {
                error = "The user name or password is not valid.";
                return false;
            }
            dataSet = read;
            error = null;
            return true;
        }

        private static void Log(string request)
        {
            lock (RequestLog)
                RequestLog.AppendLine(request);
        }

        private static T ByUUID<T>(IEnumerable<T> documents, string uuid, string kind) where T : DocumentListItem
        {
            Log($"GET {kind} {uuid}");
            return documents.FirstOrDefault(d => d.Key.KeyToUUID() == uuid) ?? throw new KeyNotFoundException($"No {kind} {uuid} on the server.");
        }

        private static IEnumerable<T> All<T>(IEnumerable<T> documents, string kind, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            Log($"LIST {kind}");
            return documents.ToList();
        }

        public IUCLIDVersion GetVersion()
        {
            Log("GET version");
            return new IUCLIDVersion { Version = _dataSet.Version };
        }

        public IEnumerable<DocumentListItem> GetAllReferenceSubstances(CancellationToken token) => All(_dataSet.ReferenceSubstances, "REFERENCE_SUBSTANCE", token);
        public IEnumerable<DocumentListItem> GetAllTestMaterials(CancellationToken token) => All(_dataSet.TestMaterials, "TEST_MATERIAL", token);
        public IEnumerable<DocumentListItem> GetAllSubstances(CancellationToken token) => All(_dataSet.Substances, "SUBSTANCE", token);
        public IEnumerable<Dossier> GetAllDossiers(CancellationToken token) => All(_dataSet.Dossiers, "DOSSIER", token);

        /// <summary>
        /// The data set holds one copy of each reference substance and test material, so the
        /// dossier makes no difference to these two.
        /// </summary>
        public ReferenceSubstance GetReferenceSubstanceByGuid(string uuid, string dossierUuid) => ByUUID(_dataSet.ReferenceSubstances, uuid, "REFERENCE_SUBSTANCE");

        public TestMaterial GetTestMaterialByGuid(string uuid, string dossierUuid) => ByUUID(_dataSet.TestMaterials, uuid, "TEST_MATERIAL");

        /// <summary>
        /// The substance, or for a dossier the snapshot of its substance, with at most count of
        /// its endpoint study records from the 1-based startIndex; count 0 gives the structure
        /// only. TotalEndpoints always counts them all. A dossier's snapshot holds only what the
        /// dossier holds, so applyDossierFilter changes nothing further.
        /// </summary>
        public ExtendedSubstance GetSubstanceByGuidTedra(string substanceUuid, string dossierUuid, bool applyDossierFilter, bool includeEndpoints,
            bool includeReferenceSubstances, bool includeTestMaterials, int startIndex, int count)
        {
            ExtendedSubstance source = dossierUuid != null
                ? ByUUID(_dataSet.Dossiers, dossierUuid, "DOSSIER").Snapshot
                : ByUUID(_dataSet.Substances, substanceUuid, "SUBSTANCE");
            Log($"GET records {startIndex}+{count}");
            ExtendedSubstance result = JsonConvert.DeserializeObject<ExtendedSubstance>(JsonConvert.SerializeObject(source));
            result.TotalEndpoints = source.Endpoints.Count;
            result.Endpoints = includeEndpoints && count > 0 ? result.Endpoints.Skip(startIndex - 1).Take(count).ToList() : new List<TedraEndpoint>();
            if (!includeReferenceSubstances)
                result.ReferenceSubstances = new Dictionary<string, TedraReferenceSubstance>();
            if (!includeTestMaterials)
                result.TestMaterials = new Dictionary<string, TestMaterial>();
            return result;
        }
    }

    /// <summary>What one IUCLID server holds.</summary>
    public class IUCLIDDataSet
    {
        public string Version { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public List<ReferenceSubstance> ReferenceSubstances { get; set; } = new List<ReferenceSubstance>();
        public List<TestMaterial> TestMaterials { get; set; } = new List<TestMaterial>();
        public List<ExtendedSubstance> Substances { get; set; } = new List<ExtendedSubstance>();
        public List<Dossier> Dossiers { get; set; } = new List<Dossier>();
    }
}

namespace Toolbox.Server.Business.IUCLID6RestApiClient.Tools
{
    public static class RestAPIClientTools
    {
        /// <summary>The UUID of a document key: the part before the first '/'.</summary>
        public static string KeyToUUID(this string key)
        {
            return key?.Split('/')[0];
        }
    }
}

namespace Toolbox.Server.Business.IUCLID6RestApiClient.Definitions
{
    public class IUCLIDVersion
    {
        public string Version { get; set; }
    }

    /// <summary>A document as the server lists it: its key ("uuid/snapshot") and dates.</summary>
    public class DocumentListItem
    {
        public string Key { get; set; }
        public string CreatedOn { get; set; }
        public string ModifiedOn { get; set; }
    }

    public class DocumentReference
    {
        public string Key { get; set; }
    }

    public class Dossier : DocumentListItem
    {
        public DocumentReference SubjectRepresentation { get; set; }
        /// <summary>The dossier's copy of its substance, with what the dossier holds.</summary>
        public ExtendedSubstance Snapshot { get; set; }
    }

    public class ReferenceSubstance : DocumentListItem
    {
        public string Name { get; set; }
        public string ReferenceSubstanceName { get; set; }
        public string IupacName { get; set; }
        public ReferenceSubstanceInventory Inventory { get; set; }
        public MolecularStructuralInfo MolecularStructuralInfo { get; set; }
        public ReferenceSubstanceSynonyms Synonyms { get; set; }
    }

    public class ReferenceSubstanceInventory
    {
        public string CasNumber { get; set; }
        /// <summary>Entries "number@inventory", e.g. "200-001-8@EC".</summary>
        public List<string> InventoryEntry { get; set; }
    }

    public class MolecularStructuralInfo
    {
        public string SmilesNotation { get; set; }
    }

    public class ReferenceSubstanceSynonyms
    {
        public List<ReferenceSubstanceSynonym> Synonyms { get; set; }
    }

    public class ReferenceSubstanceSynonym
    {
        public string Name { get; set; }
    }

    /// <summary>A reference substance as a substance or dossier carries it.</summary>
    public class TedraReferenceSubstance
    {
        public string Key { get; set; }
        public string ChemicalName { get; set; }
        public string CasNumber { get; set; }
        public string Smiles { get; set; }
        public string IupacName { get; set; }
        public List<TedraSynonym> Synonyms { get; set; }
        /// <summary>Inventory number by inventory name, e.g. "EC" -> "200-001-8".</summary>
        public Dictionary<string, string> InventoryList { get; set; }
    }

    public class TedraSynonym
    {
        public string Identifier { get; set; }
        public string Identity { get; set; }
    }

    public class TestMaterial : DocumentListItem
    {
        public string Name { get; set; }
        public TestMaterialComposition Composition { get; set; }
    }

    public class TestMaterialComposition
    {
        public List<TestMaterialComponent> CompositionList { get; set; }
    }

    public class TestMaterialComponent
    {
        /// <summary>Picklist PG6-60016: constituent, impurity or additive.</summary>
        public I6Picklist Type { get; set; }
        public string ReferenceSubstance { get; set; }
    }

    public enum ComponentType
    {
        Constituent,
        Impurity,
        Additive
    }

    public class TedraComposition
    {
        public I6Range DegreeOfPurity { get; set; }
        public List<SubstanceCompostionComponent> Components { get; set; }
    }

    public class SubstanceCompostionComponent
    {
        public string ReferenceSubstanceUuid { get; set; }
        public ComponentType ComponentType { get; set; }
        public I6Range Concentration { get; set; }
        public I6Range ProportionTypical { get; set; }
    }

    /// <summary>A composition document read on its own.</summary>
    public class SubstanceComposition
    {
        public string Key { get; set; }
        public SubstanceCompositionPurity DegreeOfPurity { get; set; }
        public SubstanceCompositionAdditives Additives { get; set; }
        public SubstanceCompositionImpurities Impurities { get; set; }
        public SubstanceCompositionConstituents Constituents { get; set; }
    }

    public class SubstanceCompositionPurity
    {
        public I6Range Purity { get; set; }
    }

    public class SubstanceCompositionAdditives
    {
        public List<Additive> Additives { get; set; }
    }

    public class SubstanceCompositionImpurities
    {
        public List<Impurity> Impurities { get; set; }
    }

    /// <summary>Constituents are listed with the same record as additives.</summary>
    public class SubstanceCompositionConstituents
    {
        public List<Additive> Constituents { get; set; }
    }

    public class Additive
    {
        public string ReferenceSubstance { get; set; }
    }

    public class Impurity
    {
        public string ReferenceSubstance { get; set; }
    }

    public class Literature
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A substance with what it refers to: compositions, reference substances, test materials and
    /// literature by UUID, and its endpoint study records.
    /// </summary>
    public class ExtendedSubstance : DocumentListItem
    {
        public string Name { get; set; }
        public string ReferenceSubstanceUuid { get; set; }
        public Dictionary<string, TedraComposition> Compositions { get; set; } = new Dictionary<string, TedraComposition>();
        public Dictionary<string, TedraReferenceSubstance> ReferenceSubstances { get; set; } = new Dictionary<string, TedraReferenceSubstance>();
        public Dictionary<string, TestMaterial> TestMaterials { get; set; } = new Dictionary<string, TestMaterial>();
        public Dictionary<string, Literature> Literature { get; set; } = new Dictionary<string, Literature>();
        public List<TedraEndpoint> Endpoints { get; set; } = new List<TedraEndpoint>();
        public int TotalEndpoints { get; set; }
    }

    /// <summary>
    /// An endpoint study record: its section (e.g. "ENDPOINT_STUDY_RECORD.Viscosity"), its
    /// document, and the keys of its literature reference and test material.
    /// </summary>
    public class TedraEndpoint
    {
        public string Key { get; set; }
        public string Section { get; set; }
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public EndpointStudyDocument Document { get; set; }
        public string ReferenceKey { get; set; }
        public string TestMaterialUuid { get; set; }
    }

    public class EndpointStudyDocument
    {
        public AdministrativeData AdministrativeData { get; set; }
    }

    public class AdministrativeData
    {
        public I6Picklist Reliability { get; set; }
        public I6Picklist PurposeFlag { get; set; }
        public I6Picklist StudyResultType { get; set; }
    }

    public class ViscosityDocument : EndpointStudyDocument
    {
        public ViscosityResults ResultsAndDiscussion { get; set; }
    }

    public class ViscosityResults
    {
        public List<ViscosityEntry> Viscosity { get; set; }
    }

    public class ViscosityEntry
    {
        public I6RangeWithValue Value { get; set; }
        public double? Temperature { get; set; }
    }

    public class BiodegradationInWaterScreeningTestsDocument : EndpointStudyDocument
    {
        public BiodegradationResults ResultsAndDiscussion { get; set; }
    }

    public class BiodegradationResults
    {
        public List<DegradationEntry> Degradation { get; set; }
    }

    public class DegradationEntry
    {
        public I6RangeWithValue Value { get; set; }
        public string SamplingTime { get; set; }
    }
}
