// Stand-in for the Unity engine: JsonUtility handed on to Newtonsoft.Json, with the engine's rules:
// public and [SerializeField] fields only, Dictionary fields skipped, ISerializationCallbackReceiver called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                // Readonly fields pass this filter, and CreateProperty then marks them writable,
                // so they are read and written here; Unity never serializes readonly fields.
                return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute))
                        && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type type)
            {
                var c = base.CreateObjectContract(type);
                // Objects are made as the engine makes them: by the parameterless constructor, else uninitialized.
                if (type.GetConstructor(Type.EmptyTypes) == null)
                {
                    c.CreatorParameters.Clear();
                    c.OverrideCreator = args => RuntimeHelpers.GetUninitializedObject(type);
                }
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(type))
                {
                    c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>
        /// Newtonsoft accepts any top-level value here, arrays and primitives included, where
        /// Unity's JsonUtility handles only objects.
        /// </summary>
        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, Settings); }
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, Settings); }
    }
}
