// Stand-in for SickDev.CommandSystem and DevConsole (in-game developer console): [Command] methods run by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace SickDev.CommandSystem
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class CommandAttribute : Attribute
    {
        public string alias;

        public CommandAttribute()
        {
        }

        public CommandAttribute(string alias)
        {
            this.alias = alias;
        }
    }

    /// <summary>
    /// The console here is a plain class created on first use, with no window or input field. The
    /// asset's console is a Unity component with its own UI.
    /// </summary>
    public class DevConsole
    {
        private static DevConsole instance;
        private List<KeyValuePair<string, MethodInfo>> commands;
        private int scannedAssemblies;

        public static DevConsole singleton => instance ??= new DevConsole();

        /// <summary>
        /// Messages go to Unity's Debug.Log in this stub instead of the in-game console's own log
        /// view.
        /// </summary>
        public void Log(object message)
        {
            Debug.Log(message);
        }

        // Runs one console line: "name arg1 arg2 ...". Quoted arguments keep their spaces; a vector is given as
        // separate numbers or as one "(x,y,z)" token. Returns false when no command matched or it failed.
        public bool RunCommand(string line)
        {
            List<string> tokens = new List<string>();
            foreach (Match m in Regex.Matches(line ?? "", "\"([^\"]*)\"|(\\S+)"))
            {
                tokens.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
            }
            if (tokens.Count == 0)
            {
                return false;
            }
            string name = tokens[0];
            tokens.RemoveAt(0);
            bool found = false;
            foreach (KeyValuePair<string, MethodInfo> command in Commands())
            {
                if (!string.Equals(command.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                found = true;
                if (!TryConvert(command.Value.GetParameters(), tokens, out object[] args))
                {
                    continue;
                }
                try
                {
                    object result = command.Value.Invoke(null, args);
                    if (command.Value.ReturnType != typeof(void))
                    {
                        Log(result);
                    }
                    return true;
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                    return false;
                }
            }
            Log(found ? "Invalid arguments for command " + name : "Unknown command " + name);
            return false;
        }

        private List<KeyValuePair<string, MethodInfo>> Commands()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (commands != null && scannedAssemblies == assemblies.Length)
            {
                return commands;
            }
            commands = new List<KeyValuePair<string, MethodInfo>>();
            scannedAssemblies = assemblies.Length;
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            string self = typeof(CommandAttribute).Assembly.GetName().Name;
            foreach (Assembly assembly in assemblies)
            {
                // Only assemblies that reference this one can hold commands (others may not even load their attributes).
                if (assembly.GetName().Name != self && !Array.Exists(assembly.GetReferencedAssemblies(), a => a.Name == self))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(flags))
                    {
                        CommandAttribute attribute = method.GetCustomAttribute<CommandAttribute>();
                        if (attribute != null)
                        {
                            string key = string.IsNullOrEmpty(attribute.alias) ? method.Name : attribute.alias;
                            commands.Add(new KeyValuePair<string, MethodInfo>(key, method));
                        }
                    }
                }
            }
            return commands;
        }

        private static bool TryConvert(ParameterInfo[] parameters, List<string> tokens, out object[] args)
        {
            args = new object[parameters.Length];
            int next = 0;
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (next >= tokens.Count)
                {
                    if (!parameters[i].HasDefaultValue)
                    {
                        return false;
                    }
                    args[i] = parameters[i].DefaultValue;
                    continue;
                }
                if (i == parameters.Length - 1 && type == typeof(string))
                {
                    args[i] = string.Join(" ", tokens.GetRange(next, tokens.Count - next));
                    next = tokens.Count;
                    continue;
                }
                int size = type == typeof(Vector2) ? 2 : type == typeof(Vector3) ? 3 : type == typeof(Vector4) ? 4 : 0;
                if (size > 0)
                {
                    string[] parts = tokens[next].Trim('(', ')').Split(',');
                    if (parts.Length == 1)
                    {
                        if (next + size > tokens.Count)
                        {
                            return false;
                        }
                        parts = tokens.GetRange(next, size).ToArray();
                        next += size;
                    }
                    else
                    {
                        next++;
                    }
                    if (parts.Length != size)
                    {
                        return false;
                    }
                    float[] v = new float[size];
                    for (int k = 0; k < size; k++)
                    {
                        if (!float.TryParse(parts[k], NumberStyles.Float, CultureInfo.InvariantCulture, out v[k]))
                        {
                            return false;
                        }
                    }
                    args[i] = size == 2 ? new Vector2(v[0], v[1]) : size == 3 ? new Vector3(v[0], v[1], v[2])
                        : (object)new Vector4(v[0], v[1], v[2], v[3]);
                    continue;
                }
                if (!TryParse(tokens[next++], type, out args[i]))
                {
                    return false;
                }
            }
            return next == tokens.Count;
        }

        private static bool TryParse(string token, Type type, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(bool))
                {
                    string t = token.ToLowerInvariant();
                    value = t == "true" || t == "1" || t == "on" || t == "yes";
                    return value is true || t == "false" || t == "0" || t == "off" || t == "no";
                }
                if (type.IsEnum)
                {
                    value = Enum.Parse(type, token, true);
                    return true;
                }
                value = Convert.ChangeType(token, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }
    }
}
