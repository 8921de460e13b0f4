// Stand-in for UnityEngine.JsonUtility: reads and writes the fields that Unity serializes, through Newtonsoft.Json.
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
    /// <summary>
    /// JsonUtility maps Unity's field rules onto Newtonsoft.Json through a custom contract
    /// resolver, and FromJson populates a freshly created instance.
    /// </summary>
    public static class JsonUtility {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type) {
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = Activator.CreateInstance(type);
            JsonConvert.PopulateObject(json, obj, settings);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);

        /// <summary>Unity's rules: public or [SerializeField] fields, no properties; object references are left out.</summary>
        class UnityFieldResolver : DefaultContractResolver {
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Serializer.SerializedFields(objectType)
                    .Where(f => !typeof(Object).IsAssignableFrom(f.FieldType) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType) {
                var contract = base.CreateObjectContract(objectType);
                if (objectType.IsValueType || objectType.GetConstructor(Type.EmptyTypes) != null) {
                    contract.OverrideCreator = null;
                    contract.DefaultCreator = () => Activator.CreateInstance(objectType);
                }
                return contract;
            }
        }
    }
}
