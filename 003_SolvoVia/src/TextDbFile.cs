/*
 * Opens one sorted text file of key and value lines and finds the records whose keys match a
 * prefix. Acquire hands out pooled instances per database, document type, indexed type and file
 * type, and each instance owns a stream and the key comparer chosen for its file. Search runs a
 * binary search over file offsets, probing the first whole record after each midpoint and
 * remembering probed keys in TextDbCache. Once the range is under 8192 positions, it scans forward
 * and yields the contiguous matches. GetFilename maps the same four values to the file's resource
 * path.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using SolvoVia.Common;

namespace SolvoVia
{
    public partial class TextDb
    {
        public class TextDbFile : IDisposable
        {
            public const string DOCUMENT_FILE_NAME = "documents";
            public const string TEXT_DB_DIR_TMP = "TextDb_tmp";
            /// <summary>
            /// Holds one pool per database, document type, indexed type and file type, and is
            /// guarded by a lock in Acquire.
            /// </summary>
            internal readonly static Dictionary<Tuple<DatabaseName, Type, Type, FileType>, InstancePool<TextDbFile>> instanceCache = new Dictionary<Tuple<DatabaseName, Type, Type, FileType>, InstancePool<TextDbFile>>();

            private readonly string cacheId;
            private readonly Stream file;
            private readonly KeyComparer keyComparer;
            private readonly FileType fileType;

            /// <summary>
            /// In index files, a key matches when it equals the prefix, or when it starts with the
            /// prefix and either searchStartsWith is set or the separator follows the prefix.
            /// Example with prefix "ab": "ab|x" gives 0, "abc" gives 1 unless searchStartsWith is
            /// set, and "aa" falls through to the comparer. Document files compare ids exactly.
            /// </summary>
            private int Compare(string key, string prefix, bool searchStartsWith)
            {
                if (fileType != FileType.DOCUMENT)
                {
                    var startsWith = keyComparer.StartsWith(key, prefix);
                    if (keyComparer.Compare(key, prefix) == 0 || (startsWith && (searchStartsWith || keyComparer.StartsWith(key, prefix + keySeparator))))
                        return 0;
                    else if (startsWith)
                        return 1;
                }
                return keyComparer.Compare(key, prefix);
            }

            private const int SEARCH_BLOCK_SIZE = 1024 * 8;

            public static InstancePool<TextDbFile>.AcquiredInstance Acquire(Type documentType, Type indexedType, FileType fileType)
            {
                return Acquire(DatabaseName.Default(), documentType, indexedType, fileType);
            }

            public static InstancePool<TextDbFile>.AcquiredInstance Acquire(DatabaseName databaseName, Type documentType, Type indexedType, FileType fileType)
            {
                InstancePool<TextDbFile> instance;

                lock(instanceCache)
                {
                    var key = Tuple.Create(databaseName, documentType, indexedType, fileType);
                    instance = instanceCache.GetOrAdd(key, () => new InstancePool<TextDbFile>(
                        () => new TextDbFile(databaseName, documentType, indexedType, fileType),
                        int.MaxValue,
                        GetFilename(documentType, indexedType, fileType).value
                    ));
                }

                // Waits synchronously for a pooled instance; the callers here release it with
                // using.
                return instance.AcquireInstance().Result;
            }

            private TextDbFile(DatabaseName databaseName, Type documentType, Type indexedType, FileType fileType)
            {
                var filename = GetFilename(databaseName, documentType, indexedType, fileType);

                // fileType and file must be set before GetComparer runs, because GetComparer reads
                // both.
                this.fileType = fileType;
                this.file = Platform.GetResourceStream(filename, ResourceMode.Open);
                this.keyComparer = GetComparer(documentType, indexedType);

                this.cacheId = filename.value;
            }

            private KeyComparer GetComparer(Type documentType, Type indexedType)
            {
                if (fileType == FileType.DOCUMENT)
                {
                    using (var reader = new StreamReader(file, Encoding.UTF8, false, 128, true))
                    {
                        string line = reader.ReadLine();
                        if (line != null && line.Length >= 2)
                        {
                            file.Position = 0;
                            // The integer order is chosen only when the first line's key is a
                            // single digit followed by a tab; the stream is then rewound so later
                            // reads start at the beginning.
                            if (char.IsDigit(line[0]) && line[1] == TextDbRecord.VALUE_SEPARATOR)
                                return Comparers.integerComparer;
                        }
                    }
                }

                return Comparers.GetComparer(documentType, indexedType);
            }

            public static Type GetIndexedType(Type type)
            {
                // For a non-string collection the element type is used, so List<Tag> and Tag[]
                // both give Tag, while string stays string.
                if (typeof(string) != type && typeof(IEnumerable).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo()))
                {
                    if (type.IsConstructedGenericType)
                        type = type.GenericTypeArguments[0];
                    else
                        type = type.GetElementType();
                }
                return type;
            }

            public static string GetFileNameForType(Type type)
            {
                type = GetIndexedType(type);
                return (type.DeclaringType?.Name).Append(".", type.Name);
            }

            public static ResourceName GetFilename(Type documentType, Type indexedType, FileType fileType, int? dumpNumber = null)
            {
                return GetFilename(DatabaseName.Default(), documentType,indexedType, fileType, dumpNumber);
            }

            public static ResourceName GetFilename(DatabaseName databaseName, Type documentType, Type indexedType, FileType fileType, int? dumpNumber = null)
            {
                // Example: a COUNT file for database eu gives TextDb, then the document type name,
                // then eu, then the indexed type name with _count.text appended. A dumpNumber
                // moves the file under TextDb_tmp and adds _3, or _dump for -1.
                var documentTypeName = GetFileNameForType(documentType);

                var directory = dumpNumber.HasValue ? TEXT_DB_DIR_TMP : TEXT_DB_DIR;
                string fileName = Path.Combine(directory, documentTypeName);

                if (!databaseName.isEmpty)
                    fileName = Path.Combine(new [] {fileName, databaseName.path});

                if (fileType == FileType.DOCUMENT)
                {
                    fileName = Path.Combine(new [] { fileName, DOCUMENT_FILE_NAME });
                    // A document file has no indexed type, and passing one fails the verification.
                    AlpDebug.Verify(indexedType == null);
                }
                else
                {
                    fileName = Path.Combine(new [] { fileName, GetFileNameForType(indexedType) });
                    if (fileType == FileType.COUNT)
                        fileName += "_count";
                    if (fileType == FileType.KEY)
                        fileName += "_key";
                }

                if (dumpNumber != null)
                    fileName += "_" + (dumpNumber != -1 ? dumpNumber.ToString() : "dump");

                fileName += ".text";

                return new ResourceName(fileName);
            }

            public enum FileType
            {
                DOCUMENT, INDEXED_PROPERTY, COUNT, KEY
            }

            public IEnumerable<KeyValuePair<string, string>> Search(string prefix, bool searchStartsWith = false)
            {
                return LowerBound(prefix, searchStartsWith).Select(r => new KeyValuePair<string, string>(r.key, r.value));
            }

            private class MatchInfo
            {
                public string firstKey = null;
                public string lastKey = null;
                public long recordCount = 0;
            }

            private IEnumerable<TextDbRecord> LowerBound(string prefix, bool searchStartsWith)
            {
                // With no prefix, every record is streamed from offset zero and the cache is not
                // used.
                if (string.IsNullOrEmpty(prefix))
                {
                    foreach (var record in TextDbRecord.ReadAll(file, 0))
                        yield return record;

                    yield break;
                }

                var fileLength = file.Length;
                // Cached probe positions narrow the starting range; without them the range is the
                // whole file.
                var nearestValues = TextDbCache.GetNearestValues(cacheId, prefix, keyComparer);
                long left = nearestValues.lower.hasValue ? nearestValues.lower.value : 0;
                long right = nearestValues.upper.hasValue ? nearestValues.upper.value : fileLength;

                while (left <= right)
                {
                    var loadTimer = System.Diagnostics.Stopwatch.StartNew();

                    if (right - left < SEARCH_BLOCK_SIZE)
                    {
                        var info = new MatchInfo();
                        foreach (var record in SearchInBlock(prefix, left, info, searchStartsWith))
                            yield return record;
                        break;
                    }

                    var middle = left + (right - left) / 2;

                    var query = new TextDbRecord.Query(file);
                    // Reading from the midpoint skips the partial line there, so the probe is the
                    // first whole record after it, and recordStartPosition gives where that record
                    // starts.
                    var centralRecord = query.ReadAll(middle).FirstOrDefault();

                    // If no record follows the midpoint, result stays 1 and the search continues
                    // in the left half.
                    int result = 1;
                    long position = middle;
                    if (centralRecord != null)
                    {
                        position = query.recordStartPosition;
                        result = Compare(centralRecord.key, prefix, searchStartsWith);
                        // The cached position is one before the record start, on the newline that
                        // ends the previous record. Reading from a nonzero position skips past the
                        // next newline, so a later search that starts there lands on this record
                        // instead of skipping it.
                        TextDbCache.Add(cacheId, centralRecord.key, position - 1, loadTimer, keyComparer);
                    }

                    if (result < 0)
                    {
                        // The probe lies below the prefix, so the next range starts inside that
                        // record, and its partial line is skipped on the next read.
                        left = position + 1;
                    }
                    else if (result > 0)
                    {
                        right = middle - 1;
                    }
                    else
                    {
                        // A matching probe may not be the first match, so the range moves left to
                        // end at it; when that would not shrink the range, right is set to left to
                        // force the block scan.
                        if ((left != middle) && (right != position))
                            right = position; //continue search in the left half
                        else
                            right = left;
                    }
                }
            }

            /// <summary>
            /// Scans whole records from leftPosition and yields the run of matches, stopping at the
            /// first non-matching record after that run.
            /// </summary>
            private IEnumerable<TextDbRecord> SearchInBlock(string prefix, long leftPosition, MatchInfo matchInfo, bool searchStartsWith)
            {
                var reader = TextDbRecord.ReadAll(file, leftPosition);
                bool firstMatch = true;
                foreach (var record in reader)
                {
                    var result = Compare(record.key, prefix, searchStartsWith);
                    // Records below the prefix are skipped, and so are keys that start with the
                    // prefix but sort before its matches. For example, with prefix "ab" and no
                    // startsWith, "abc" sorts before "ab|x" in ordinal order and has to be passed
                    // over.
                    if (result < 0 || ((result > 0) && keyComparer.StartsWith(record.key, prefix) && firstMatch))
                    {
                        matchInfo.firstKey = record.key;
                        continue;
                    }
                    if (result == 0)
                    {
                        // matchInfo records the first and last matching keys and how many matched.
                        matchInfo.recordCount++;
                        if (firstMatch)
                        {
                            firstMatch = false;
                            matchInfo.firstKey = record.key;
                        }
                        matchInfo.lastKey = record.key;
                    }

                    if (firstMatch)
                        matchInfo.lastKey = record.key;
                    // In a sorted file, no record after this first non-matching one can match.
                    if (result != 0)
                        break;

                    yield return record;
                }
            }

            public void Dispose()
            {
                file.Dispose();
            }
        }
    }
}
