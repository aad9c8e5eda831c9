// Stand-in for the RENDALOR.Toolbox.CS.Declarations library: the Toolbox server's client interface,
// its object descriptions and import session messages, and the IUCLID 6 template and mapping
// records, as plain types.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Toolbox.General.Data;
using Toolbox.General.IUCLID;
using Toolbox.General.IUCLID.Id;
using Toolbox.General.Metadata;
using Toolbox.General.Objects;
using Toolbox.General.Substance;
using Toolbox.General.Substance.Connectivity;
using RENDALOR.Toolbox.CS.Declarations.Session.SessionAPIParameters.IUCLIDImport;

namespace RENDALOR.Toolbox.CS.Declarations
{
    /// <summary>A database or inventory as the server lists it.</summary>
    public class ToolboxObjectCaption
    {
        public ToolboxObjectCaption(string caption, bool canBeDeleted)
        {
            Caption = caption;
            CanBeDeleted = canBeDeleted;
        }

        public string Caption { get; }
        public bool CanBeDeleted { get; }
    }

    /// <summary>
    /// The Toolbox server as the client reaches it: its databases and inventories, and the IUCLID
    /// import session (start, incremental check, packets, commit).
    /// </summary>
    public interface IToolboxServerClient
    {
        IEnumerable<ToolboxObjectCaption> Databases { get; }
        IEnumerable<ToolboxObjectCaption> Inventories { get; }

        Task<IUCLIDImportStartSessionResult> StartIUCLIDImportAsync(string inventoryName, string sourceServer, string dataFilter, bool asInventory, List<IUCLIDmodified> objects);
        Task<IUCLIDIncrementaImportResult> IUCLIDImportIncrementalUpdateCheckAsync(Guid importSessionGuid, List<IUCLIDmodified> objects, DateTime currentUTC);
        Task<IUCLIDImportPacketResult> IUCLIDImportPacketAsync(Guid importSessionGuid, IUCLIDImportSubstance substance, List<IUCLIDImportEndpointStudyRecord> records);
        Task<IUCLIDImportCommitSessionResult> CommitIUCLIDImportSessionAsync(Guid importSessionGuid);
    }
}

namespace RENDALOR.Toolbox.CS.Declarations.ToolboxObjectsMetadata
{
    public class ToolboxObjectInfo
    {
        public ToolboxObjectInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public ObjectAbout ObjectAbout { get; } = new ObjectAbout();
    }

    public class DatabaseToolboxObjectInfo : ToolboxObjectInfo
    {
        public DatabaseToolboxObjectInfo(string name) : base(name)
        {
        }
    }
}

namespace RENDALOR.Toolbox.CS.Declarations.Session.SessionAPIParameters.IUCLIDImport
{
    public class IUCLIDImportStartSessionResult
    {
        public Guid ImportSessionGuid { get; set; }
    }

    public class IUCLIDIncrementaImportResult
    {
        /// <summary>True when nothing was imported into the database before: every object goes in.</summary>
        public bool ImportAll { get; set; }
        public List<IUCLIDIdImp> ToImportIDs { get; set; } = new List<IUCLIDIdImp>();
    }

    public class IUCLIDImportPacketResult
    {
        /// <summary>How many packets wait in the session's write buffer.</summary>
        public int WrittenToDatabase { get; set; }
    }

    public class IUCLIDImportCommitSessionResult
    {
        public List<string> Log { get; set; } = new List<string>();
    }

    /// <summary>One imported substance: its structure, its compositions and its IUCLID entity.</summary>
    public class IUCLIDImportSubstance
    {
        public IUCLIDImportSubstance(InputSubstance inputSubstance, List<Composition<AbstractSubstance<string, string>, string>> compositions, IIUCLIDEntityId entityId)
        {
            InputSubstance = inputSubstance;
            Compositions = compositions;
            EntityId = entityId;
        }

        public InputSubstance InputSubstance { get; }
        public List<Composition<AbstractSubstance<string, string>, string>> Compositions { get; }
        public IIUCLIDEntityId EntityId { get; }
    }

    /// <summary>One data point of an endpoint study record, with its metadata and origin.</summary>
    public class IUCLIDImportEndpointStudyRecord
    {
        public IUCLIDImportEndpointStudyRecord(ToolboxData value, DataPointMetadata metadata)
        {
            Value = value;
            Metadata = metadata;
        }

        /// <summary>The same data point with another value; origin and test material are kept.</summary>
        public IUCLIDImportEndpointStudyRecord(ToolboxData value, DataPointMetadata metadata, IUCLIDImportEndpointStudyRecord source) : this(value, metadata)
        {
            EndpointStudyId = source.EndpointStudyId;
            SourceServer = source.SourceServer;
            Reference = source.Reference;
            TestMaterial = source.TestMaterial;
        }

        public ToolboxData Value { get; }
        public DataPointMetadata Metadata { get; }
        public string EndpointStudyId { get; set; }
        public string SourceServer { get; set; }
        public string Reference { get; set; }
        public InputSubstance TestMaterial { get; set; }
    }
}

namespace RENDALOR.Toolbox.CS.Declarations.IUCLID6
{
    /// <summary>
    /// How one field of an IUCLID document maps: its label, its dotted path in the document
    /// ("entry" steps into each element of a list), its picklist and the endpoint level it adds.
    /// </summary>
    public class IUCLID6FieldMappingRecord
    {
        public string FieldLabel { get; set; }
        public string DocumentPath { get; set; }
        public string Picklist { get; set; }
        public string ExpandEndpointPath { get; set; }
    }

    public class IUCLID6MappingVariant
    {
        public List<IUCLID6FieldMappingRecord> Fields { get; set; } = new List<IUCLID6FieldMappingRecord>();
    }

    /// <summary>The mapping of one IUCLID document section into the Toolbox endpoint tree.</summary>
    public class IUCLID6Template
    {
        public List<string> EndpointPath { get; set; } = new List<string>();
        public bool AddUnitToBiodeg { get; set; }
        public List<IUCLID6MappingVariant> MappingVariants { get; set; } = new List<IUCLID6MappingVariant>();
    }

    public class IUCLID6UnrecognizedUnitReplacement
    {
        public string NewUnit { get; set; }
        public string Metadata { get; set; }
        public string NewUnitComment { get; set; }
    }
}
