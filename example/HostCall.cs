// The host's stand-in for the game's missing pages: a call of a public static method by type and
// name with plain arguments (or of a public method of the scene object named after the type). An
// IEnumerator result runs as a coroutine, an Action parameter prints what it is given, any other
// result is printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class HostCall
{
    /// <summary>
    /// "Type.Method arg1 arg2 ..."; an argument that starts with { or [ takes the rest of the line
    /// (JSON, for a class parameter or a string).
    /// </summary>
    public static void Run(string text)
    {
        // Only the first space splits the call name from its arguments, and the name's last dot
        // separates type from method, so "GameCore.UIHandler.ShowPage" gives the type
        // "GameCore.UIHandler" and the method "ShowPage".
        string[] head = text.Split(' ', 2);
        int dot = head[0].LastIndexOf('.');
        string typeName = head[0].Substring(0, dot);
        string methodName = head[0].Substring(dot + 1);
        List<string> words = new List<string>();
        string rest = head.Length > 1 ? head[1].Trim() : string.Empty;
        // Arguments are taken one space-separated word at a time, so for "A.B 3 {"x": 1}" the
        // words are "3" and "{"x": 1}", because the JSON may hold spaces of its own.
        while (rest.Length > 0)
        {
            if (rest[0] == '{' || rest[0] == '[')
            {
                words.Add(rest);
                break;
            }
            string[] split = rest.Split(' ', 2);
            words.Add(split[0]);
            rest = split.Length > 1 ? split[1].Trim() : string.Empty;
        }
        // Type names are looked up in the assembly that holds GameRoot, so a namespaced type needs
        // its full name.
        Type type = typeof(GameRoot).Assembly.GetType(typeName) ?? throw new Exception("no type " + typeName);
        // The first declared public method of that name whose required non-Action parameters
        // number no more than the words wins; Action parameters never take a word, and extra words
        // are ignored.
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !IsAction(p.ParameterType) && !p.IsOptional) <= words.Count)
            ?? throw new Exception("no public method " + text);
        List<object> args = new List<object>();
        int next = 0;
        // Words fill the non-Action parameters in order: for (int a, Action<string> b, string c =
        // "x") and the single word "5", a gets 5, b gets a printer and c gets its default "x".
        foreach (ParameterInfo parameter in method.GetParameters())
        {
            if (IsAction(parameter.ParameterType))
            {
                args.Add(Printer(parameter.ParameterType, head[0]));
            }
            else if (next < words.Count)
            {
                args.Add(Convert(words[next++], parameter.ParameterType));
            }
            else
            {
                args.Add(parameter.DefaultValue);
            }
        }
        // An instance method runs on the component of that type on the scene object whose name is
        // the type's name without its namespace.
        object target = method.IsStatic ? null : GameObject.Find(type.Name).GetComponent(type);
        object result = method.Invoke(target, args.ToArray());
        // A coroutine result is started rather than printed, and Announce reports its end later.
        if (result is IEnumerator routine)
        {
            CoroutineService.Start(Announce(routine, head[0]));
        }
        else if (method.ReturnType != typeof(void))
        {
            Console.WriteLine("= " + Print(result));
        }
    }

    private static IEnumerator Announce(IEnumerator routine, string name)
    {
        // Unity runs a yielded IEnumerator to its end before resuming here, so the line below
        // prints only once the routine has finished.
        yield return routine;
        Console.WriteLine("= " + name + " ended");
    }

    private static bool IsAction(Type type)
    {
        // Matches Action and any generic System.Action with type arguments, but no other delegate
        // type.
        return type == typeof(Action) || type.IsGenericType && type.FullName.StartsWith("System.Action`");
    }

    /// <summary>
    /// An Action of the parameter's type that prints its arguments.
    /// </summary>
    private static Delegate Printer(Type actionType, string name)
    {
        // For Action<string, int> this builds (string a, int b) => PrintArgs(name, new object[] {
        // a, b }) with each argument boxed, and a plain Action prints "()".
        Type[] types = actionType.IsGenericType ? actionType.GetGenericArguments() : Type.EmptyTypes;
        MethodInfo print = typeof(HostCall).GetMethod(nameof(PrintArgs), BindingFlags.NonPublic | BindingFlags.Static);
        System.Linq.Expressions.ParameterExpression[] parameters = types.Select(t => System.Linq.Expressions.Expression.Parameter(t)).ToArray();
        System.Linq.Expressions.Expression body = System.Linq.Expressions.Expression.Call(print,
            System.Linq.Expressions.Expression.Constant(name),
            System.Linq.Expressions.Expression.NewArrayInit(typeof(object), parameters.Select(p => System.Linq.Expressions.Expression.Convert(p, typeof(object)))));
        return System.Linq.Expressions.Expression.Lambda(actionType, body, parameters).Compile();
    }

    private static void PrintArgs(string name, object[] args)
    {
        Console.WriteLine("= " + name + " -> (" + string.Join(", ", args.Select(Print)) + ")");
    }

    private static string Print(object value)
    {
        if (value == null)
        {
            return "null";
        }
        // JsonData is tested first so that it prints as its JSON text.
        if (value is LitJson.JsonData json)
        {
            return json.ToJson();
        }
        // Strings are caught before the IEnumerable case, which would otherwise print them as a
        // list of characters.
        if (value is string)
        {
            return (string)value;
        }
        // Lists print element by element, and each element goes through Print again.
        if (value is IEnumerable list)
        {
            return "[" + string.Join(", ", list.Cast<object>().Select(Print)) + "]";
        }
        return value.ToString();
    }

    private static object Convert(string word, Type type)
    {
        // The word "null" gives null only for reference types, string included, and a value type
        // tries to parse it like any other word.
        if (word == "null" && !type.IsValueType)
        {
            return null;
        }
        if (type == typeof(string))
        {
            return word;
        }
        if (type.IsEnum)
        {
            // Enum.Parse takes the member name, case-sensitive, or its number.
            return Enum.Parse(type, word);
        }
        if (type.IsPrimitive)
        {
            // The invariant culture makes "0.5" parse as one half whatever the machine's locale.
            return System.Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
        }
        // Anything else, such as a class or an array, is read from the JSON word by LitJson.
        return LitJson.JsonMapper.ToObject(word, type);
    }
}
