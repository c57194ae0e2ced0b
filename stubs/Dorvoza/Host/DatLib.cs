// Stand-in for the host's database library (Sysatro.Dorvoza.DatLib): TDatabase reads and writes the
// tables of an ODBC database (System.Data.Odbc, e.g. "Driver=SQLite3;Database=/path/file.db") as
// records (TRecord: column name -> value, in column order) as EStoreMode says; TOdbc turns a reader's row into a record;
// KeyedList is the ordered key/value list a record is; Compress zips texts (GZip + Base64) and
// Encryption gives their MD5 hash, both for what is kept in the database (diagrams, hash codes).
// Every operation sets Error to null first and to the message when it fails (and returns null,
// false or -1). SQL that TDatabase writes itself takes the values as ODBC parameters (?).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Sysatro.Dorvoza.DatLib
{
    /// <summary>How TDatabase.Store writes a record (see Store). eStoreOnly and eStoreIfEntry are the
    /// older names of Insert and Update.</summary>
    public enum EStoreMode
    {
        Auto, Insert, Update, UpdateOnly, StoreObject, Xlsx,
        eStoreOnly = Insert, eStoreIfEntry = Update
    }

    /// <summary>A list of key/value pairs kept in the order they were added, indexed by position
    /// (the pair) and by key (the value; a missing key reads as default, writing adds it).</summary>
    public class KeyedList<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly List<KeyValuePair<TKey, TValue>> items = new List<KeyValuePair<TKey, TValue>>();
        private readonly IEqualityComparer<TKey> comparer;

        public KeyedList() : this(null) { }

        public KeyedList(IEqualityComparer<TKey> comparer)
        {
            this.comparer = comparer ?? EqualityComparer<TKey>.Default;
        }

        public int Count { get { return items.Count; } }
        public IEnumerable<TKey> Keys { get { return items.Select(i => i.Key); } }
        public IEnumerable<TValue> Values { get { return items.Select(i => i.Value); } }

        public KeyValuePair<TKey, TValue> this[int index] { get { return items[index]; } }

        public TValue this[TKey key]
        {
            get { int i = IndexOf(key); return i < 0 ? default(TValue) : items[i].Value; }
            set
            {
                int i = IndexOf(key);
                if (i < 0) items.Add(new KeyValuePair<TKey, TValue>(key, value));
                else items[i] = new KeyValuePair<TKey, TValue>(items[i].Key, value);
            }
        }

        public int IndexOf(TKey key)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (comparer.Equals(items[i].Key, key)) return i;
            }
            return -1;
        }

        public bool ContainsKey(TKey key) { return IndexOf(key) >= 0; }

        /// <summary>Adds the pair; a key already held keeps its place and takes the new value.</summary>
        public void Add(TKey key, TValue value) { this[key] = value; }

        public bool Remove(TKey key)
        {
            int i = IndexOf(key);
            if (i >= 0) items.RemoveAt(i);
            return i >= 0;
        }

        public void Clear() { items.Clear(); }

        /// <summary>Moves the pair of key to the front.</summary>
        public void MoveFirst(TKey key)
        {
            int i = IndexOf(key);
            if (i <= 0) return;
            var item = items[i];
            items.RemoveAt(i);
            items.Insert(0, item);
        }

        /// <summary>Writes every pair of source into target (replacing or adding); nothing when either is null.</summary>
        public static void Update(KeyedList<TKey, TValue> target, KeyedList<TKey, TValue> source)
        {
            if (target == null || source == null || ReferenceEquals(target, source)) return;
            foreach (var item in source.items) target[item.Key] = item.Value;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    /// <summary>One row: column name (any case) -> value (null for NULL).</summary>
    public class TRecord : KeyedList<string, object>
    {
        public TRecord() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>A copy holding the same pairs.</summary>
        public TRecord Clone()
        {
            var copy = new TRecord();
            foreach (var item in this) copy.Add(item.Key, item.Value);
            return copy;
        }
    }

    /// <summary>Rows of ODBC readers as records.</summary>
    public static class TOdbc
    {
        /// <summary>The reader's current row. Whole numbers that fit come as Int32, other numbers as Double.</summary>
        public static TRecord Record(IDataRecord reader)
        {
            var record = new TRecord();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                if (record.ContainsKey(name)) continue;   // a join's repeated column: the first one counts
                record.Add(name, reader.IsDBNull(i) ? null : Plain(reader.GetValue(i)));
            }
            return record;
        }

        internal static object Plain(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is long l) return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
            if (value is short || value is byte || value is sbyte || value is ushort) return Convert.ToInt32(value);
            if (value is decimal m) return m == Math.Floor(m) && m >= int.MinValue && m <= int.MaxValue ? (object)(int)m : (double)m;
            if (value is float f) return (double)f;
            if (value is byte[] b) return Encoding.UTF8.GetString(b);
            return value;
        }
    }

    /// <summary>A database reached through ODBC.</summary>
    public class TDatabase
    {
        /// <summary>The ODBC connection string.</summary>
        public string Connection { get; set; }

        /// <summary>Message of the last failed operation, null after one that worked.</summary>
        public string Error { get; set; }

        public TDatabase(string connection)
        {
            Connection = connection ?? "";
        }

        /// <summary>The driver named in the connection string ("SQLite3"), "" when none.</summary>
        public string Driver
        {
            get
            {
                foreach (string part in Connection.Split(';'))
                {
                    int eq = part.IndexOf('=');
                    if (eq > 0 && part.Substring(0, eq).Trim().Equals("Driver", StringComparison.OrdinalIgnoreCase))
                        return part.Substring(eq + 1).Trim().Trim('{', '}');
                }
                return "";
            }
        }

        /// <summary>True when the driver's name holds id ("SQLITE", "MYSQL", "SQL SERVER"), any case.</summary>
        public bool DriverID(string id)
        {
            return Driver.ToUpperInvariant().Contains((id ?? "").ToUpperInvariant());
        }

        #region running SQL

        private T Run<T>(Func<OdbcConnection, OdbcTransaction, T> work, T failed, OdbcConnection conn = null, OdbcTransaction tran = null)
        {
            Error = null;
            try
            {
                if (conn != null) return work(conn, tran);
                using (var own = new OdbcConnection(Connection))
                {
                    own.Open();
                    return work(own, null);
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return failed;
            }
        }

        private static OdbcCommand Command(OdbcConnection conn, OdbcTransaction tran, string sql, IEnumerable<object> values)
        {
            var comm = new OdbcCommand(sql, conn, tran);
            if (values != null)
            {
                foreach (object value in values) comm.Parameters.Add(Parameter(value));
            }
            return comm;
        }

        private static OdbcParameter Parameter(object value)
        {
            var p = new OdbcParameter { ParameterName = "?" };
            switch (value)
            {
                case null: p.Value = DBNull.Value; break;
                case bool b: p.OdbcType = OdbcType.Int; p.Value = b ? 1 : 0; break;
                case string s: p.OdbcType = OdbcType.NText; p.Size = Math.Max(1, s.Length); p.Value = s; break;
                case DateTime d: p.OdbcType = OdbcType.NVarChar; p.Value = d.ToString("yyyy-MM-dd HH:mm:ss"); break;
                default: p.Value = value is DBNull ? DBNull.Value : value; break;
            }
            return p;
        }

        private static List<TRecord> Read(OdbcConnection conn, OdbcTransaction tran, string sql, IEnumerable<object> values, int max = 0)
        {
            var list = new List<TRecord>();
            using (var comm = Command(conn, tran, sql, values))
            using (var reader = comm.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(TOdbc.Record(reader));
                    if (max > 0 && list.Count >= max) break;
                }
            }
            return list;
        }

        /// <summary>Runs a statement as given; the number of rows it changed, -1 when it fails.</summary>
        public int Execute(string sql, OdbcConnection conn = null, OdbcTransaction tran = null)
        {
            return Run((c, t) => { using (var comm = Command(c, t, sql, null)) return comm.ExecuteNonQuery(); }, -1, conn, tran);
        }

        /// <summary>The first row of a query as given, null when it has none or fails.</summary>
        public TRecord QueryOne(string sql)
        {
            return Run((c, t) => Read(c, t, sql, null, 1).FirstOrDefault(), null);
        }

        /// <summary>The rows of a query as given, null when it fails.</summary>
        public List<TRecord> Query(string sql)
        {
            return Run((c, t) => Read(c, t, sql, null), null);
        }

        #endregion
        #region records

        /// <summary>The first row of table (a table or a join) whose columns equal every value of filter
        /// (null: IS NULL); null when there is none or on failure.</summary>
        public TRecord Select(string table, TRecord filter, OdbcConnection conn = null, OdbcTransaction tran = null)
        {
            var values = new List<object>();
            string where = Equal(filter, values);
            string sql = "SELECT * FROM " + table + (where == "" ? "" : " WHERE " + where);
            return Run((c, t) => Read(c, t, sql, values, 1).FirstOrDefault(), null, conn, tran);
        }

        /// <summary>The rows of table (a table or a join), null on failure. With useFilter, every non-null
        /// value of filter restricts them: a text with LIKE (its wild cards % and _, and * for %), any other
        /// value with =. Every column of hidden must equal its value or be NULL; condition is SQL added as
        /// given. order is the ORDER BY list, max (above 0) the most rows, fields the columns (null: all).</summary>
        public List<TRecord> List(string table, TRecord filter = null, string order = null, bool useFilter = true,
                                  int max = 0, string[] fields = null, TRecord hidden = null, string condition = null)
        {
            var values = new List<object>();
            var where = new List<string>();
            if (useFilter && filter != null)
            {
                foreach (var item in filter)
                {
                    if (item.Value == null) continue;
                    if (item.Value is string s)
                    {
                        where.Add(item.Key + " LIKE ?");
                        values.Add(s.Replace('*', '%'));
                    }
                    else
                    {
                        where.Add(item.Key + " = ?");
                        values.Add(item.Value);
                    }
                }
            }
            if (hidden != null)
            {
                foreach (var item in hidden)
                {
                    where.Add("(" + item.Key + " = ? OR " + item.Key + " IS NULL)");
                    values.Add(item.Value);
                }
            }
            if (!string.IsNullOrWhiteSpace(condition)) where.Add("(" + condition + ")");

            string columns = fields == null || fields.Length == 0 ? "*" : string.Join(", ", fields);
            bool top = max > 0 && DriverID("SQL SERVER");
            string sql = "SELECT " + (top ? "TOP " + max + " " : "") + columns + " FROM " + table;
            if (where.Count > 0) sql += " WHERE " + string.Join(" AND ", where);
            if (!string.IsNullOrWhiteSpace(order)) sql += " ORDER BY " + order;
            if (max > 0 && !top) sql += " LIMIT " + max;
            return Run((c, t) => Read(c, t, sql, values), null);
        }

        /// <summary>Writes record into table and returns the stored row as read back (all its columns),
        /// null on failure. key names the key column (null: the first column named ...ID that is not a
        /// Ref...ID, else the first column). Modes: Insert (eStoreOnly) adds a row, leaving out a key of
        /// null or 0 so the database numbers it; Update (eStoreIfEntry), Auto and StoreObject change the
        /// row with the record's key, or add one when there is no such row or no key value; UpdateOnly
        /// only changes an existing row; Xlsx (imported rows) matches the row on the table's name column
        /// (table + "Name", e.g. DrugName) when the record holds it, else on the key, then changes or adds.
        /// Only the record's columns are written.</summary>
        public TRecord Store(string table, TRecord record, string key = null, EStoreMode mode = EStoreMode.Auto,
                             OdbcConnection conn = null, OdbcTransaction tran = null)
        {
            if (record == null || record.Count == 0) { Error = "Empty record for table " + table; return null; }
            key = key ?? KeyOf(record);
            return Run((c, t) => Store(c, t, table, record, key, mode), null, conn, tran);
        }

        private TRecord Store(OdbcConnection c, OdbcTransaction t, string table, TRecord record, string key, EStoreMode mode)
        {
            string match = key;
            object matchValue = record[key];
            if (mode == EStoreMode.Xlsx && record[table + "Name"] != null)
            {
                match = table + "Name";
                matchValue = record[match];
            }
            bool hasKey = matchValue != null && !(IsNumber(matchValue) && Convert.ToDouble(matchValue) == 0);

            if (mode != EStoreMode.Insert && hasKey)
            {
                var existing = Read(c, t, "SELECT * FROM " + table + " WHERE " + match + " = ?", new[] { matchValue }, 1).FirstOrDefault();
                if (existing != null)
                {
                    var set = record.Where(i => !string.Equals(i.Key, match, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (set.Count > 0)
                    {
                        string sql = "UPDATE " + table + " SET " + string.Join(", ", set.Select(i => i.Key + " = ?"))
                                   + " WHERE " + match + " = ?";
                        var values = set.Select(i => i.Value).Concat(new[] { matchValue });
                        using (var comm = Command(c, t, sql, values)) comm.ExecuteNonQuery();
                    }
                    return Read(c, t, "SELECT * FROM " + table + " WHERE " + match + " = ?", new[] { matchValue }, 1).FirstOrDefault();
                }
            }
            if (mode == EStoreMode.UpdateOnly)
            {
                throw new InvalidOperationException("No " + table + " row with " + key + " = " + (matchValue ?? "NULL"));
            }

            // Insert
            bool keyGiven = record[key] != null && !(IsNumber(record[key]) && Convert.ToDouble(record[key]) == 0);
            var cols = record.Where(i => keyGiven || !string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase)).ToList();
            string insert = "INSERT INTO " + table + " (" + string.Join(", ", cols.Select(i => i.Key)) + ") VALUES ("
                          + string.Join(", ", cols.Select(i => "?")) + ")";
            using (var comm = Command(c, t, insert, cols.Select(i => i.Value))) comm.ExecuteNonQuery();

            object id = keyGiven ? record[key] : NewID(c, t, table, key);
            return Read(c, t, "SELECT * FROM " + table + " WHERE " + key + " = ?", new[] { id }, 1).FirstOrDefault();
        }

        /// <summary>The number the database gave the row just inserted on this connection.</summary>
        private object NewID(OdbcConnection c, OdbcTransaction t, string table, string key)
        {
            string sql;
            if (DriverID("SQLITE")) sql = "SELECT last_insert_rowid()";
            else if (DriverID("MYSQL") || DriverID("MARIADB")) sql = "SELECT LAST_INSERT_ID()";
            else if (DriverID("SQL SERVER")) sql = "SELECT @@IDENTITY";
            else sql = "SELECT MAX(" + key + ") FROM " + table;
            using (var comm = Command(c, t, sql, null)) return TOdbc.Plain(comm.ExecuteScalar());
        }

        /// <summary>Deletes the row of table with record's key (see Store for key); false on failure.</summary>
        public bool Delete(string table, TRecord record, string key = null, OdbcConnection conn = null, OdbcTransaction tran = null)
        {
            if (record == null || record.Count == 0) { Error = "Empty record for table " + table; return false; }
            key = key ?? KeyOf(record);
            string sql = "DELETE FROM " + table + " WHERE " + key + " = ?";
            return Run((c, t) => { using (var comm = Command(c, t, sql, new[] { record[key] })) comm.ExecuteNonQuery(); return true; }, false, conn, tran);
        }

        /// <summary>The key column of a record: the first ...ID column that is not a Ref...ID, else the first.</summary>
        public static string KeyOf(TRecord record)
        {
            foreach (string name in record.Keys)
            {
                if (name.EndsWith("ID", StringComparison.OrdinalIgnoreCase) && !name.StartsWith("Ref", StringComparison.OrdinalIgnoreCase))
                    return name;
            }
            return record[0].Key;
        }

        private static string Equal(TRecord filter, List<object> values)
        {
            if (filter == null) return "";
            var parts = new List<string>();
            foreach (var item in filter)
            {
                if (item.Value == null) { parts.Add(item.Key + " IS NULL"); continue; }
                parts.Add(item.Key + " = ?");
                values.Add(item.Value);
            }
            return string.Join(" AND ", parts);
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is double || value is float || value is decimal;
        }

        #endregion
    }

    /// <summary>Texts zipped for storing: GZip of the UTF-8 bytes, as Base64.</summary>
    public static class Compress
    {
        public static string Zip(string text)
        {
            if (text == null) return null;
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>The text Zip gave zipped; a text that is not (plain XML, starting with &lt;) comes back as it is.</summary>
        public static string UnZip(string zipped)
        {
            if (zipped == null) return null;
            if (zipped.TrimStart().StartsWith("<")) return zipped;
            using (var input = new MemoryStream(Convert.FromBase64String(zipped)))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public static class Encryption
    {
        /// <summary>MD5 of the UTF-8 bytes as 32 upper-case hex digits.</summary>
        public static string CalculateMD5Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                return string.Concat(hash.Select(b => b.ToString("X2")));
            }
        }
    }
}
