// Stand-in for the Toolbox.General library: the Toolbox's own data types (substances,
// compositions, IUCLID ids, data values, metadata, endpoint paths, object descriptions) as plain
// classes with the members the wizard uses.
using System;
using System.Collections.Generic;
using System.Linq;
using RENDALOR.UoM.Interfaces;
using Toolbox.General.IUCLID;
using Toolbox.General.IUCLID.Id;
using Toolbox.General.Substance.Connectivity;
using Toolbox.General.Substance.Id;

namespace Toolbox.General
{
    public static class ToolboxConsts
    {
        /// <summary>Name of the integer id that holds an EC number.</summary>
        public const string ChemIdEc = "EC";
    }
}

namespace Toolbox.General.IUCLID
{
    public enum IUCLIDIdType
    {
        Substance,
        ReferenceSubstance,
        TestMaterial,
        Dossier,
        Composition
    }

    /// <summary>
    /// An IUCLID object listed by the server, with its dates.
    /// </summary>
    public class IUCLIDmodified : IUCLIDIdImp
    {
        public IUCLIDmodified(string uuid, DateTime modifiedOn, DateTime createdOn, IUCLIDIdType type) : base(uuid, type)
        {
            ModifiedOn = modifiedOn;
            CreatedOn = createdOn;
        }

        public DateTime ModifiedOn { get; }
        public DateTime CreatedOn { get; }
    }

    public class IUCLIDmodifiedDossier : IUCLIDmodified
    {
        public IUCLIDmodifiedDossier(string uuid, DateTime modifiedOn, DateTime createdOn, IUCLIDIdType type, string substanceUUID) : base(uuid, modifiedOn, createdOn, type)
        {
            SubstanceUUID = substanceUUID;
        }

        public string SubstanceUUID { get; }
    }
}

namespace Toolbox.General.IUCLID.Id
{
    public interface IIUCLIDId
    {
        string IUCLIDEntityId { get; }
        IUCLIDIdType Type { get; }
    }

    public interface IIUCLIDEntityId : IIUCLIDId
    {
        string DossierId { get; }
        string IUCLIDName { get; }
    }

    public class IUCLIDIdImp : IIUCLIDId
    {
        public IUCLIDIdImp(string uuid, IUCLIDIdType type)
        {
            IUCLIDEntityId = uuid;
            Type = type;
        }

        public string IUCLIDEntityId { get; }
        public IUCLIDIdType Type { get; }
    }

    /// <summary>
    /// An id with the ids above it (e.g. the dossier and the substance of a reference substance).
    /// </summary>
    public class IUCLIDIdPathImp : IUCLIDIdImp
    {
        public IUCLIDIdPathImp(string uuid, IUCLIDIdType type) : base(uuid, type)
        {
        }

        public List<IIUCLIDId> PathEdit { get; set; } = new List<IIUCLIDId>();
    }

    /// <summary>
    /// The IUCLID object an imported entity stands for.
    /// </summary>
    public class IUCLIDEntityId : IIUCLIDEntityId
    {
        private readonly string _uuid;

        public IUCLIDEntityId(string uuid, IUCLIDIdType type, string dossierId, string name)
        {
            _uuid = uuid;
            Type = type;
            DossierId = dossierId;
            IUCLIDName = name;
        }

        string IIUCLIDId.IUCLIDEntityId => _uuid;
        public IUCLIDIdType Type { get; }
        public string DossierId { get; }
        public string IUCLIDName { get; }
    }
}

namespace Toolbox.General.Substance
{
    public abstract class AbstractSubstance<TName, TId>
    {
    }

    public class SubstanceNames
    {
        public string Name { get; set; }
        public string IupacName { get; set; }
        public List<string> Synonyms { get; } = new List<string>();

        public void AddSynonims(IEnumerable<string> synonyms)
        {
            Synonyms.AddRange(synonyms);
        }
    }

    public class BaseSubstance : AbstractSubstance<string, string>
    {
        public SubstanceNames Names { get; } = new SubstanceNames();
        public IDCollection Ids { get; protected set; } = new IDCollection();
        public List<IUCLIDIdPathImp> IUCLIDIds { get; } = new List<IUCLIDIdPathImp>();

        public void AddIntId(string name, long? value)
        {
            Ids.IntIds[name] = value;
        }

        public void AddStringId(string name, string value)
        {
            Ids.StringIds[name] = value;
        }

        public void AddIUCLIDId(IUCLIDIdPathImp id)
        {
            IUCLIDIds.Add(id);
        }
    }

    /// <summary>
    /// A substance as it is handed to the Toolbox server: a structure (CAS, name, SMILES) or a
    /// composition, and the IUCLID entity it comes from.
    /// </summary>
    public class InputSubstance : BaseSubstance
    {
        public InputSubstance(long casNumber, string name, string smiles)
        {
            CasNumber = casNumber;
            Names.Name = name;
            Smiles = smiles;
        }

        public InputSubstance(string name, Composition<AbstractSubstance<string, string>, string> composition, IDCollection ids)
        {
            Names.Name = name;
            Composition = composition;
            Ids = ids;
        }

        public long CasNumber { get; }
        public string Smiles { get; }
        public Composition<AbstractSubstance<string, string>, string> Composition { get; }
        public bool IsTestMaterial { get; set; }
        public IIUCLIDEntityId IUCLIDEntityId { get; private set; }

        public void SetIUCLIDntity(string uuid, IUCLIDIdType type, string dossierId, string name)
        {
            IUCLIDEntityId = new IUCLIDEntityId(uuid, type, dossierId, name);
        }
    }
}

namespace Toolbox.General.Substance.Id
{
    public class IDCollection
    {
        public Dictionary<string, long?> IntIds { get; } = new Dictionary<string, long?>();
        public Dictionary<string, string> StringIds { get; } = new Dictionary<string, string>();
    }
}

namespace Toolbox.General.Substance.Connectivity
{
    public enum ComponentType
    {
        None,
        Constituent,
        Additive,
        Impurity
    }

    /// <summary>
    /// A composition: its purity (unit and bounds) and its components by type.
    /// </summary>
    public class Composition<TSubstance, TId>
    {
        public Composition() : this(null, null, null)
        {
        }

        public Composition(string purityUnit, float? minPurity, float? maxPurity)
        {
            PurityUnit = purityUnit;
            MinPurity = minPurity;
            MaxPurity = maxPurity;
        }

        public string PurityUnit { get; }
        public float? MinPurity { get; }
        public float? MaxPurity { get; }
        public List<IUCLIDIdPathImp> IUCLIDIds { get; } = new List<IUCLIDIdPathImp>();
        public List<(ComponentType Type, CompositionRecord<TSubstance, TId> Record)> Components { get; } = new List<(ComponentType, CompositionRecord<TSubstance, TId>)>();

        public IEnumerable<CompositionRecord<TSubstance, TId>> ComponentsOf(ComponentType type)
        {
            return Components.Where(c => c.Type == type).Select(c => c.Record);
        }

        public void AddIUCLIDId(IUCLIDIdPathImp id) => IUCLIDIds.Add(id);
        public void AddComponent(ComponentType type, CompositionRecord<TSubstance, TId> record) => Components.Add((type, record));
        public void AddConstituent(CompositionRecord<TSubstance, TId> record) => AddComponent(ComponentType.Constituent, record);
        public void AddAdditive(CompositionRecord<TSubstance, TId> record) => AddComponent(ComponentType.Additive, record);
        public void AddImpurity(CompositionRecord<TSubstance, TId> record) => AddComponent(ComponentType.Impurity, record);
    }

    /// <summary>
    /// One component: its substance, concentration range and typical proportion.
    /// </summary>
    public class CompositionRecord<TSubstance, TId>
    {
        public CompositionRecord(TSubstance substance)
        {
            Substance = substance;
        }

        public CompositionRecord(TSubstance substance, Toolbox.General.Data.DataQualifier minQualifier, float? minValue, Toolbox.General.Data.DataQualifier maxQualifier, float? maxValue,
            Toolbox.General.Data.DataQualifier typicalQualifier, float? typicalValue, string typicalUnit, string concentrationUnit) : this(substance)
        {
            MinQualifier = minQualifier;
            MinValue = minValue;
            MaxQualifier = maxQualifier;
            MaxValue = maxValue;
            TypicalQualifier = typicalQualifier;
            TypicalValue = typicalValue;
            TypicalUnit = typicalUnit;
            ConcentrationUnit = concentrationUnit;
        }

        public TSubstance Substance { get; }
        public Toolbox.General.Data.DataQualifier MinQualifier { get; }
        public float? MinValue { get; }
        public Toolbox.General.Data.DataQualifier MaxQualifier { get; }
        public float? MaxValue { get; }
        public Toolbox.General.Data.DataQualifier TypicalQualifier { get; }
        public float? TypicalValue { get; }
        public string TypicalUnit { get; }
        public string ConcentrationUnit { get; }
    }
}

namespace Toolbox.General.Data
{
    public enum DataQualifier
    {
        eq,
        Exact = eq,
        lt,
        le,
        gt,
        ge,
        ca
    }

    public static class DataQualifierTools
    {
        /// <summary>
        /// Reads an IUCLID qualifier ("&lt;", "&lt;=", "&gt;", "&gt;=", "ca.", "="). With
        /// emptyIsExact a missing qualifier means eq; otherwise it, like any unknown text, throws.
        /// </summary>
        public static DataQualifier FromString(this string qualifier, bool emptyIsExact)
        {
            switch (qualifier?.Trim())
            {
                case "<": return DataQualifier.lt;
                case "<=": return DataQualifier.le;
                case ">": return DataQualifier.gt;
                case ">=": return DataQualifier.ge;
                case "ca.": return DataQualifier.ca;
                case "=": return DataQualifier.eq;
                case null:
                case "":
                    if (emptyIsExact)
                        return DataQualifier.eq;
                    break;
            }
            throw new ArgumentException("Unknown qualifier: " + qualifier);
        }
    }

    /// <summary>
    /// A Toolbox data value: a single value with its qualifier, or a range, in a unit.
    /// </summary>
    public class ToolboxData : Toolbox.General.Substance.Data.ScalarData
    {
        /// <summary>A value given by its unit alone, as a scale value is.</summary>
        public ToolboxData(IUnitInfo unit) : this(null, DataQualifier.eq, unit)
        {
        }

        public ToolboxData(double? value, DataQualifier qualifier, IUnitInfo unit)
        {
            Value = value;
            Qualifier = qualifier;
            Unit = unit;
        }

        public ToolboxData(double? value, DataQualifier qualifier, IUnitInfo unit, double? minValue, DataQualifier minQualifier, double? maxValue, DataQualifier maxQualifier) : this(value, qualifier, unit)
        {
            MinValue = minValue;
            MinQualifier = minQualifier;
            MaxValue = maxValue;
            MaxQualifier = maxQualifier;
        }

        /// <summary>The same value in another unit.</summary>
        public ToolboxData(Toolbox.General.Substance.Data.ScalarData data, IUnitInfo unit)
            : this(data.Value, data.Qualifier, unit, data.MinValue, data.MinQualifier, data.MaxValue, data.MaxQualifier)
        {
        }
    }

    /// <summary>A label and its text, as the metadata hacks edit them.</summary>
    public class TextData
    {
        public TextData(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; set; }
        public string Value { get; set; }
    }
}

namespace Toolbox.General.Substance.Data
{
    public class ScalarData
    {
        public double? Value { get; protected set; }
        public Toolbox.General.Data.DataQualifier Qualifier { get; protected set; }
        public IUnitInfo Unit { get; protected set; }
        public double? MinValue { get; protected set; }
        public Toolbox.General.Data.DataQualifier MinQualifier { get; protected set; }
        public double? MaxValue { get; protected set; }
        public Toolbox.General.Data.DataQualifier MaxQualifier { get; protected set; }
    }
}

namespace Toolbox.General.Metadata
{
    public interface IStringMetaData
    {
        string Name { get; }
        string Value { get; }
    }

    public interface IDataMetaData
    {
        string Name { get; }
        double? Value { get; }
        IUnitInfo Unit { get; }
    }

    public class MetaDText : IStringMetaData
    {
        public MetaDText(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public class MetaDValue : IDataMetaData
    {
        public MetaDValue(string name, double? value, IUnitInfo unit)
        {
            Name = name;
            Value = value;
            Unit = unit;
        }

        public string Name { get; }
        public double? Value { get; }
        public IUnitInfo Unit { get; }
    }

    public interface IDescription
    {
        IDictionary<string, IStringMetaData> StringDescription { get; }
        IDictionary<string, IDataMetaData> ValueDescription { get; }
    }

    /// <summary>The text and numeric metadata of a data point, by label.</summary>
    public class Description : IDescription
    {
        public IDictionary<string, IStringMetaData> StringDescription { get; } = new Dictionary<string, IStringMetaData>();
        public IDictionary<string, IDataMetaData> ValueDescription { get; } = new Dictionary<string, IDataMetaData>();

        public void AddStringMetaData(IStringMetaData metaData)
        {
            StringDescription[metaData.Name] = metaData;
        }

        public void AddValueMetaData(IDataMetaData metaData)
        {
            ValueDescription[metaData.Name] = metaData;
        }
    }

    /// <summary>A data point's metadata and its place in the endpoint tree.</summary>
    public class DataPointMetadata
    {
        public DataPointMetadata(IEnumerable<string> rigidPath)
        {
            RigidPath = rigidPath;
        }

        public Description DescriptionObject { get; } = new Description();
        public IDescription Description => DescriptionObject;
        public IEnumerable<string> RigidPath { get; }
    }
}

namespace Toolbox.General.EndpointTree
{
    /// <summary>The levels of an endpoint tree path, from the root.</summary>
    public class RigidPath : List<string>
    {
        public RigidPath(IEnumerable<string> levels) : base(levels)
        {
        }

        public string DelimitedString()
        {
            return string.Join("#", this);
        }
    }
}

namespace Toolbox.General.Objects
{
    /// <summary>What is known about a Toolbox object beside its name.</summary>
    public class ObjectAbout
    {
        public List<AdditionalInfoItem> AdditionalInfo { get; } = new List<AdditionalInfoItem>();
    }

    public class AdditionalInfoItem
    {
        public AdditionalInfoItem(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; }
        public string Value { get; set; }
    }
}
