// Stand-in for the RENDALOR.UoM units-of-measure library: unit families and their units, as the
// wizard looks them up by name. The family group holds a small table of its own (the units the
// wizard names and those of IUCLID picklist N24).
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENDALOR.UoM.Interfaces
{
    public interface IUnitInfo
    {
        string Unit { get; }
        string Abreviation { get; }
        IFamily Family { get; }
    }

    public interface IFamily
    {
        string Name { get; }
        IUnitInfo BaseUnit { get; }
    }

    /// <summary>
    /// A family defined by the Toolbox itself (scales and special families), not a standard one.
    /// </summary>
    public interface ICustomFamily : IFamily
    {
    }

    public interface IFamilyGroup
    {
        IEnumerable<ICustomFamily> CustomFamilies();
        /// <summary>The unit of a standard family with that name, or null.</summary>
        IUnitInfo Unit(string unit);
        /// <summary>The unit of that name in the named family, or null.</summary>
        IUnitInfo Unit(string family, string unit);
        IUnitInfo UnitThrow(string unit);
        IFamily FamilyByNameThrow(string family);
    }

    public static class NoUnit
    {
        /// <summary>The unit of a value whose unit is not known.</summary>
        public static readonly IUnitInfo UnknownDataType = new UnitInfo("", null);
    }

    internal class UnitInfo : IUnitInfo
    {
        public UnitInfo(string unit, IFamily family)
        {
            Unit = unit;
            Family = family;
        }

        public string Unit { get; }
        public string Abreviation => Unit;
        public IFamily Family { get; }
    }

    internal class Family : IFamily
    {
        public Family(string name, IEnumerable<string> units)
        {
            Name = name;
            Units = units.Select(u => (IUnitInfo)new UnitInfo(u, this)).ToList();
        }

        public string Name { get; }
        public List<IUnitInfo> Units { get; }
        public IUnitInfo BaseUnit => Units[0];
    }

    internal class CustomFamily : Family, ICustomFamily
    {
        public CustomFamily(string name, IEnumerable<string> units) : base(name, units)
        {
        }
    }

    /// <summary>
    /// The family group: standard families first, then the custom ones. A family's first unit is
    /// its base unit.
    /// </summary>
    public class FamilyGroup : IFamilyGroup
    {
        private readonly List<Family> _families = new List<Family>
        {
            new Family("Percentage", new[] { "%", "% (w/w)", "% (v/v)", "% (w/v)" }),
            new Family("Parts per", new[] { "ppm", "ppb" }),
            new Family("Parts per (air)", new[] { "ppm (air)" }),
            new Family("Mass concentration", new[] { "mg/L", "g/L", "µg/L" }),
            new Family("Dose", new[] { "mg/kg bw", "g/kg bw" }),
            new Family("Dynamic viscosity", new[] { "mPa s", "Pa s" }),
            new Family("Kinematic viscosity", new[] { "mm²/s" }),
            new Family("Temperature", new[] { "°C", "K" }),
            new CustomFamily("Biodegradability (%)", new[] { "%" }),
        };

        public IEnumerable<ICustomFamily> CustomFamilies()
        {
            return _families.OfType<ICustomFamily>();
        }

        public IUnitInfo Unit(string unit)
        {
            if (unit == null)
                throw new ArgumentNullException(nameof(unit));
            return _families.Where(f => !(f is ICustomFamily)).SelectMany(f => f.Units).FirstOrDefault(u => u.Unit == unit);
        }

        public IUnitInfo Unit(string family, string unit)
        {
            return _families.FirstOrDefault(f => f.Name == family)?.Units.FirstOrDefault(u => u.Unit == unit);
        }

        public IUnitInfo UnitThrow(string unit)
        {
            return Unit(unit) ?? throw new ArgumentException("Unknown unit: " + unit);
        }

        public IFamily FamilyByNameThrow(string family)
        {
            return _families.FirstOrDefault(f => f.Name == family) ?? throw new ArgumentException("Unknown unit family: " + family);
        }
    }
}
