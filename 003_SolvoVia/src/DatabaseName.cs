/*
 * Identifies a database as an ordered list of name segments, which places its files in a
 * subdirectory and forms part of cache keys. Equality compares the segments in order. The hash
 * uses only the segment count and the first segment, which stays consistent with that equality. An
 * empty list is the default database and adds no directory.
 */
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SolvoVia
{
    partial class TextDb
    {
        public class DatabaseName
        {
            [NotNull] private readonly string[] dataBaseName;

            [UsedImplicitly]
            private DatabaseName()
            {
            }

            public string path => Path.Combine(dataBaseName);

            public static DatabaseName Create(params object[] dataBaseName_)
            {
                // Each argument becomes a segment through ToString; Create("eu", 3) gives the
                // segments "eu" and "3".
                return new DatabaseName(dataBaseName_.Select(o => o.ToString()).ToArray());
            }

            public static DatabaseName Default()
            {
                return new DatabaseName(new string[] {});
            }

            [JsonConstructor]
            DatabaseName(string[] dataBaseName_)
            {
                this.dataBaseName = dataBaseName_;
            }

            public override string ToString()
            {
                // Always joins with '/', whereas path uses the platform's directory separator.
                return string.Join("/", dataBaseName);
            }

            public bool isEmpty => dataBaseName.Length == 0;

            protected bool Equals(DatabaseName other)
            {
                return dataBaseName.SequenceEqual(other.dataBaseName);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((DatabaseName) obj);
            }

            public override int GetHashCode()
            {
                if (dataBaseName.Any())
                    return dataBaseName.Length.GetHashCode() + dataBaseName[0].GetHashCode();
                return 0;
            }

            public static bool operator ==(DatabaseName left, DatabaseName right)
            {
                // The static object.Equals handles null on either side before it calls the virtual
                // Equals.
                return Equals(left, right);
            }

            public static bool operator !=(DatabaseName left, DatabaseName right)
            {
                return !Equals(left, right);
            }
        }
    }
}
