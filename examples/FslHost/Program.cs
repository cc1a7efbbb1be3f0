using System;
using System.Reflection;
using System.Text.RegularExpressions;
using ELRIBEX;

namespace FslHost
{
    /// <summary>
    /// Does a CAD add-in's part: one ELRIBEXInterface, and each line on standard input names one
    /// of its public methods with its arguments (double quotes keep spaces), which is called and
    /// whatever comes back printed.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine(Run(fsl, line));
            }
        }

        public static string Run(ELRIBEXInterface fsl, string line)
        {
            MatchCollection words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)");
            if (words.Count == 0)
                return "";
            string name = words[0].Value;
            foreach (MethodInfo method in typeof(ELRIBEXInterface).GetMethods())
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name != name || parameters.Length != words.Count - 1)
                    continue;
                object[] args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    Match word = words[i + 1];
                    string text = word.Groups[1].Success ? word.Groups[1].Value : word.Value;
                    args[i] = Convert.ChangeType(text, parameters[i].ParameterType);
                }
                object result = method.Invoke(fsl, args);
                return method.ReturnType == typeof(void) ? "done" : Convert.ToString(result);
            }
            return "unknown method: " + line;
        }
    }
}
