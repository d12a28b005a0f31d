// Stand-in for the DTF library's Record (Microsoft.Deployment.WindowsInstaller), which wraps an
// msi.dll record handle: here the fields live in memory. Field 0 is the format string.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class Record : IDisposable
    {
        private readonly object[] fields;

        public Record(int fieldCount)
        {
            fields = new object[fieldCount + 1];
        }

        public Record(params object[] fields)
            : this(fields.Length)
        {
            fields.CopyTo(this.fields, 1);
        }

        public int FieldCount => fields.Length - 1;

        public string FormatString
        {
            get => GetString(0);
            set => this[0] = value;
        }

        public object this[int field]
        {
            get => fields[CheckField(field)];
            set => fields[CheckField(field)] = value;
        }

        /// <summary>"" for a null field.</summary>
        public string GetString(int field) => Convert.ToString(this[field], CultureInfo.InvariantCulture) ?? "";

        /// <summary>0 for a null field or one that holds no integer.</summary>
        public int GetInteger(int field)
        {
            object value = this[field];
            if (value is int || value is short)
                return Convert.ToInt32(value);
            int.TryParse(value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number);
            return number;
        }

        public Stream GetStream(int field)
        {
            object value = this[field];
            return value as Stream ?? new MemoryStream((byte[])value ?? new byte[0], false);
        }

        /// <summary>
        /// Fills [1], [2]… of the format string from the fields; without a format string each field is
        /// listed as "n: value".
        /// </summary>
        public override string ToString()
        {
            string format = FormatString;
            if (format.Length > 0)
                return Regex.Replace(format, @"\[(\d+)\]", m => GetField(int.Parse(m.Groups[1].Value)));

            var text = new StringBuilder();
            for (int i = 1; i <= FieldCount; i++)
                text.Append(i).Append(": ").Append(GetString(i)).Append(' ');
            return text.ToString();
        }

        public void Dispose()
        {
        }

        private string GetField(int field) => field <= FieldCount ? GetString(field) : "";

        private int CheckField(int field)
        {
            if (field < 0 || field > FieldCount)
                throw new ArgumentOutOfRangeException(nameof(field));
            return field;
        }
    }
}
