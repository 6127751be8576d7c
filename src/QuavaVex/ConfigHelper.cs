/*
 * Moves settings between a settings object and a dictionary of Idents, keyed by property name and
 * held as invariant-culture text. InitIdents makes one Ident per public, readable, writable,
 * non-indexed property and fills it from the object. SaveConfigValue refreshes that text, and
 * LoadConfigValue converts the text back and assigns it. All three enumerate through Properties,
 * so a dictionary made by InitIdents for the same TConfig has every key they look up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace QuavaVex
{
    internal static class ConfigHelper
    {
        /// <summary>
        /// One Ident per public read/write property of the settings class, in declaration order,
        /// holding the setting's current value, so a setting that is not read back keeps it.
        /// </summary>
        public static Dictionary<string, Ident> InitIdents<TConfig>(TConfig config)
        {
            var idents = new Dictionary<string, Ident>();
            foreach (var property in Properties<TConfig>())
            {
                var description = (DescriptionAttribute)Attribute.GetCustomAttribute(property, typeof(DescriptionAttribute));
                // Index is the count before this Add, so the first property gets 0 and the second
                // gets 1.
                idents.Add(property.Name, new Ident
                {
                    Key = property.Name,
                    Index = idents.Count,
                    Description = description?.Description,
                    IsList = IsList(property.PropertyType)
                });
            }

            SaveConfigValue(config, idents);
            return idents;
        }

        /// <summary>
        /// Each setting's value into its Ident as invariant-culture text.
        /// </summary>
        public static void SaveConfigValue<TConfig>(TConfig config, Dictionary<string, Ident> idents)
        {
            foreach (var property in Properties<TConfig>())
            {
                var ident = idents[property.Name];
                var value = property.GetValue(config);
                if (ident.IsList)
                {
                    // Clearing first keeps repeated saves from appending. A null list is saved as
                    // an empty one.
                    ident.Values.Clear();
                    if (value != null)
                        ident.Values.AddRange(((IEnumerable)value).Cast<object>().Select(ToText));
                }
                else
                {
                    ident.Value = ToText(value);
                }
            }
        }

        /// <summary>
        /// The Idents' text back into the settings. Every value is converted before any is
        /// assigned, so a value that does not convert throws and leaves all settings unchanged.
        /// </summary>
        public static void LoadConfigValue<TConfig>(TConfig config, Dictionary<string, Ident> idents)
        {
            var values = new Dictionary<PropertyInfo, object>();
            foreach (var property in Properties<TConfig>())
            {
                var ident = idents[property.Name];
                var type = property.PropertyType;
                if (!ident.IsList)
                {
                    values[property] = FromText(ident.Value, type);
                }
                else
                {
                    // Arrays give their element type and generic lists give their first type
                    // argument, so List<string> gives string.
                    var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var items = ident.Values.Select(text => FromText(text, itemType)).ToArray();
                    // A typed array is needed because the object[] from Select would not match a
                    // constructor such as List<string>(IEnumerable<string>). A list type without a
                    // constructor taking that array makes Activator.CreateInstance throw.
                    var array = Array.CreateInstance(itemType, items.Length);
                    items.CopyTo(array, 0);
                    values[property] = type.IsArray ? array : Activator.CreateInstance(type, new object[] { array });
                }
            }

            foreach (var pair in values)
                pair.Key.SetValue(config, pair.Value);
        }

        private static IEnumerable<PropertyInfo> Properties<TConfig>()
        {
            // GetGetMethod and GetSetMethod without arguments return only public accessors. A
            // property with a private setter is therefore neither saved nor loaded.
            return typeof(TConfig).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0);
        }

        private static bool IsList(Type type)
        {
            // Arrays and List<T> implement IList, so both take the list path. A string setting
            // always stays a single value.
            return type != typeof(string) && typeof(IList).IsAssignableFrom(type);
        }

        private static string ToText(object value)
        {
            // Invariant culture writes 2.5 as "2.5" on every machine, including ones whose culture
            // uses a decimal comma.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(string text, Type type)
        {
            // Convert.ChangeType does not turn text into an enum, so the name that
            // Convert.ToString wrote, such as "Dark", is parsed here.
            if (type.IsEnum)
                return Enum.Parse(type, text);

            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
