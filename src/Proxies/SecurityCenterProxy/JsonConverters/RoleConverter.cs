/*
 * Deserializes JSON for the Role base type into the Role subclass whose RoleIdAttribute Id equals
 * the object's RoleTypeId value. ReadJson loads the whole token, validates the id, and finds a
 * matching subclass by reflection over Role's assembly. It then creates an instance and fills it
 * with serializer.Populate. Writing is left to the default serializer because CanWrite is false.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

// ReSharper disable InconsistentlySynchronizedField
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.JsonConverters
{
    public class RoleConverter : JsonConverter
    {
        private readonly Type _baseType = typeof(Role);
        private readonly Type _idType = typeof(Guid);
        private readonly Type _subTypeAttributeType = typeof(RoleIdAttribute);
        private readonly string _idTokenName = "RoleTypeId";

        // Can convert?
        public override bool CanConvert(Type objectType)
        {
            // This is specific to only the base type, not any of the subclasses.
            return objectType == _baseType;
        }

        // Write is handled normally.
        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Load the JSON so that we can determine the type name.
            JToken jsonObject = JToken.Load(reader);

            // A missing RoleTypeId property stops deserialization with InvalidOperationException.
            JToken valueToken = jsonObject[_idTokenName];
            if (valueToken == null)
            {
                throw new InvalidOperationException(string.Format("Unable to parse {0}, {1} was not found.", objectType, _idTokenName));
            }

            string idValue = valueToken.Value<string>();

            // This only checks that the id parses as a Guid; the parsed value is discarded, and
            // the string form is used for matching below.
            try
            {
                new Guid(idValue);
            }
            catch (Exception)
            {
                throw new InvalidOperationException(string.Format("Unable to parse {0}. (Value={1})", _idType, idValue));
            }

            // The assembly scan runs on every ReadJson call; only Role subclasses that carry
            // RoleIdAttribute are candidates.
            IEnumerable<Type> types = _baseType.Assembly.GetTypes()
                .Where(type => type.IsSubclassOf(_baseType) && Attribute.IsDefined(type, _subTypeAttributeType));

            // SingleOrDefault throws if two subclasses share one id; with no match, the converter
            // falls back to objectType.
            Type targetType =
                types.Where(x => x.GetCustomAttributes(_subTypeAttributeType).Any(y =>
                {
                    PropertyInfo propertyType = _subTypeAttributeType.GetProperty("Id");
                    if (propertyType == null)
                    {
                        return false;
                    }

                    // Compares the attribute's Guid in its default ToString form (hyphenated, 36
                    // characters), ignoring case, so a braced or hyphen-free spelling of the same
                    // Guid finds no subclass.
                    return propertyType.GetValue(y, null).ToString().Equals(idValue, StringComparison.OrdinalIgnoreCase);
                })).ToList().SingleOrDefault() ?? objectType;

            // A matched subclass is created through the contract resolver. Otherwise Role itself
            // is created, first with a parameterless constructor and failing that with a
            // constructor that has one Guid parameter.
            if (targetType != objectType)
            {
                // Create target object based on the derived object type.
                existingValue = serializer.ContractResolver.ResolveContract(targetType).DefaultCreator();
            }
            // objectType defines a parameterless constructor
            else if (objectType.GetConstructors().Any(x => !x.GetParameters().Any()))
            {
                existingValue = Activator.CreateInstance(objectType);
            }
            // objectType defines a constructor with a single id parameter
            else if (objectType.GetConstructors().Any(x => x.GetParameters().Count(y => y.ParameterType == _idType) == 1))
            {
                existingValue = Activator.CreateInstance(objectType, new Guid(idValue));
            }

            // Populate is like calling base.Read(reader, serializer), this continues the deserialization as normal.
            if (existingValue != null)
            {
                // Populate reads from a new reader over the already loaded token, because the
                // original reader has moved past the object.
                using (JsonReader dataJsonReader = jsonObject.CreateReader())
                {
                    serializer.Populate(dataJsonReader, existingValue);
                }
            }
            else
            {
                throw new InvalidOperationException(string.Format("Unable to instanciate object type. (Type={0})", targetType));
            }

            return existingValue;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
