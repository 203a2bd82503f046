// Stand-in for the platform's object factory: a small registry of the stand-in implementations.
// A stand-in class registers itself with [StandInFor(typeof(IInterface))] (optionally by name);
// the registry is built from those attributes on first use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xiap.Framework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StandInForAttribute : Attribute
    {
        public StandInForAttribute(Type serviceType, string name = null)
        {
            ServiceType = serviceType;
            Name = name;
        }

        public Type ServiceType { get; }

        public string Name { get; }
    }

    public static class ObjectFactory
    {
        private static List<KeyValuePair<StandInForAttribute, Type>> registrations;

        private static List<KeyValuePair<StandInForAttribute, Type>> Registrations
        {
            get
            {
                return registrations ?? (registrations = typeof(ObjectFactory).Assembly.GetTypes()
                    .SelectMany(type => type.GetCustomAttributes(typeof(StandInForAttribute), false)
                        .Select(attribute => new KeyValuePair<StandInForAttribute, Type>((StandInForAttribute)attribute, type)))
                    .ToList());
            }
        }

        private static IEnumerable<Type> Find<T>(string name)
        {
            return Registrations.Where(r => r.Key.ServiceType == typeof(T) && r.Key.Name == name).Select(r => r.Value);
        }

        /// <summary>The default implementation of T, or null when none is registered.</summary>
        public static T Resolve<T>()
        {
            return Resolve<T>(null);
        }

        /// <summary>The implementation of T registered under the name, or null when none is (callers check).</summary>
        public static T Resolve<T>(string name)
        {
            var type = Find<T>(name).FirstOrDefault();
            return type == null ? default(T) : (T)Activator.CreateInstance(type);
        }

        public static IEnumerable<T> ResolveAll<T>()
        {
            return Registrations.Where(r => r.Key.ServiceType == typeof(T)).Select(r => (T)Activator.CreateInstance(r.Value)).ToList();
        }

        public static bool IsRegistered<T>()
        {
            return IsRegistered<T>(null);
        }

        public static bool IsRegistered<T>(string name)
        {
            return Find<T>(name).Any();
        }

        /// <summary>Releases the registry and writes the store a last time.</summary>
        public static void EndApplication()
        {
            StandIn.Store.Commit();
            registrations = null;
        }
    }
}
