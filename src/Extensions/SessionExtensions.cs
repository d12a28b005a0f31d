/*
 * Wraps DTF's Session and Database in calls for the wizard, most of which turn installer errors
 * and missing values into defaults instead of exceptions. Property reads go through SafeProp, so a
 * property that is unset and one whose read throws both end at the caller's default, and the
 * typed, list and preselection helpers build on it. The Database helpers open SQL views and copy
 * out what they need before the view and its records are disposed. The action helpers run a
 * standard action with its errors dropped and then read the properties it set, so their answers
 * depend on that action having run on this session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Deployment.WindowsInstaller;

namespace EmbeddedUI.Extensions
{
    /// <summary>
    /// Installer session and package reads for the wizard. Members named Safe or Try, and those whose
    /// callers expect a default, swallow installer errors.
    /// </summary>
    public static class SessionExtensions
    {
        // Feature requests that can be given on the command line at launch.
        static readonly string[] PreselectProps = { "ADDLOCAL", "ADDSOURCE", "ADDDEFAULT", "REMOVE", "REINSTALL", "ADVERTISE" };

        /// <summary>
        /// A value that IsDefined rejects gives def, just as a read that throws does, so callers
        /// cannot tell an unset property from a failed read.
        /// </summary>
        public static string SafeProp(this Session session, string name, string def = "")
        {
            try
            {
                string value = session[name];
                return value.IsDefined() ? value : def;
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>
        /// SafeProp is called without def, so an unset property reaches ToNumberSafe as the empty
        /// string, and it is ToNumberSafe that falls back to def; the int.MinValue and int.MaxValue
        /// bounds admit the whole int range.
        /// </summary>
        public static int SafeIntProp(this Session session, string name, int def = 0)
        {
            return session.SafeProp(name).ToNumberSafe(def, int.MinValue, int.MaxValue);
        }

        public static bool IsDefinedProp(this Session session, string name)
        {
            return session.SafeProp(name).IsDefined();
        }

        /// <summary>A ';'-separated property such as PATCH; empty when unset.</summary>
        public static string[] SafeListProp(this Session session, string name)
        {
            // Splits SafeProp's result, so a property that cannot be read is split as the empty
            // string rather than throwing.
            return session.SafeProp(name).SplitNonEmpty(';');
        }

        /// <summary>The session's value, else the package's own.</summary>
        public static string SessionOrProductProp(this Session session, string name)
        {
            // The session is asked first, so a value given at launch or set by an action wins over
            // the package's; the package is asked only when the session's value is not defined.
            string value = session.SafeProp(name);
            if (value.NotDefined())
            {
                try
                {
                    // A failing GetProductProperty leaves value as SafeProp gave it.
                    value = session.GetProductProperty(name) ?? "";
                }
                catch (Exception) { }
            }
            return value;
        }

        public static bool IsInstalled(this Session session)
        {
            // Windows Installer sets Installed when the product is already on the machine, so this
            // separates maintenance runs from first installs.
            return session.IsDefinedProp("Installed");
        }

        public static bool IsAdminMode(this Session session)
        {
            try
            {
                // An error from GetMode counts as not being in administrative mode.
                return session.GetMode(InstallRunMode.Admin);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Each feature request given at launch, split into its feature ids.</summary>
        public static Dictionary<string, string[]> QueryPreselected(this Session session)
        {
            var map = new Dictionary<string, string[]>();
            // Only requests that hold a value become keys, so a caller can use ContainsKey to
            // learn which was given; each value is split on commas into feature ids.
            foreach (string name in PreselectProps.Where(session.IsDefinedProp))
            {
                map[name] = session.SafeProp(name).SplitNonEmpty(',');
            }
            return map;
        }

        public static bool IsPreselectedProps(this Session session)
        {
            return PreselectProps.Any(session.IsDefinedProp);
        }

        public static int GetInstallLevel(this Session session)
        {
            return session.SafeIntProp("INSTALLLEVEL", 1);
        }

        public static string ResolveTargetPath(this Session session, string directory)
        {
            try
            {
                // A null path and an error, such as a directory the package lacks or folders not
                // yet costed, both give the empty string, so callers test for empty rather than
                // catch.
                return session.GetTargetPath(directory) ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static long GetMsiFileSize(this Session session)
        {
            // OriginalDatabase holds the path of the package being run, and that path's file size
            // is read through GetPathFileSize.
            return session.SafeProp("OriginalDatabase").GetPathFileSize();
        }

        /// <summary>The dotted version in a patch file's name: "Product_5.2.1.msp" gives "5.2.1"; null when none.</summary>
        public static string TryExtractPatchVersion(string patchPath)
        {
            try
            {
                // Only dotted runs match, and the last one wins: "App2_5.2.1.msp" gives "5.2.1"
                // because the lone "2" has no dot, and "Tool_1.0_to_1.1.msp" gives "1.1". A null
                // path throws inside Regex.Matches and ends in the catch as null.
                var versions = Regex.Matches(Path.GetFileNameWithoutExtension(patchPath), @"\d+(\.\d+)+");
                return versions.Count > 0 ? versions[versions.Count - 1].Value : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The Data stream of the table's row with that Name, copied; null when absent.</summary>
        public static Stream FetchData(this Database db, string table, string name)
        {
            try
            {
                // The name is bound through a record rather than pasted into the SQL, so quotes in
                // it do not break the query.
                using (var view = db.OpenView($"SELECT `Data` FROM `{table}` WHERE `Name` = ?"))
                {
                    view.Execute(new Record(name));
                    using (var rec = view.Fetch())
                    {
                        if (rec == null)
                            return null;
                        // The blob is copied into memory because the record's stream is disposed
                        // with the record and view when this method returns; the caller owns the
                        // copy, and Position is rewound so it reads from the start.
                        var copy = new MemoryStream();
                        using (var data = rec.GetStream(1))
                        {
                            data.CopyTo(copy);
                        }
                        copy.Position = 0;
                        return copy;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The table's key column mapped to the column given; skipEmpty leaves out rows whose value is empty.</summary>
        public static Dictionary<string, string> FetchPairs(this Database db, string table, string column, bool skipEmpty)
        {
            var pairs = new Dictionary<string, string>();
            // A package without the table gives an empty map; unlike the Safe members, errors from
            // the query itself propagate.
            var info = db.Tables[table];
            if (info == null)
                return pairs;

            // Only the first primary-key column becomes the key, so rows that share it overwrite
            // one another and the last row read wins.
            using (var view = db.OpenView($"SELECT `{info.PrimaryKeys[0]}`, `{column}` FROM `{table}`"))
            {
                view.Execute();
                foreach (var rec in view)
                {
                    // Each record the view hands out is disposed once its two fields are read.
                    using (rec)
                    {
                        string value = rec.GetString(2);
                        if (!skipEmpty || value.IsDefined())
                            pairs[rec.GetString(1)] = value;
                    }
                }
            }
            return pairs;
        }

        public static bool IsTableNotEmpty(this Database db, string table)
        {
            // CountRows is only reached for a table the package has.
            return db.Tables[table] != null && db.CountRows(table) > 0;
        }

        /// <summary>First field of the first row; def when there is none or on error.</summary>
        public static string SafeFetchStr(this Session session, string sql, string def = "")
        {
            try
            {
                // The null cast picks the ExecuteScalar overload that takes a Record, meaning no
                // parameters; a query with no row or an error gives def, while a field that is
                // present goes through ToSafeStr.
                return session.Database.ExecuteScalar(sql, (Record)null).ToSafeStr();
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>The first row's two fields; a pair of nulls when there is no row.</summary>
        public static Tuple<string, string> FetchPair(this Session session, string sql)
        {
            try
            {
                // Any error, an invalid query included, falls through to the pair of nulls, so
                // callers cannot tell a failure from a query with no row.
                using (var view = session.Database.OpenView(sql))
                {
                    view.Execute();
                    using (var rec = view.Fetch())
                    {
                        if (rec != null)
                            return Tuple.Create(rec.GetString(1), rec.GetString(2));
                    }
                }
            }
            catch (Exception) { }
            return Tuple.Create<string, string>(null, null);
        }

        public static bool IsActionSequenced(this Session session, string table, string action)
        {
            try
            {
                // Gives true when the action has a row in the given sequence table; no row, a
                // missing table or any query error all give false.
                return session.Database.ExecuteScalar($"SELECT `Action` FROM `{table}` WHERE `Action` = ?", new Record(action)) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void SafeInvokeAction(this Session session, string action)
        {
            try
            {
                // Failures of the action are dropped, so a caller learns its effect only from the
                // properties it sets.
                session.DoAction(action);
            }
            catch (Exception) { }
        }

        public static void AppSearch(this Session session)
        {
            // AppSearch fills properties from the package's search tables; it runs here with its
            // errors dropped.
            session.SafeInvokeAction("AppSearch");
        }

        /// <summary>Runs FindRelatedProducts; true when it set a property named in the Upgrade table.</summary>
        public static bool FindRelatedProducts(this Session session)
        {
            session.SafeInvokeAction("FindRelatedProducts");
            try
            {
                // FindRelatedProducts sets an ActionProperty from Upgrade when it finds a related
                // product, so any of them being defined afterwards means a match; a package
                // without an Upgrade table ends in the catch as false.
                return session.Database.ExecuteStringQuery("SELECT `ActionProperty` FROM `Upgrade`", (Record)null).Any(session.IsDefinedProp);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Makes VersionNT64 tell the real OS, so launch conditions judge it.</summary>
        public static void FixOsVersionProps(this Session session)
        {
            // On a 64-bit OS VersionNT64 takes VersionNT's value, for example 603 gives 603, and
            // otherwise it is cleared; conditions evaluated afterwards, such as those in
            // LaunchConditions, see the new value.
            session["VersionNT64"] = Environment.Is64BitOperatingSystem ? session.SafeProp("VersionNT") : "";
        }

        /// <summary>An error with the formatted description for each launch condition that is false.</summary>
        public static List<Tuple<MessageIcon, string>> LaunchConditions(this Session session)
        {
            var messages = new List<Tuple<MessageIcon, string>>();
            // A package without a LaunchCondition table yields no messages; errors from the view
            // or from EvaluateCondition are not caught.
            if (session.Database.Tables["LaunchCondition"] == null)
                return messages;

            using (var view = session.Database.OpenView("SELECT `Condition`, `Description` FROM `LaunchCondition`"))
            {
                view.Execute();
                foreach (var rec in view)
                {
                    using (rec)
                    {
                        // Every row is checked, so several false conditions give several messages
                        // in the order the view returns them; Format resolves bracketed references
                        // in the Description.
                        if (!session.EvaluateCondition(rec.GetString(1)))
                            messages.Add(Tuple.Create(MessageIcon.Error, session.Format(rec.GetString(2))));
                    }
                }
            }
            return messages;
        }

        public static void TryLog(this Session session, string line)
        {
            try
            {
                // Logging failures are dropped so that a log line cannot stop the wizard.
                session.Log(line);
            }
            catch (Exception) { }
        }
    }
}
