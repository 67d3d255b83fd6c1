using System.Collections.Generic;

namespace DBus
{
    /// <summary>
    /// Holds the property map of a bus object, as read by GetPropertiesAsync.
    /// </summary>
    public abstract class PropertyAdapter
    {
        public IDictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
    }
}

namespace AppAndDevice.Device.Extension
{
    using DBus;

    public static class PropertyAdapterExtension
    {
        /// <summary>
        /// The value of a property, or the default of T when it is missing or of another type.
        /// </summary>
        public static T TryGet<T>(this PropertyAdapter adapter, string name)
        {
            return adapter.Properties != null && adapter.Properties.TryGetValue(name, out object value) && value is T typedValue ? typedValue : default;
        }

        public static void AddOrUpdate<T>(this PropertyAdapter adapter, string name, object value)
        {
            adapter.Properties[name] = (T)value;
        }
    }
}
