/*
 * Converts JSON text into typed objects by parsing it into a node tree and then walking that tree
 * with reflection, choosing a conversion for each target type. The generic entry point wraps the
 * root node as a key/value entry, so the same recursive routine handles the root, object members
 * and collection items. Primitives and strings are read directly. Key/value pair types take the
 * entry's key plus a recursively parsed value. Types implementing a generic collection are filled
 * through their Add method, and any other type gets its public fields set by matching JSON keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }

        public static T Parse<T>(string json)
        {
            var type = typeof(T);
            JSONNode node = Parse(json);
            return (T)Parse(new KeyValuePair<string, JSONNode>(string.Empty, node), type);
        }

        static object Parse(KeyValuePair<string, JSONNode> entry, Type type)
        {
            JSONNode node = entry.Value;
            if (node == null || node.IsNull)
            {
                return null;
            }

            if (type.IsPrimitive || type == typeof(string))
            {
                if (node.IsBoolean)
                    return node.AsBool;

                if (node.IsNumber)
                {
                    if (type == typeof(double))
                        return node.AsDouble;

                    if (type == typeof(float))
                        return node.AsFloat;

                    // Integral and other primitive types are read as a long and then converted
                    // with Convert.ChangeType, for example a JSON number into an int or byte
                    // field.
                    return Convert.ChangeType(node.AsLong, type);
                }

                if (node.IsString)
                    return node.Value;

                return null;
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
            {
                return Activator.CreateInstance(
                    type: type,
                    args: new object[]{
                        entry.Key,
                        Parse(entry, type.GetGenericArguments()[1])
                    });
            }


            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                var items = new List<object>();
                foreach (KeyValuePair<string, JSONNode> e in node)
                {
                    items.Add(Parse(e, elementType));
                }
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }

            object target = Activator.CreateInstance(type, true);
            Type collectionType = null;

            if ((collectionType = type.GetInterface("ICollection`1")) != null)
            {
                MethodInfo addMethod = collectionType.GetMethod("Add");
                Type valueType = collectionType.GetGenericArguments()[0];

                foreach (KeyValuePair<string, JSONNode> e in node)
                {
                    addMethod.Invoke(target, new[] { Parse(e, valueType) });
                }
            }
            else
            {
                foreach (KeyValuePair<string, JSONNode> itemEntry in node)
                {
                    FieldInfo field = null;
                    // Keys with no matching public field are skipped silently, and fields with no
                    // matching key keep whatever the constructor gave them.
                    if((field = type.GetField(itemEntry.Key)) != null)
                    {
                        field.SetValue(target, Parse(itemEntry, field.FieldType));
                    }
                }
            }

            return target;
        }
    }
}
