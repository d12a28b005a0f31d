using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace EmbeddedUI.Tests
{
    /// <summary>
    /// A small package in memory on the Windows Installer stand-in, read the way EuiHandler.Initialize
    /// reads it: its lazy step builds the SessionInfo, and once the install starts the choices are
    /// committed to the session.
    /// </summary>
    internal class Package
    {
        /// <summary>
        /// Every package starts with this code. A test that needs a different installed product
        /// passes a ProductCode property, which replaces this value in the session.
        /// </summary>
        public const string ProductCode = "{6F0E1B52-7A31-4C5E-9D42-0B8C2A7E5F10}";

        public readonly Database Db = new Database();

        public Package()
        {
            Rows("Property", new[] { "Property", "Value" },
                new object[] { "ProductName", "Demo App x64" },
                new object[] { "ProductCode", ProductCode },
                new object[] { "ProductVersion", "5.2.1" });
            // INSTALLDIR lies under ProgramFilesFolder, and BinDir lies under INSTALLDIR.
            // SystemFolder hangs directly from TARGETDIR, which the cost tests use to put
            // components on the system drive instead of the install drive.
            Rows("Directory", new[] { "Directory", "Directory_Parent", "DefaultDir" },
                new object[] { "TARGETDIR", null, "SourceDir" },
                new object[] { "ProgramFilesFolder", "TARGETDIR", "." },
                new object[] { "INSTALLDIR", "ProgramFilesFolder", "Demo" },
                new object[] { "BinDir", "INSTALLDIR", "bin" },
                new object[] { "SystemFolder", "TARGETDIR", "." });
        }

        public Package Rows(string table, string[] columns, params object[][] rows)
        {
            // A table is created with the columns of the first call that names it, and later calls
            // only add rows. Their rows must therefore follow those first columns in number and
            // order.
            var info = Db.Tables[table] ?? Db.AddTable(table, columns);
            foreach (var row in rows)
                info.AddRow(row);
            return this;
        }

        public Package Feature(string id, string parent, int display, int level, int attributes = 0)
        {
            // Each feature uses its id as title, has an empty description and points to
            // INSTALLDIR.
            return Rows("Feature", new[] { "Feature", "Feature_Parent", "Title", "Description", "Display", "Level", "Directory_", "Attributes" },
                new object[] { id, parent, id, "", display, level, "INSTALLDIR", attributes });
        }

        /// <summary>A component of one feature with one key file.</summary>
        public Package Component(string id, string directory, int fileSize, string feature, string condition = null, string fileName = null)
        {
            // The key file is named "File" plus the component id and is the component's KeyPath,
            // and ComponentId stays null. A fileName may hold a short|long pair, as the shortcut
            // test uses.
            return Rows("Component", new[] { "Component", "ComponentId", "Directory_", "Attributes", "Condition", "KeyPath" },
                    new object[] { id, null, directory, 0, condition, "File" + id })
                .Rows("File", new[] { "File", "Component_", "FileName", "FileSize" },
                    new object[] { "File" + id, id, fileName ?? id + ".dll", fileSize })
                .Rows("FeatureComponents", new[] { "Feature_", "Component_" }, new object[] { feature, id });
        }

        public Package Sequence(params string[] actions)
        {
            return Rows("InstallUISequence", new[] { "Action", "Condition", "Sequence" },
                actions.Select((a, i) => new object[] { a, null, 100 + i }).ToArray());
        }

        /// <summary>A session over the package, with properties given as "NAME=value".</summary>
        public Session Start(params string[] properties)
        {
            var session = new Session(Db);
            // Empty entries are skipped, such as the one that splitting "" by '|' yields. An entry
            // without '=' would make IndexOf give -1, and Substring would throw.
            foreach (string property in properties.Where(p => p.Length > 0))
            {
                int eq = property.IndexOf('=');
                session[property.Substring(0, eq)] = property.Substring(eq + 1);
            }
            return session;
        }

        public static SessionInfo Read(Session session)
        {
            var info = new SessionInfo(session);
            info.LazyInit(session, null);
            return info;
        }

        public static void Commit(SessionInfo info, Session session)
        {
            // TryCommit runs before CommitTo writes to the session. The tests read the results
            // back from the session's properties or from CommitedProp.
            info.TryCommit();
            info.CommitTo(session);
        }
    }
}
