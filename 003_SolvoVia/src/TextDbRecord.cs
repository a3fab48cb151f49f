/*
 * Parses the text database's line format, in which each line is one record with the key before the
 * first tab and the value after it. Records are read sequentially from any stream offset.
 * Query.ReadAll moves a nonzero offset forward to the next record boundary and reports where that
 * record starts, which TextDbFile's binary search probes depend on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SolvoVia.Common;

namespace SolvoVia
{
    partial class TextDb
    {
        public class TextDbRecord : IComparable<TextDbRecord>
        {
            public readonly string key;
            public readonly string value;

            public override string ToString()
            {
                return "TextDbRecord<" + key + ">";
            }

            /// <summary>
            /// Only the first tab splits the key from the value; later tabs stay in the value,
            /// where DocumentApi splits id lists on them.
            /// </summary>
            public const char VALUE_SEPARATOR = '\t';
            public const char RECORD_SEPARATOR = '\n';

            private TextDbRecord(string key, string value)
            {
                this.key = key;
                this.value = value;
            }

            public int CompareTo(TextDbRecord other)
            {
                // Uses string.CompareTo, not the file's KeyComparer.
                return key.CompareTo(other.key);
            }
            
            public static IEnumerable<TextDbRecord> ReadAll(Stream file)
            {
                var reader = new Query(file);
                foreach (var record in reader.ReadAll(0))
                    yield return record;
            }

            public static IEnumerable<TextDbRecord> ReadAll(Stream file, long position)
            {
                var reader = new Query(file);
                foreach (var record in reader.ReadAll(position))
                    yield return record;
            }

            public class Query
            {
                private readonly Stream file;
                public long recordStartPosition;

                public Query(Stream file)
                {
                    this.file = file;
                }

                public IEnumerable<TextDbRecord> ReadAll(long position = 0)
                {
                    file.Position = position;
                    // A nonzero start is treated as lying inside a record.
                    bool isMiddle = file.Position != 0;
                    recordStartPosition = position;
                    string line;
                    // leaveOpen keeps the shared file stream open after enumeration ends.
                    using (var streamReader = new StreamReader(file, Encoding.UTF8, false, 1024, true))
                    {
                        if (isMiddle)
                            recordStartPosition += RewindToRecord(streamReader);

                        while ((line = streamReader.ReadLine()) != null)
                        {
                            var separator = line.IndexOf(VALUE_SEPARATOR);
                            // A line with no tab becomes a key with an empty value.
                            if (separator == -1)
                            {
                                yield return new TextDbRecord(line, "");
                            }
                            else
                            {
								var key = line.Substring(0, separator);
								var value = line.Substring(separator + 1, line.Length - 1 - separator);

                                yield return new TextDbRecord(key, value);
                            }
                        }
                    }
                }

                /// <summary>
                /// Consumes characters up to and including the next newline and returns how many it
                /// read, counted as decoded characters. Example: starting at 100 with "xyz" and a
                /// newline left on that line returns 4, which makes recordStartPosition 104.
                /// </summary>
                static long RewindToRecord(StreamReader streamReader)
                {
                    int c;
                    int symbolsRead = 0;
                    while ((c = streamReader.Read()) != -1)
                    {
                        ++symbolsRead;
                        if ((char)c == RECORD_SEPARATOR)
                            break;
                    }
                    return symbolsRead;
                }
            }
        }
    }
}
