// Stand-in for the DTF library's Database, View, TableCollection and TableInfo
// (Microsoft.Deployment.WindowsInstaller), which query an .msi file through msi.dll: here the tables
// live in memory, and a view runs the SELECT forms that EmbeddedUI writes:
// SELECT col[, col...] FROM table [WHERE col = 'literal' | ? [AND ...]], names with or without back-quotes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class Database
    {
        /// <summary>Stand-in only: an empty in-memory package.</summary>
        public Database()
        {
            Tables = new TableCollection();
        }

        public TableCollection Tables { get; }

        /// <summary>Stand-in only: adds a table whose first column is its primary key.</summary>
        public TableInfo AddTable(string name, params string[] columns)
        {
            var table = new TableInfo(name, columns);
            Tables.Add(table);
            return table;
        }

        public View OpenView(string sqlFormat, params object[] args)
        {
            string sql = args == null || args.Length == 0 ? sqlFormat : string.Format(CultureInfo.InvariantCulture, sqlFormat, args);
            return new View(this, sql);
        }

        public object ExecuteScalar(string sql, Record record)
        {
            using (var view = OpenView(sql))
            {
                view.Execute(record);
                var row = view.Fetch() ?? throw new InstallerException("The query returned no rows: " + sql);
                return row[1];
            }
        }

        public IList<string> ExecuteStringQuery(string sql, Record record)
        {
            var result = new List<string>();
            using (var view = OpenView(sql))
            {
                view.Execute(record);
                foreach (var row in view)
                    for (int i = 1; i <= row.FieldCount; i++)
                        result.Add(row.GetString(i));
            }
            return result;
        }

        public int CountRows(string table) => (Tables[table] ?? throw new InstallerException("Unknown table: " + table)).Rows.Count;
    }

    public class TableCollection
    {
        private readonly List<TableInfo> tables = new List<TableInfo>();

        /// <summary>null when the package has no such table.</summary>
        public TableInfo this[string table] => tables.FirstOrDefault(t => t.Name == table);

        internal void Add(TableInfo table) => tables.Add(table);
    }

    public class TableInfo
    {
        internal readonly List<object[]> Rows = new List<object[]>();

        internal TableInfo(string name, string[] columns)
        {
            Name = name;
            ColumnNames = columns;
        }

        public string Name { get; }

        /// <summary>
        /// Only the first column is given here; DTF's TableInfo lists every primary-key column of
        /// the table, and there can be several.
        /// </summary>
        public IList<string> PrimaryKeys => new[] { ColumnNames[0] };

        public string SqlSelectString => "SELECT " + string.Join(", ", ColumnNames.Select(c => "`" + c + "`")) + " FROM `" + Name + "`";

        internal string[] ColumnNames { get; }

        /// <summary>Stand-in only: adds a row, its values in column order (string, int, byte[] or null).</summary>
        public TableInfo AddRow(params object[] values)
        {
            if (values.Length != ColumnNames.Length)
                throw new ArgumentException("Table " + Name + " has " + ColumnNames.Length + " columns.");
            Rows.Add(values);
            return this;
        }

        internal int ColumnIndex(string column)
        {
            int index = Array.IndexOf(ColumnNames, column);
            return index >= 0 ? index : throw new InstallerException("Unknown column " + column + " in table " + Name);
        }
    }

    public class View : IDisposable, IEnumerable<Record>
    {
        private const string Name = @"(?:`[^`]+`|[A-Za-z_][\w.]*)";
        /// <summary>
        /// Only SELECT with a column list and equality tests joined by AND is accepted, and
        /// anything else throws; the real library passes the SQL to msi.dll, which also runs ORDER
        /// BY, DISTINCT, joins, other operators, and INSERT, UPDATE and DELETE.
        /// </summary>
        private static readonly Regex SelectSyntax = new Regex(
            @"^\s*SELECT\s+(?<col>" + Name + @")(?:\s*,\s*(?<col>" + Name + @"))*\s+FROM\s+(?<table>" + Name + @")" +
            @"(?:\s+WHERE\s+(?:(?<key>" + Name + @")\s*=\s*(?<value>'[^']*'|\?|-?\d+)(?:\s+AND\s+|\s*$))+)?\s*$",
            RegexOptions.IgnoreCase);

        private readonly TableInfo table;
        private readonly int[] columns;
        private readonly int[] keys;
        private readonly string[] values;
        private Queue<object[]> result;

        internal View(Database database, string sql)
        {
            var match = SelectSyntax.Match(sql);
            if (!match.Success)
                throw new InstallerException("SQL query syntax invalid or unsupported: " + sql);
            string tableName = Unquote(match.Groups["table"].Value);
            table = database.Tables[tableName] ?? throw new InstallerException("Unknown table: " + tableName);
            columns = Captures(match, "col").Select(table.ColumnIndex).ToArray();
            keys = Captures(match, "key").Select(table.ColumnIndex).ToArray();
            values = match.Groups["value"].Captures.Cast<Capture>().Select(c => c.Value).ToArray();
        }

        public void Execute() => Execute(null);

        /// <summary>Selects the matching rows; each ? takes the next field of the record given.</summary>
        public void Execute(Record executeParams)
        {
            int param = 0;
            var wanted = values.Select(v => v == "?" ? executeParams.GetString(++param) : v.Trim('\'')).ToArray();
            result = new Queue<object[]>(table.Rows.Where(row => keys.Select((k, i) => row[k] != null
                && Convert.ToString(row[k], CultureInfo.InvariantCulture) == wanted[i]).All(m => m)));
        }

        /// <summary>The next row, or null when there are no more.</summary>
        public Record Fetch()
        {
            if (result == null)
                throw new InvalidOperationException("The view was not executed.");
            if (result.Count == 0)
                return null;
            object[] row = result.Dequeue();
            return new Record(columns.Select(c => row[c]).ToArray());
        }

        public IEnumerator<Record> GetEnumerator()
        {
            for (Record row = Fetch(); row != null; row = Fetch())
                yield return row;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            // Dispose only drops the pending rows, whereas DTF's View closes its msi.dll handle.
            result = null;
        }

        private static IEnumerable<string> Captures(Match match, string group) =>
            match.Groups[group].Captures.Cast<Capture>().Select(c => Unquote(c.Value));

        private static string Unquote(string name) => name.Trim('`');
    }
}
