using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Syranex.LearningAPI.Network
{
    public class JsonHelper
    { // helper methods

        public Hashtable ToHashtable<T>(T item)
        {
            var result = new Hashtable();

            // Only public instance fields are read; properties and non-public fields are left out
            // of the table.
            FieldInfo[] fields = item.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

            Array.ForEach(fields, field =>
            {
                // Null fields are skipped, so the table has no key for them rather than a null
                // value.
                if (field.GetValue(item) != null)
                {
                    // Any generic field type but a nullable value counts as a list here, so another
                    // generic field that is not enumerable fails the IEnumerable cast.
                    if (field.FieldType.IsArray || field.FieldType == typeof(IList) || field.FieldType.IsGenericType && Nullable.GetUnderlyingType(field.FieldType) == null)
                    {
                        result.Add(field.Name, ToArrayList((IEnumerable)field.GetValue(item)));
                    }
                    else
                    {
                        result.Add(field.Name, field.GetValue(item));
                    }
                }
            });

            return result;
        }

        public ArrayList ToArrayList(IEnumerable list)
        {
            var result = new ArrayList();
            if (list == null) return result;

            foreach (var item in list)
            {
                // Strings and numbers are kept as they are; any other element is mapped as an
                // object by its public fields.
                if (item is IConvertible)
                {
                    result.Add(item);
                    continue;
                }
                result.Add(ToHashtable(item));
            }
            return result;
        }

        public T Deserialize<T>(ICollection collection) where T : new()
        {

            if (collection is Hashtable)
            {
                return CreateObject<T>(collection as Hashtable);
            }
            // handle arraylist
            else if (collection is ArrayList)
            {
                // T must be a generic type such as List<X>; otherwise GetGenericArguments()[0]
                // throws. ToList returns an array (null when empty), which fills a new T.
                var eType = typeof(T).GetGenericArguments()[0];
                return (T)Activator.CreateInstance(typeof(T), ToList(collection as ArrayList, eType) ?? Array.CreateInstance(eType, 0));
            }
            return default(T);
        }

        public object Deserialize(ICollection collection, Type type)
        {

            if (collection is Hashtable)
            {
                object item = Activator.CreateInstance(type);
                CreateObject(ref item, type, collection as Hashtable);
                return item;
            }
            // handle arraylist
            else if (collection is ArrayList)
            {
                return ToList(collection as ArrayList, type);
            }
            return null;
        }


        T CreateObject<T>(Hashtable table) where T : new()
        {
            object item = new T();

            CreateObject(ref item, typeof(T), table);
            return (T)item;
        }


        /// <summary>
        /// Non-public fields are read here too, yet values are set through GetField by name, which
        /// finds public fields only, so non-public fields stay unset.
        /// </summary>
        void CreateObject(ref object item, Type basetype, Hashtable table)
        {
            // fetch fieldinfos, ignore property case
            FieldInfo[] fields = basetype.GetFields(BindingFlags.Public | BindingFlags.NonPublic |
                                                           BindingFlags.Instance | BindingFlags.IgnoreCase);

            foreach (FieldInfo fi in fields)
            {
                if (fi.FieldType == typeof(Dictionary<string, string>))
                {
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    // A missing or non-table entry leaves an empty dictionary rather than null.
                    var dictionaryTable = table[fi.Name] as Hashtable;
                    if (dictionaryTable != null)
                        dictionary = dictionaryTable.Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => kvp.Value == null ? null : kvp.Value.ToString());
                    FieldInfo field = item.GetType().GetField(fi.Name);
                    if (field != null)
                    {
                        Type fieldType = field.FieldType;
                        field.SetValue(item, Convert.ChangeType(dictionary, fieldType));
                    }
                    continue;
                }

                // Arrays and generic lists, List<X> filled from the array of its elements.
                if (fi.FieldType.IsArray || fi.FieldType.IsGenericType && fi.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    Type elementType = fi.FieldType.GetElementType() ?? fi.FieldType.GetGenericArguments()[0];
                    // A missing or non-list entry gives null, which SetField skips, so the
                    // field keeps its default.
                    IList Values = ToList(table[fi.Name] as ArrayList, elementType);
                    if (Values != null && !fi.FieldType.IsArray)
                        Values = (IList)Activator.CreateInstance(fi.FieldType, Values);

                    SetField(ref item, fi.Name, Values);
                    continue;
                }

                object[] attributes = fi.GetCustomAttributes(typeof(Syranex.Core.JsonAttribute), false);
                var attrs = attributes.Cast<Syranex.Core.JsonAttribute>().ToArray();

                // The attribute name is tried first; when that key is absent or null the field's
                // own name is used.
                if(attrs.Any())
                { 
                    var v = table[attrs[0].name];
                    if(v != null)
                        SetField(ref item, fi.Name, table[attrs[0].name]);
                    else
                        SetField(ref item, fi.Name, table[fi.Name]);
                }
                else
                { 
                    SetField(ref item, fi.Name, table[fi.Name]);
                }
            }
        }

        void SetField<T>(ref T item, string fieldName, object value)
        {
            // Nested tables are not mapped into an object field; such fields keep their current
            // value.
            if (value is Hashtable)
            {
                FieldInfo field = item.GetType().GetField(fieldName);
                if (field != null && value != null)
                {
                }
            }
            else
            {
                FieldInfo field = item.GetType().GetField(fieldName);
                if (field != null && value != null)
                {
                    Type fieldType = field.FieldType;
                    // ChangeType needs an IConvertible value, e.g. a parsed double 3.0 into an int
                    // field gives 3; a nullable field takes its underlying type.
                    field.SetValue(item, Convert.ChangeType(value, Nullable.GetUnderlyingType(fieldType) ?? fieldType));
                }
            }
        }

        IList ToList(IList items, Type type)
        {

            if (items == null) return null;

            //--------------------------------
            // allocate a generic IList of proper element type
            IList list = null;
            // An element type and an array type both produce an array of the element type with the
            // same length as the input.
            if (!type.IsArray)
                list = Array.CreateInstance(type, items.Count);
            else
            {
                type = type.GetElementType();
                list = Array.CreateInstance(type, items.Count);
            }

            // Each branch returns on the first pass; the loop only guards the empty case, where
            // null is returned, not an empty array.
            foreach (var item in items)
            {
                // primitive type no object creation required
                if (type.IsPrimitive)
                {
                    for (int x = 0; x < items.Count; x++)
                    {
                        list[x] = Convert.ChangeType(items[x], type);
                    }
                    return list;
                }

                // String array special case since it's a primitive that doesn't
                // convert with ChangeType
                if (type == typeof(string))
                {
                    for (int x = 0; x < items.Count; x++)
                    {
                        list[x] = items[x].ToString();
                    }
                    return list;
                }

                var eType = type.GetElementType() ?? type;  // must use Type for arrays
                for (int x = 0; x < items.Count; x++)
                {
                    // custom type we need to deserialize
                    object objInstance = eType.GetConstructor(System.Type.EmptyTypes).Invoke(null);
                    CreateObject(ref objInstance, eType, items[x] as Hashtable);
                    list[x] = objInstance;
                }

                return list;
            }
            return null;
        }

    }
}
