/*
 * Walks an object graph by reflection along a path of property names and yields each chain of
 * properties that resolves to the end. Each segment reads one public instance property, ignoring
 * case, and records it as an ESRProperty together with the object it came from and the shared
 * mapping. A segment named "entry" fans out over a list by calling FindProperty on each element
 * with the rest of the path, so one call can yield several chains.
 */
using RENDALOR.Toolbox.CS.Declarations.IUCLID6;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools
{
    public class ESRProperty
    {
        public PropertyInfo Info { get; set; }
        public object Value { get; set; }
        public object ParentObject { get; set; }

        public IUCLID6FieldMappingRecord Mapping { get; set; }

        public ESRProperty(PropertyInfo info, object value, IUCLID6FieldMappingRecord mapping, object parentObject)
        {
            Info = info;
            Value = value;
            Mapping = mapping;
            ParentObject = parentObject;
        }
    }

    public static class ESRNavigator
    {
        /// <summary>
        /// This runs lazily as an iterator, so nothing happens until enumeration, including the
        /// list check's exception. A missing or null property ends the walk without yielding the
        /// partial chain.
        /// </summary>
        public static IEnumerable<List<ESRProperty>> FindProperty(object esrNode, List<string> schema, IUCLID6FieldMappingRecord mapping, List<ESRProperty> predeterminedList = null)
        {
            List<ESRProperty> result = new List<ESRProperty>();
            // Each call copies the prefix into its own list, so chains yielded for sibling
            // elements never share entries.
            if (predeterminedList != null)
                result.AddRange(predeterminedList);


            object parent = esrNode;

            Func<string, object, ESRProperty> GetProperty = (nodeSchema, node) =>
            {
                Type esrType = node.GetType();
                PropertyInfo info = esrType.GetProperty(nodeSchema, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (info == null)
                    return null;
                object value = info.GetValue(node);
                if (value == null)
                    return null;
                return new ESRProperty(info, value, mapping, node);
            };

            for (int i = 0; i < schema.Count; i++)
            {
                string nodeSchema = schema[i];
                if (nodeSchema == "entry")
                {
                    IList lst = parent as IList;
                    if (lst == null)
                        throw new Exception("This was supposed to be a List: " + String.Join(".", schema.GetRange(0, i + 1)));
                    // Example: the path Results.entry.Value on a node whose Results holds two
                    // items yields two chains, each holding Results and then that item's Value.
                    i++;
                    foreach (var val in lst)
                    {
                        foreach (var r in FindProperty(val, schema.GetRange(i, schema.Count - i), mapping, result))
                        {
                            yield return r;
                        }
                    }
                }
                // After a fan-out, nodeSchema is still "entry" and parent is the list, so the walk
                // ends here unless the list type has a property of that name.
                ESRProperty esrProp = GetProperty(nodeSchema, parent);

                if (esrProp == null)
                    yield break;

                result.Add(esrProp);

                parent = esrProp.Value;
            }

            yield return result;
        }
    }
}
