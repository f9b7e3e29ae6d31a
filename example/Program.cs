// Example host: does the POS framework's part for one PrivaVo (device configuration, Open, Claim,
// DeviceEnabled), then runs the printer calls read from standard input, one a line.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.PointOfService;
using PosPrinterSO;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono Example.exe device.xml < commands.txt");
            return 2;
        }
        var so = new PrivaVo();
        var entries = XDocument.Load(args[0]).Descendants("Property")
            .ToDictionary(p => (string)p.Attribute("Name"), p => (string)p.Attribute("Value"));
        so.Configure(entries);
        // The framework finds a USB printer's device path itself; this host takes the DevicePath entry.
        so.DevicePath = entries.TryGetValue("DevicePath", out var devicePath) ? devicePath : null;
        so.StatusUpdateEvent += (s, e) => Console.WriteLine("StatusUpdateEvent " + e.Status);
        so.DirectIOEvent += (s, e) => Console.WriteLine("DirectIOEvent " + e.EventNumber + " " + e.Data + " " + e.Object);
        foreach (var line in new[] { "Open", "Claim 1000", "DeviceEnabled true" })
            if (!Run(so, line))
                return 1;
        string command;
        while ((command = Console.ReadLine()) != null)
            Run(so, command);
        foreach (var line in new[] { "DeviceEnabled false", "Release", "Close" })
            Run(so, line);
        return 0;
    }

    // One call: words split at blanks, "quoted" words keep theirs. A property name alone reads the
    // property, with one value sets it; any other name is the method of that name and argument count.
    static bool Run(PrivaVo so, string line)
    {
        var words = Regex.Matches(line, "\"[^\"]*\"|\\S+").Cast<Match>().Select(m => m.Value.Trim('"')).ToArray();
        if (words.Length == 0 || words[0].StartsWith("#"))
            return true;
        Console.WriteLine("> " + line);
        var args = words.Skip(1).ToArray();
        try
        {
            object result = "ok";
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            var property = typeof(PrivaVo).GetProperty(words[0], flags);
            if (property != null && args.Length == 0)
                result = property.GetValue(so) ?? "(null)";
            else if (property != null && args.Length == 1)
                property.SetValue(so, Convert(args[0], property.PropertyType));
            else
            {
                var method = typeof(PrivaVo).GetMethods(flags).FirstOrDefault(m =>
                    m.Name.Equals(words[0], StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length);
                if (method == null)
                    throw new ArgumentException("no call " + words[0] + " with " + args.Length + " arguments");
                var parameters = method.GetParameters();
                result = method.Invoke(so, args.Select((a, i) => Convert(a, parameters[i].ParameterType)).ToArray())
                    ?? (method.ReturnType == typeof(void) ? "ok" : "(null)");
            }
            Console.WriteLine(Show(result));
            return true;
        }
        catch (Exception e)
        {
            e = e.GetBaseException();
            Console.WriteLine(e is PosControlException p
                ? "PosControlException " + p.ErrorCode + (p.ErrorCode == ErrorCode.Extended ? " " + p.ErrorCodeExtended : "") + ": " + p.Message
                : e.GetType().Name + ": " + e.Message);
            return false;
        }
    }

    // A list item by item, a result object (PrintResults, DirectIOData) property by property.
    static string Show(object result)
    {
        if (result is IEnumerable list && !(result is string))
            return string.Join(", ", list.Cast<object>());
        var type = result.GetType();
        return result.ToString() != type.FullName ? result.ToString()
            : string.Join(" ", type.GetProperties().Select(p => p.Name + "=" + p.GetValue(result)));
    }

    static object Convert(string text, Type type)
    {
        return type == typeof(string) || type == typeof(object) ? text : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
    }
}
