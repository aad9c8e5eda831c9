// Stand-in for the Toolbox server behind IToolboxClientService.Client: databases and inventories
// kept in memory, and the IUCLID import session (start, incremental check, packets, commit) that
// writes into them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RENDALOR.Toolbox.CS.Declarations;
using RENDALOR.Toolbox.CS.Declarations.Session.SessionAPIParameters.IUCLIDImport;
using RENDALOR.Toolbox.CS.Declarations.ToolboxObjectsMetadata;
using Toolbox.General.IUCLID;
using Toolbox.General.IUCLID.Id;
using Toolbox.General.Objects;

namespace ToolboxHost
{
    public class ToolboxServer : IToolboxServerClient
    {
        public const string SourceServerLabel = "Source IUCLID Server";
        public const string DataFilterLabel = "IUCLID Data filter (encoded)";

        private class Database
        {
            public DatabaseToolboxObjectInfo Info;
            public bool IsInventory;
            public bool CanBeDeleted;
            /// <summary>Modification date of each imported IUCLID object; null before the first import.</summary>
            public Dictionary<string, DateTime> ObjectDates;
            public DateTime LastImportUTC;
            public readonly Dictionary<string, (IUCLIDImportSubstance Substance, List<IUCLIDImportEndpointStudyRecord> Records)> Substances =
                new Dictionary<string, (IUCLIDImportSubstance, List<IUCLIDImportEndpointStudyRecord>)>();
        }

        private class Session
        {
            public string DatabaseName;
            public string SourceServer;
            public string DataFilter;
            public bool AsInventory;
            public List<IUCLIDmodified> Objects;
            public DateTime CurrentUTC;
            public readonly List<(IUCLIDImportSubstance Substance, List<IUCLIDImportEndpointStudyRecord> Records)> Buffer =
                new List<(IUCLIDImportSubstance, List<IUCLIDImportEndpointStudyRecord>)>();
        }

        private readonly object _lock = new object();
        private readonly List<Database> _databases = new List<Database>();
        private readonly Dictionary<Guid, Session> _sessions = new Dictionary<Guid, Session>();

        private static string ObjectKey(IIUCLIDId id) => id.Type + ":" + id.IUCLIDEntityId;

        private Database Find(string name) => _databases.FirstOrDefault(db => db.Info.Name == name);

        /// <summary>Adds a database or inventory that was not made by an import, e.g. one the Toolbox ships.</summary>
        public void AddDatabase(string name, bool isInventory, bool canBeDeleted, params AdditionalInfoItem[] additionalInfo)
        {
            lock (_lock)
            {
                Database db = new Database { Info = new DatabaseToolboxObjectInfo(name), IsInventory = isInventory, CanBeDeleted = canBeDeleted };
                db.Info.ObjectAbout.AdditionalInfo.AddRange(additionalInfo);
                _databases.Add(db);
            }
        }

        public DatabaseToolboxObjectInfo DatabaseInfo(string name)
        {
            lock (_lock)
                return Find(name)?.Info;
        }

        public IEnumerable<ToolboxObjectCaption> Databases => Captions(false);
        public IEnumerable<ToolboxObjectCaption> Inventories => Captions(true);

        private List<ToolboxObjectCaption> Captions(bool inventories)
        {
            lock (_lock)
                return _databases.Where(db => db.IsInventory == inventories).Select(db => new ToolboxObjectCaption(db.Info.Name, db.CanBeDeleted)).ToList();
        }

        public Task<IUCLIDImportStartSessionResult> StartIUCLIDImportAsync(string inventoryName, string sourceServer, string dataFilter, bool asInventory, List<IUCLIDmodified> objects)
        {
            Guid guid = Guid.NewGuid();
            lock (_lock)
                _sessions[guid] = new Session { DatabaseName = inventoryName, SourceServer = sourceServer, DataFilter = dataFilter, AsInventory = asInventory, Objects = objects };
            return Task.FromResult(new IUCLIDImportStartSessionResult { ImportSessionGuid = guid });
        }

        /// <summary>
        /// Everything, for a database not imported before; else the objects it does not hold and
        /// those whose modification date differs from the one of its last import.
        /// </summary>
        public Task<IUCLIDIncrementaImportResult> IUCLIDImportIncrementalUpdateCheckAsync(Guid importSessionGuid, List<IUCLIDmodified> objects, DateTime currentUTC)
        {
            lock (_lock)
            {
                Session session = _sessions[importSessionGuid];
                session.CurrentUTC = currentUTC;
                Dictionary<string, DateTime> dates = Find(session.DatabaseName)?.ObjectDates;
                IUCLIDIncrementaImportResult result = new IUCLIDIncrementaImportResult { ImportAll = dates == null };
                if (dates != null)
                    result.ToImportIDs = objects.Where(x => !dates.TryGetValue(ObjectKey(x), out DateTime modified) || modified != x.ModifiedOn).Cast<IUCLIDIdImp>().ToList();
                return Task.FromResult(result);
            }
        }

        public Task<IUCLIDImportPacketResult> IUCLIDImportPacketAsync(Guid importSessionGuid, IUCLIDImportSubstance substance, List<IUCLIDImportEndpointStudyRecord> records)
        {
            lock (_lock)
            {
                Session session = _sessions[importSessionGuid];
                session.Buffer.Add((substance, records));
                return Task.FromResult(new IUCLIDImportPacketResult { WrittenToDatabase = session.Buffer.Count });
            }
        }

        /// <summary>
        /// Writes the buffered packets (a substance imported again replaces its earlier version)
        /// and records the source, the data filter and the dates of the listed objects.
        /// </summary>
        public Task<IUCLIDImportCommitSessionResult> CommitIUCLIDImportSessionAsync(Guid importSessionGuid)
        {
            lock (_lock)
            {
                Session session = _sessions[importSessionGuid];
                _sessions.Remove(importSessionGuid);
                Database db = Find(session.DatabaseName);
                if (db == null)
                {
                    db = new Database { Info = new DatabaseToolboxObjectInfo(session.DatabaseName), IsInventory = session.AsInventory, CanBeDeleted = true };
                    _databases.Add(db);
                }

                foreach (var packet in session.Buffer)
                    db.Substances[ObjectKey(packet.Substance.EntityId) + ":" + packet.Substance.EntityId.DossierId] = packet;

                List<AdditionalInfoItem> info = db.Info.ObjectAbout.AdditionalInfo;
                info.RemoveAll(x => x.Label == SourceServerLabel || x.Label == DataFilterLabel);
                info.Add(new AdditionalInfoItem(SourceServerLabel, session.SourceServer));
                info.Add(new AdditionalInfoItem(DataFilterLabel, session.DataFilter));
                db.ObjectDates = db.ObjectDates ?? new Dictionary<string, DateTime>();
                foreach (IUCLIDmodified listed in session.Objects)
                    db.ObjectDates[ObjectKey(listed)] = listed.ModifiedOn;
                db.LastImportUTC = session.CurrentUTC;

                IUCLIDImportCommitSessionResult result = new IUCLIDImportCommitSessionResult();
                result.Log.Add($"{session.Buffer.Count} substance(s) with {session.Buffer.Sum(x => x.Records.Count)} data point(s) written to {session.DatabaseName} (objects listed at {db.LastImportUTC:u}).");
                result.Log.Add($"{session.DatabaseName} holds {db.Substances.Count} substance(s) with {db.Substances.Values.Sum(x => x.Records.Count)} data point(s).");
                return Task.FromResult(result);
            }
        }
    }
}
