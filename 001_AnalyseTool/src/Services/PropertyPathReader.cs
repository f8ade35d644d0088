/*
 * Reads a dotted chain of public instance properties, such as "Order.Customer.Name", from an
 * object by reflection, caching the resolved PropertyInfo chain per runtime type and path.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace AnalyseTool.Services;

public static class PropertyPathReader
{
    private static readonly ConcurrentDictionary<(Type type, string path), PropertyInfo[]>
        Cache = new();
    
    public static object GetValue(object instance, string path)
    {
        if (instance == null) return null;
        if (string.IsNullOrWhiteSpace(path)) return null;

        if (path == ".") return instance;

        var type = instance.GetType();
        // Each segment is looked up on the previous property's declared type, not on its runtime
        // value. An unknown segment caches a null entry, which makes every later read of that path
        // return null; a null value partway along the chain also returns null.
        var props = Cache.GetOrAdd((type, path), key =>
        {
            var parts = key.path.Split(['.'], StringSplitOptions.RemoveEmptyEntries);
            var currentType = key.type;

            return parts.Select(part =>
            {
                var prop = currentType.GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                if (prop == null) return null;
                currentType = prop.PropertyType;
                return prop;
            })
            .ToArray();
        });

        object value = instance;
        foreach (var prop in props)
        {
            if (value == null) return null;
            if (prop == null) return null;
            value = prop.GetValue(value, null);
        }

        return value;
    }
}
