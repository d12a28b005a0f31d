// Stand-in for the DTF library's Session (Microsoft.Deployment.WindowsInstaller), which is a handle to
// a running Windows Installer session in msi.dll: here the properties, run modes and package live in
// memory. The stand-in runs no standard action.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    public sealed class Session
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();
        private readonly HashSet<InstallRunMode> modes = new HashSet<InstallRunMode>();

        /// <summary>Stand-in only: a session over an in-memory package, its properties taken from the Property table.</summary>
        public Session(Database database)
        {
            Database = database;
            if (database.Tables["Property"] == null)
                return;
            using (var view = database.OpenView("SELECT `Property`, `Value` FROM `Property`"))
            {
                view.Execute();
                foreach (var row in view)
                    this[row.GetString(1)] = row.GetString(2);
            }
        }

        public Database Database { get; }

        /// <summary>A property's value; "" when it is not set. Setting "" removes it.</summary>
        public string this[string property]
        {
            get => properties.TryGetValue(property, out string value) ? value : "";
            set
            {
                if (string.IsNullOrEmpty(value))
                    properties.Remove(property);
                else
                    properties[property] = value;
            }
        }

        /// <summary>The package's own value from its Property table, "" when it has none.</summary>
        public string GetProductProperty(string property)
        {
            if (Database.Tables["Property"] == null)
                return "";
            using (var view = Database.OpenView("SELECT `Value` FROM `Property` WHERE `Property` = ?"))
            {
                view.Execute(new Record(property));
                return view.Fetch()?.GetString(1) ?? "";
            }
        }

        public bool GetMode(InstallRunMode mode) => modes.Contains(mode);

        public void SetMode(InstallRunMode mode, bool value)
        {
            if (value)
                modes.Add(mode);
            else
                modes.Remove(mode);
        }

        /// <summary>The directory's path, which the installer keeps in the property named after it.</summary>
        public string GetTargetPath(string directory)
        {
            string path = this[directory];
            return path.Length > 0 ? path : throw new ArgumentException("Unknown directory: " + directory);
        }

        /// <summary>Replaces each [PROPERTY] with its value.</summary>
        public string Format(string format) => Regex.Replace(format, @"\[([^\[\]]+)\]", m => this[m.Groups[1].Value]);

        public bool EvaluateCondition(string condition) => new Condition(this, condition).Evaluate();

        public void DoAction(string action)
        {
            Log("DoAction " + action + ": the stand-in runs no standard action.");
        }

        public void Log(string msg)
        {
            Trace.WriteLine(msg);
        }
    }
}
