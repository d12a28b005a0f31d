/*
 * Extension helpers for the installer UI that test and reshape strings, GUIDs, versions, byte
 * sizes and file-system paths. Several build on each other: GuidEquals goes through NormalizeGuid,
 * PathEquals through PathSimplify and then PathNormalize, FieldCount through ToSafeStr, and
 * ToCmdProp through NotDefined and QuoteWrap. Most helpers return a fallback such as false, 0, -1,
 * "" or the unchanged input, either by checking for null first or by catching exceptions. ToGuid,
 * SplitNonEmpty and EqualsNO still throw on null or malformed input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EmbeddedUI.Extensions
{
    public static class StringExtensions
    {
        public static bool EqualsNO(this string value)
        {
            // The invariant culture keeps the match the same in every UI language; null input
            // throws.
            value = value.ToUpperInvariant();
            // Only whole-string matches count, so " no" with a leading space, or "N", returns
            // false.
            return value.Equals("0") || value.Equals("NO") || value.Equals("OFF") || value.Equals("DISABLE");
        }

        public static bool IsNotEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Unlike IsNotEmpty, this treats whitespace-only text such as "  " as not defined.
        /// </summary>
        public static bool IsDefined(this string value)
        {
            return (!string.IsNullOrWhiteSpace(value));
        }

        public static bool NotDefined(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Null or blank input gives "". Otherwise the value is trimmed of surrounding whitespace,
        /// then of braces, then of double quotes, upper-cased and wrapped in one pair of braces:
        /// "abc" and " {abc} " both become "{ABC}".
        /// </summary>
        public static string NormalizeGuid(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "";
            }

            string ret = value.Trim().Trim('{', '}').Trim('"').ToUpper();

            ret = "{" + ret + "}";

            return ret;
        }


        public static bool IsValidGuid(this string value)
        {
            try
            {
                // 38 is 32 hex digits plus 4 hyphens plus 2 braces, so together with the
                // leading-brace test only the braced hyphenated form passes, in either letter
                // case; null fails at IsDefined before Length is read.
                if (value.IsDefined() &&
                    value.Length == 38 && // {...}
                    value.StartsWith("{") &&
                    Guid.TryParse(value, out Guid r))
                {
                    return true;
                }
            }
            catch (Exception )
            {
            }
            return false;
        }


        /// <summary>
        /// Nothing is validated here: the Guid constructor throws on malformed or null text, so
        /// IsValidGuid is the check to run first when the input may be bad.
        /// </summary>
        public static System.Guid ToGuid(this string value)
        {
            return new System.Guid(value);
        }



        public static bool GuidEquals(this string a, string b)
        {
            // A blank value on either side, including on both, counts as unequal; otherwise both
            // sides go through NormalizeGuid, so "abc" equals "{ABC}".
            if (a.NotDefined() || b.NotDefined())
            {
                return false;
            }

            var sa = a.NormalizeGuid();
            var sb = b.NormalizeGuid();

            return sa.Equals(sb, StringComparison.OrdinalIgnoreCase);
        }

        public static int ToMajorVer(this string value )
        {
            try
            {
                // Version needs at least two numeric parts, so "10.2.3" gives 10, while "10", null
                // or non-numeric text gives -1.
                var v = new Version(value);
                return v.Major;
            }
            catch (Exception)
            {
            }
            return -1;
        }





        public static int FieldCount(this System.Version value)
        {
            if (value == null)
            {
                return 0;
            }

            return value.ToSafeStr().Count(c => c == '.') + 1;
        }


        public static System.Version Resize( this System.Version value, int n)
        {

            if (value == null)
            {
                return value;
            }


            try
            {
                // An undefined Build or Revision is -1, which the four-part constructor rejects,
                // so both are clamped to 0 to build a full four-part value first.
                var ver = new System.Version(
                    value.Major,
                    value.Minor,
                    value.Build > 0 ? value.Build : 0,
                    value.Revision > 0 ? value.Revision : 0);

                return new System.Version(ver.ToString(n));

            }
            catch (Exception)
            {
            }

            return value;
        }

        public static string ToMegabytesStr(this long bytes)
        {
            // The result rounds up to whole megabytes: 0 gives "0", 1 byte or exactly 1048576
            // gives "1", and 1048577 gives "2".
            double v = bytes / 1024.0 / 1024.0;
            v = Math.Ceiling(v );

            return v.ToString();
        }


        public static string[] SplitNonEmpty( this string value, char separator = ',' )
        {

            // Blank and whitespace-only parts are dropped, but kept parts are not trimmed: "a, ,b"
            // gives "a" and "b", while "a, b" gives "a" and " b".
            return value
                    .Split(separator)
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .ToArray();
        }




        /// <summary>
        /// Builds one name=value argument with a leading space, so results can be appended one
        /// after another. A blank name or a null value gives "". An empty or whitespace-only value,
        /// or one containing a space, is wrapped in quotes: "C:\Program Files" with name DIR gives
        /// ' DIR="C:\Program Files"'.
        /// </summary>
        public static string ToCmdProp( this string value, string name)
        {
            if(name.NotDefined() || value == null)
            {
                return "";
            }
            string prop = value.NotDefined() || value.Contains(" ") ?
                        value.QuoteWrap() : value ;

            return " " + name + "=" + prop;
        }


        public static string PathReplace(this string path, string oldValue, string newValue)
        {
            if( path == null || oldValue == null || newValue == null )
            {
                return path;
            }

            int idx;
            // Replaces every case-insensitive match, scanning from the end. After each replacement
            // the next search starts just before the match, so inserted text is never rescanned:
            // "C:\Temp\temp" with "temp" replaced by "X" gives "C:\X\X".
            for (int i = path.Length - 1; i >= 0; i = idx - 1)
            {
                if ((idx = path.LastIndexOf(oldValue, i, StringComparison.OrdinalIgnoreCase)) == -1) break;
                path = path.Remove(idx, oldValue.Length).Insert(idx, newValue);
            }

            return path;
        }


        public static string PathNormalize(this string path, bool file = false)
        {

            if (path == null)
            {
                return path;
            }

            if (path == ".")
            {
                return "";
            }

            // Forward slashes become backslashes and doubled separators collapse, so "C:/a//b/./"
            // ends up as "C:\a\b\".
            path = path.Replace("/", "\\");

            // The UNC flag must be read before the collapsing loop, because that loop also reduces
            // a leading "\\" to a single backslash.
            bool unc = path.StartsWith("\\\\");
            while (path.Contains("\\\\"))
            {
                path = path.Replace("\\\\", "\\");
            }

            // A bare root is returned without the directory suffix added below: "\" and "/" give
            // "\", and a lone "\\" gives "\\".
            if (path == "\\")
            {
                if(unc)
                {
                    return "\\\\";
                }
                return "\\";
            }


            // After collapsing, a "\\.\" device prefix reads as "\.\". It is recorded here because
            // the replacement below removes it, and it is restored as "\\." near the end, so
            // "\\.\C:\" comes back as "\\.\C:\".
            bool device = unc && path.StartsWith("\\.\\");

            path = path.TrimEnd('\\');

            path = path.Replace("\\.\\", "\\");

            if (path.StartsWith(".\\"))
            {
                path = path.Remove(0, 2);
            }

            if( path.EndsWith("\\."))
            {
                path = path.Substring(0,path.Length - 2);
            }
            
            if (device)
            {
                path = path.Insert(0, "\\\\." );
            }else
            if (unc)
            {
                // Collapsing left only one leading backslash, so adding one more restores the UNC
                // form: "//server/share" gives "\\server\share\".
                path = path.Insert(0, "\\" );
            }


            // Directory results always end in one separator unless file is true or the path is
            // empty, so "c:\blah" and "c:\blah\" compare equal afterwards.
            if (!file && path.Length > 0 && !path.EndsWith("\\"))
            {
                path += "\\";
            }

            return path;
        }


        public static string PathSimplify(this string path)
        {
            if (path == null)
            {
                return path;
            }

            // c:\blah\ => c:\blah
            // c:\blah\.\ => c:\blah
            // c:\blah\..\ => c:\blah\..           

            string ret = path.PathNormalize();
            // Drops the device prefix from drive paths so that "\\.\C:\x" and "C:\x" both simplify
            // to "C:\x\".
            if( ret.Length >= 6 && ret.StartsWith("\\\\.\\") && ret[5] == ':')
            {
                ret = ret.Remove(0, 4);
            }
            return ret;
        }


        public static bool PathEquals(this string path, string other)
        {
            // A null on either side never matches, even when both are null; otherwise the
            // simplified forms are compared ignoring case, so "C:/Temp" equals "c:\temp\".
            if (path == null || other == null)
            {
                return false;
            }

            var si = path.PathSimplify();
            var so = other.PathSimplify();
            return si.Equals(so, StringComparison.OrdinalIgnoreCase);
        }


        public static bool IsValidPathName(this string value)
        {
            // Only the text is checked: blank input is rejected, and so is any character from
            // GetInvalidPathChars; neither existence nor length is tested.
            return value.IsDefined() && value.IndexOfAny(System.IO.Path.GetInvalidPathChars()) == -1;
        }


        public static string TrimPathEnd(this string value)
        {
            if (value == null)
            {
                return value;
            }

            // Strips every trailing separator, so "C:\" becomes "C:"; FixDriveRoot turns such a
            // bare drive back into a root.
            return value.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        }


        public static string FixDriveRoot(this string value)
        {
            if (value != null)
            {
                // To Windows a bare "C:" means that drive's current directory, so the separator is
                // added to make it the root "C:\"; the same applies to "\\.\C:".
                if (value.Length == 2 && value[1] == ':')
                {
                    return value + '\\';
                }
                if (value.Length == 6 && value.StartsWith(@"\\.\") && value.EndsWith(":"))
                {
                    return value + '\\';
                }
            }
            return value;
        }

        public static string PathFolderName(this string value)
        {
            if (value == null)
            {
                return value;
            }

            // Trailing separators are removed first because GetFileName returns "" for a path
            // ending in one; this way "C:\a\b\" gives "b".
            return System.IO.Path.GetFileName(value.TrimPathEnd());
        }

        public static long GetPathFileSize(this string value)
        {
            try
            {
                // A missing file, a directory, null or an invalid path all end in the catch and
                // give 0, the same result as an empty file.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(value);
                return fileInfo.Length;
            }
            catch (Exception)
            {

            }
            return 0;
        }


        public static bool PathIsEmptyDir(this string path)
        {
            bool isEmpty = false;
            try
            {
                // An existing directory counts as empty when MoveNext finds no first entry, so the
                // folder is never listed in full. A path that is neither a folder nor a file also
                // counts as empty, an existing file does not, and any exception gives false.
                if (System.IO.Directory.Exists(path))
                {
                    var entries = System.IO.Directory.EnumerateFileSystemEntries(path);
                    if (entries != null)
                    {
                        using (IEnumerator<string> e = entries.GetEnumerator())
                        {
                            isEmpty = !e.MoveNext();
                        }
                    }
                }
                else
                if (!System.IO.File.Exists(path))
                {
                    isEmpty = true;
                }
            }
            catch (Exception)
            {
            }
            return isEmpty;
        }


        public static bool PathIsLogicalRoot(this string path)
        {
            bool ret = false;

            try
            {
                var dirInfo = new System.IO.DirectoryInfo(path);
                // Parent is null for a root such as "C:\", and the root must also exist; null or
                // invalid input gives false.
                if (dirInfo.Parent == null && dirInfo.Exists)
                {
                    ret = true;
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        static private bool IsLogicalDrive(string path)
        {
            if (path.IsDefined())
            {
                // PathNormalize adds the trailing backslash that GetLogicalDrives entries carry,
                // so both "C:" and "c:\" match "C:\".
                string name = path.PathNormalize().ToLower();
                foreach (string s in System.IO.Directory.GetLogicalDrives())
                {
                    if (name == s.ToLower())
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        public static int ToNumberSafe(this string value, int def, int min, int max)
        {
            // Returns def when the text is empty, is not an integer, or lies outside the inclusive
            // range: ("7", 5, 1, 10) gives 7, but ("15", 5, 1, 10) gives 5.
            if ( !string.IsNullOrEmpty(value) && int.TryParse(value, out int number) && number >= min && number <= max)
            {
                return number;
            }
            return def;
        }

        public static string ToSafeStr(this object value)
        {
            return value == null ? "" : value.ToString();
        }

        public static string QuoteWrap(this string value, char q = '"')
        {
            // Null stays null, while an empty value becomes just the two quote characters.
            if (value == null)
            {
                return value;
            }

            return q + value + q;
        }

    }

}
