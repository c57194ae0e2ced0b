// Stand-in for the host's database library (Sysatro.Dorvoza.DatLib): TDatabase reads and writes ODBC
// tables as records (TRecord: column -> value), values as parameters; Error is null after an operation
// that worked, else its message (and null, false or -1 comes back). Compress zips texts; Encryption: MD5.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Sysatro.Dorvoza.DatLib
{
    // How Store writes a record; eStoreOnly and eStoreIfEntry are old names of Insert and Update.
    public enum EStoreMode
    {
        Auto, Insert, Update, UpdateOnly, StoreObject, Xlsx,
        eStoreOnly = Insert, eStoreIfEntry = Update
    }

    // Key/value pairs in the order added; a missing key reads as default, writing adds it.
    public class KeyedList<TKey, TValue> : List<KeyValuePair<TKey, TValue>>
    {
        private readonly IEqualityComparer<TKey> comparer;

        public KeyedList(IEqualityComparer<TKey> comparer = null) { this.comparer = comparer ?? EqualityComparer<TKey>.Default; }

        public IEnumerable<TKey> Keys { get { return this.Select(i => i.Key); } }

        public TValue this[TKey key]
        {
            get { int i = IndexOf(key); return i < 0 ? default(TValue) : this[i].Value; }
            set
            {
                int i = IndexOf(key);
                if (i < 0) Add(new KeyValuePair<TKey, TValue>(key, value));
                else this[i] = new KeyValuePair<TKey, TValue>(this[i].Key, value);
            }
        }

        private int IndexOf(TKey key) { return FindIndex(i => comparer.Equals(i.Key, key)); }

        public bool ContainsKey(TKey key) { return IndexOf(key) >= 0; }

        public void Add(TKey key, TValue value) { this[key] = value; }

        public bool Remove(TKey key)
        {
            int i = IndexOf(key);
            if (i >= 0) RemoveAt(i);
            return i >= 0;
        }

        public void MoveFirst(TKey key)
        {
            int i = IndexOf(key);
            if (i <= 0) return;
            var item = this[i];
            RemoveAt(i);
            Insert(0, item);
        }

        // Writes every pair of source into target; nothing when either is null.
        public static void Update(KeyedList<TKey, TValue> target, KeyedList<TKey, TValue> source)
        {
            if (target == null || source == null || ReferenceEquals(target, source)) return;
            foreach (var item in source) target[item.Key] = item.Value;
        }
    }

    // One row: column name (any case) -> value (null for NULL).
    public class TRecord : KeyedList<string, object>
    {
        public TRecord() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    public static class TOdbc
    {
        // The reader's row (a repeated column: the first); whole numbers as Int32 when they fit.
        public static TRecord Record(IDataRecord reader)
        {
            var record = new TRecord();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (!record.ContainsKey(reader.GetName(i))) record.Add(reader.GetName(i), Plain(reader.GetValue(i)));
            }
            return record;
        }

        internal static object Plain(object value)
        {
            switch (value)
            {
                case null: case DBNull _: return null;
                case long l: return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case short _: case byte _: case sbyte _: case ushort _: return Convert.ToInt32(value);
                case decimal m: return m == Math.Floor(m) && m >= int.MinValue && m <= int.MaxValue ? (object)(int)m : (double)m;
                case float f: return (double)f;
                case byte[] b: return Encoding.UTF8.GetString(b);
                default: return value;
            }
        }
    }

    public class TDatabase
    {
        public string Connection { get; }

        public string Error { get; set; }

        public TDatabase(string connection) { Connection = connection ?? ""; }

        // The driver named in the connection string ("SQLite3"), "" when none.
        public string Driver { get { return Regex.Match(Connection, @"(?i)(^|;)\s*Driver\s*=\s*\{?([^;}]*)").Groups[2].Value.Trim(); } }

        // True when the driver's name holds id ("SQLITE", "MYSQL"), any case.
        public bool DriverID(string id) { return Driver.ToUpperInvariant().Contains((id ?? "").ToUpperInvariant()); }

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
            foreach (object value in values ?? Enumerable.Empty<object>())
            {
                var p = new OdbcParameter { ParameterName = "?" };
                switch (value)
                {
                    case null: case DBNull _: p.Value = DBNull.Value; break;
                    case bool b: p.OdbcType = OdbcType.Int; p.Value = b ? 1 : 0; break;
                    case string s: p.OdbcType = OdbcType.NVarChar; p.Size = Math.Max(1, s.Length); p.Value = s; break;
                    case DateTime d: p.OdbcType = OdbcType.NVarChar; p.Value = d.ToString("yyyy-MM-dd HH:mm:ss"); break;
                    default: p.Value = value; break;
                }
                comm.Parameters.Add(p);
            }
            return comm;
        }

        private static int NonQuery(OdbcConnection c, OdbcTransaction t, string sql, IEnumerable<object> values)
        {
            using (var comm = Command(c, t, sql, values)) return comm.ExecuteNonQuery();
        }

        private static List<TRecord> Read(OdbcConnection conn, OdbcTransaction tran, string sql, IEnumerable<object> values, int max = 0)
        {
            var list = new List<TRecord>();
            using (var comm = Command(conn, tran, sql, values))
            using (var reader = comm.ExecuteReader())
            {
                while ((max <= 0 || list.Count < max) && reader.Read()) list.Add(TOdbc.Record(reader));
            }
            return list;
        }

        private static TRecord ReadOne(OdbcConnection c, OdbcTransaction t, string table, string column, object value)
        {
            return Read(c, t, "SELECT * FROM " + table + " WHERE " + column + " = ?", new[] { value }, 1).FirstOrDefault();
        }

        public int Execute(string sql) { return Run((c, t) => NonQuery(c, t, sql, null), -1); }

        public TRecord QueryOne(string sql) { return Run((c, t) => Read(c, t, sql, null, 1).FirstOrDefault(), null); }

        // The first row of table (or a join) whose columns equal every value of filter (null: IS NULL).
        public TRecord Select(string table, TRecord filter)
        {
            var values = new List<object>();
            var where = (filter ?? new TRecord()).Select(i =>
            {
                if (i.Value == null) return i.Key + " IS NULL";
                values.Add(i.Value);
                return i.Key + " = ?";
            }).ToList();
            string sql = "SELECT * FROM " + table + (where.Count == 0 ? "" : " WHERE " + string.Join(" AND ", where));
            return Run((c, t) => Read(c, t, sql, values, 1).FirstOrDefault(), null);
        }

        // The rows of table (or a join). With useFilter every non-null value of filter restricts
        // them (a text by LIKE, * for %; else =); each column of hidden must equal its value or be NULL;
        // condition is SQL added as given; order the ORDER BY list, max (above 0) the most rows, fields the
        // columns (null: all).
        public List<TRecord> List(string table, TRecord filter = null, string order = null, bool useFilter = true,
                                  int max = 0, string[] fields = null, TRecord hidden = null, string condition = null)
        {
            var values = new List<object>();
            var where = new List<string>();
            foreach (var item in useFilter && filter != null ? filter : Enumerable.Empty<KeyValuePair<string, object>>())
            {
                if (item.Value == null) continue;
                where.Add(item.Key + (item.Value is string ? " LIKE ?" : " = ?"));
                values.Add(item.Value is string s ? s.Replace('*', '%') : item.Value);
            }
            foreach (var item in hidden ?? Enumerable.Empty<KeyValuePair<string, object>>())
            {
                where.Add("(" + item.Key + " = ? OR " + item.Key + " IS NULL)");
                values.Add(item.Value);
            }
            if (!string.IsNullOrWhiteSpace(condition)) where.Add("(" + condition + ")");

            bool top = max > 0 && DriverID("SQL SERVER");
            if (top) values.Insert(0, max);
            string sql = "SELECT " + (top ? "TOP (?) " : "") + (fields == null || fields.Length == 0 ? "*" : string.Join(", ", fields))
                       + " FROM " + table;
            if (where.Count > 0) sql += " WHERE " + string.Join(" AND ", where);
            if (!string.IsNullOrWhiteSpace(order)) sql += " ORDER BY " + order;
            if (max > 0 && !top) { sql += " LIMIT ?"; values.Add(max); }
            return Run((c, t) => Read(c, t, sql, values), null);
        }

        // Writes record into table; the stored row as read back, null on failure. key: the key
        // column (null: see KeyOf). Insert adds a row (a key of null or 0 left to the database); Update,
        // Auto and StoreObject change the row with the record's key, or add one; UpdateOnly only changes;
        // Xlsx matches on the name column (table + "Name") when the record holds it, else as Update.
        public TRecord Store(string table, TRecord record, string key = null, EStoreMode mode = EStoreMode.Auto,
                             OdbcConnection conn = null, OdbcTransaction tran = null)
        {
            if (record == null || record.Count == 0) { Error = "Empty record for table " + table; return null; }
            key = key ?? KeyOf(record);
            return Run((c, t) => Store(c, t, table, record, key, mode), null, conn, tran);
        }

        private TRecord Store(OdbcConnection c, OdbcTransaction t, string table, TRecord record, string key, EStoreMode mode)
        {
            string match = mode == EStoreMode.Xlsx && record[table + "Name"] != null ? table + "Name" : key;
            object matchValue = record[match];
            if (mode != EStoreMode.Insert && HasValue(matchValue) && ReadOne(c, t, table, match, matchValue) != null)
            {
                var set = record.Where(i => !string.Equals(i.Key, match, StringComparison.OrdinalIgnoreCase)).ToList();
                if (set.Count > 0)
                {
                    NonQuery(c, t, "UPDATE " + table + " SET " + string.Join(", ", set.Select(i => i.Key + " = ?")) + " WHERE " + match + " = ?",
                             set.Select(i => i.Value).Concat(new[] { matchValue }));
                }
                return ReadOne(c, t, table, match, matchValue);
            }
            if (mode == EStoreMode.UpdateOnly)
            {
                throw new InvalidOperationException("No " + table + " row with " + key + " = " + (matchValue ?? "NULL"));
            }
            bool keyGiven = HasValue(record[key]);
            var cols = record.Where(i => keyGiven || !string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase)).ToList();
            NonQuery(c, t, "INSERT INTO " + table + " (" + string.Join(", ", cols.Select(i => i.Key)) + ") VALUES ("
                         + string.Join(", ", cols.Select(i => "?")) + ")", cols.Select(i => i.Value));
            return ReadOne(c, t, table, key, keyGiven ? record[key] : NewID(c, t, table, key));
        }

        private object NewID(OdbcConnection c, OdbcTransaction t, string table, string key)
        {
            string sql = DriverID("SQLITE") ? "SELECT last_insert_rowid()"
                       : DriverID("MYSQL") || DriverID("MARIADB") ? "SELECT LAST_INSERT_ID()"
                       : DriverID("SQL SERVER") ? "SELECT @@IDENTITY"
                       : "SELECT MAX(" + key + ") FROM " + table;
            using (var comm = Command(c, t, sql, null)) return TOdbc.Plain(comm.ExecuteScalar());
        }

        // Deletes the row of table with record's key (see KeyOf); false on failure.
        public bool Delete(string table, TRecord record)
        {
            if (record == null || record.Count == 0) { Error = "Empty record for table " + table; return false; }
            string key = KeyOf(record);
            return Run((c, t) => { NonQuery(c, t, "DELETE FROM " + table + " WHERE " + key + " = ?", new[] { record[key] }); return true; }, false);
        }

        // The key column of a record: the first ...ID column that is not a Ref...ID, else the first.
        private static string KeyOf(TRecord record)
        {
            return record.Keys.FirstOrDefault(n => n.EndsWith("ID", StringComparison.OrdinalIgnoreCase)
                                                && !n.StartsWith("Ref", StringComparison.OrdinalIgnoreCase)) ?? record.Keys.First();
        }

        private static bool HasValue(object value)
        {
            return value != null && !((value is int || value is long || value is short || value is double || value is float || value is decimal)
                                      && Convert.ToDouble(value) == 0);
        }
    }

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

        // Plain XML (starting with <) comes back as it is.
        public static string UnZip(string zipped)
        {
            if (zipped == null || zipped.TrimStart().StartsWith("<")) return zipped;
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(zipped)), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public static class Encryption
    {
        public static string CalculateMD5Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")).Select(b => b.ToString("X2")));
            }
        }
    }
}
