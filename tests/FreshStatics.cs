using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Game.Tests
{
    /// <summary>Each boot of a test is a new run of the game, as a new process would be: the static fields of the game and
    /// of the stand-ins go back to the values they had before the first boot (collections to copies of their first
    /// contents), so no test sees what an earlier one left in a static. The stand-ins' own frame hooks, which their
    /// static constructors register once, stay; the game's handlers on them go.</summary>
    static class FreshStatics
    {
        static List<(FieldInfo field, object value)> sFirst;

        public static void Restore()
        {
            if (sFirst == null)
            {
                sFirst = Fields().Select(f => (f, Copy(f.GetValue(null)))).ToList();
                return;
            }
            foreach ((FieldInfo field, object value) in sFirst)
            {
                if (!field.IsInitOnly) field.SetValue(null, Copy(value));
                else Refill(field.GetValue(null), value);
            }
            // The game's handlers on the stand-ins' events (sceneLoaded, quitting…) belong to the last run.
            foreach (FieldInfo field in sHooks)
            {
                Delegate hooks = (Delegate)field.GetValue(null);
                foreach (Delegate hook in hooks?.GetInvocationList() ?? new Delegate[0])
                {
                    if (hook.Method.DeclaringType.Assembly == typeof(InGameTime).Assembly) hooks = Delegate.Remove(hooks, hook);
                }
                field.SetValue(null, hooks);
            }
        }

        static readonly FieldInfo[] sHooks = typeof(UnityEngine.Object).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly && !f.IsLiteral).ToArray();

        static IEnumerable<FieldInfo> Fields()
        {
            var types = new HashSet<Type>();
            foreach (Assembly assembly in new[] { typeof(InGameTime).Assembly, typeof(UnityEngine.Object).Assembly })
            {
                foreach (Type type in assembly.GetTypes())
                {
                    for (Type t = type; t != null && (t.Assembly == assembly || t.IsConstructedGenericType); t = t.BaseType)
                    {
                        if (!t.ContainsGenericParameters) types.Add(t);
                    }
                }
            }
            return types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !(f.DeclaringType.Assembly == typeof(UnityEngine.Object).Assembly && typeof(Delegate).IsAssignableFrom(f.FieldType))
                    && !(f.IsInitOnly && !(typeof(IList).IsAssignableFrom(f.FieldType) || typeof(IDictionary).IsAssignableFrom(f.FieldType))));
        }

        static object Copy(object value)
        {
            if (value is Array array) return array.Clone();
            if (value is IList || value is IDictionary || (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                object copy = Activator.CreateInstance(value.GetType());
                Refill(copy, value);
                return copy;
            }
            return value;
        }

        static void Refill(object target, object first)
        {
            if (target is IList list && !(target is Array))
            {
                list.Clear();
                foreach (object item in (IList)first) list.Add(item);
            }
            else if (target is IDictionary dictionary)
            {
                dictionary.Clear();
                foreach (DictionaryEntry entry in (IDictionary)first) dictionary[entry.Key] = entry.Value;
            }
            else if (target != null && target.GetType().IsGenericType && target.GetType().GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                target.GetType().GetMethod("Clear").Invoke(target, null);
                MethodInfo add = target.GetType().GetMethod("Add");
                foreach (object item in (IEnumerable)first) add.Invoke(target, new[] { item });
            }
        }
    }
}
