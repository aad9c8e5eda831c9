// Stand-in for the RENDALOR.StructureMap2 service container: resolves the services the wizard asks
// for, each registered here once and shared.
using System;
using System.Collections.Generic;
using RENDALOR.UoM.Interfaces;

namespace RENDALOR.StructureMap2
{
    public class StructureMapContainer
    {
        public static StructureMapContainer Container { get; } = new StructureMapContainer();

        private readonly Dictionary<Type, Lazy<object>> _instances = new Dictionary<Type, Lazy<object>>
        {
            { typeof(IFamilyGroup), new Lazy<object>(() => new FamilyGroup()) },
        };

        public T GetInstance<T>()
        {
            if (!_instances.TryGetValue(typeof(T), out Lazy<object> instance))
                throw new InvalidOperationException("No instance registered for " + typeof(T).FullName);
            return (T)instance.Value;
        }
    }
}
