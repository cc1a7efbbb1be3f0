// Stand-in for AutoCAD: the host program. It loads a plug-in as NETLOAD does (each
// IExtensionApplication's Initialize, then its [CommandMethod]s registered) into a session on a
// drawing, and runs the commands read from the input, one a line, answering their prompts from
// the same input. Usage: acadhost.exe PLUGIN.dll [DRAWING.dwg]
using System;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;

namespace StandIn
{
    public static class Host
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: acadhost.exe PLUGIN.dll [DRAWING.dwg]");
                return 2;
            }
            Start(args[0], args.Length > 1 ? args[1] : null);
            Run(Console.In, Console.Out);
            return 0;
        }

        /// <summary>A new session on the drawing (null: empty) with the plug-in loaded.</summary>
        public static void Start(string plugin, string drawing)
        {
            Acad.Open(drawing);
            Acad.Commands.Clear();
            // As NETLOAD does, the plug-in's own dependencies come from its folder.
            string folder = Path.GetDirectoryName(Path.GetFullPath(plugin));
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            foreach (Type type in Assembly.LoadFrom(plugin).GetTypes())
            {
                if (typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsInterface)
                    ((IExtensionApplication)Activator.CreateInstance(type)).Initialize();
                Type t = type;
                object instance = null;
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance))
                {
                    CommandMethodAttribute a = (CommandMethodAttribute)Attribute.GetCustomAttribute(m, typeof(CommandMethodAttribute));
                    MethodInfo method = m;
                    if (a != null)
                        Acad.Commands[a.GlobalName] = () => method.Invoke(method.IsStatic ? null : instance ?? (instance = Activator.CreateInstance(t)), null);
                }
            }
        }

        /// <summary>Runs each input line as a command until the input ends.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            Acad.In = input;
            Acad.Out = output;
            while (true)
            {
                output.Write("\nCommand: ");
                string line = input.ReadLine();
                if (line == null)
                    break;
                if (Acad.Echo)
                    output.WriteLine(line);
                try
                {
                    Acad.Command(line);
                }
                catch (System.Exception e)
                {
                    output.WriteLine("; error: " + (e is TargetInvocationException ? e.InnerException : e));
                }
            }
            output.WriteLine();
        }
    }
}
