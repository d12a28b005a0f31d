/*
 * Names the method a given number of frames up the call stack, as "Type.Method", for the caller
 * column of log lines. The loop runs once, with i equal to 0, so exactly one frame is read.
 */
using System.Reflection;
using System.Diagnostics;

namespace System.Diagnostics
{
    public class StackHelper
    {
        /// <summary>
        /// depth 0 is this method, 1 its caller, and the default 2 is the caller's caller; a frame
        /// with no method gives "?.?".
        /// </summary>
        public static string CallerName(int depth = 2)
        {
            string name = string.Empty;
            for (int i = 0; i < 1; i++)
            {
                var method = new StackFrame(depth + i).GetMethod();
                if (method != null)
                {
                    var type = method.DeclaringType;
                    name += type.Name;
                    // Constructor names already begin with a dot, so ".ctor" on App yields
                    // "App.ctor", not "App..ctor".
                    if (!method.Name.StartsWith("."))
                    {
                        name += ".";
                    }
                    name += method.Name;
                    if (i != 0)
                    {
                        name += "/";
                    }
                }
                else
                {
                    if (i == 0)
                    {
                        name += "?.?";
                    }
                }
            }
            return name;

        }
    }
}
