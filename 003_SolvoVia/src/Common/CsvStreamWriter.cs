/*
 * Reads and writes separator-delimited rows. BaseCsv joins values into one line, quoting any cell
 * that holds the separator or a double quote, and splits a line back into cells with a small
 * quote-tracking state machine. CsvStreamWriter and CsvStreamReader apply those helpers to a
 * platform text resource or a caller's stream. CsvWriters keeps one open writer per key so rows
 * can be appended across calls; the first row written to a key becomes its header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace SolvoVia.Common
{
    public abstract class BaseCsv
    {
        readonly char separatorChar;
        string separator => separatorChar.ToString();
        protected BaseCsv(char separatorChar)
        {
            this.separatorChar = separatorChar;
        }

        protected string ToCsvLine(IEnumerable<object> paramObjects)
        {
            var rowData = new List<string>();
            foreach (object paramObject in paramObjects)
            {
                var cell = paramObject.ToStringOrDefault(string.Empty);
                // Only a separator or a quote triggers quoting, and inner quotes are doubled: a"b
                // becomes "a""b" and x,y becomes "x,y".
                if (cell.Contains(this.separator) || cell.Contains("\""))
                {
                    cell = '"' + cell.Replace("\"", "\"\"") + '"';
                }

                rowData.Add(cell);
            }

            return string.Join(separator, rowData);
        }

        protected string ToCsvLine(IEnumerable<string> strings)
        {
            var rowData = new List<string>();
            foreach (string str in strings)
            {
                string cell = str;
                // Quotes the same way as the object overload but uses each string directly, so
                // every element must be non-null.
                if (cell.Contains(this.separator) || cell.Contains("\""))
                {
                    cell = '"' + cell.Replace("\"", "\"\"") + '"';
                }

                rowData.Add(cell);
            }

            return string.Join(this.separator, rowData);
        }

        /// <summary>
        /// A null line returns null, which ReadToEnd takes as end of input. An empty line gives one
        /// empty cell, and n separators outside quotes give n+1 cells.
        /// </summary>
        protected List<string> FromCsvLine(string csvLine)
        {
            if (csvLine == null)
            {
                return null;
            }
            var values = new List<string>();

            string curValue = "";
            bool isInQuoted = false;
            bool prevWasClosingQuote = false;
            // A separator inside quotes stays as text. Quotes themselves enter a cell only when
            // doubled inside a quoted cell. For "a""b": the first quote opens, the second closes
            // and sets prevWasClosingQuote, the third sees that flag, appends one quote and
            // reopens, and the last closes, giving a"b.
            foreach (var c in csvLine)
            {
                if (c == separatorChar && !isInQuoted)
                {
                    values.Add(curValue);
                    curValue = "";
                    prevWasClosingQuote = false;
                    continue;
                }
                if (c == '"')
                {
                    if (prevWasClosingQuote && !isInQuoted)
                    {
                        curValue += c;
                        isInQuoted = true;
                        prevWasClosingQuote = false;
                        continue;
                    }
                    isInQuoted = !isInQuoted;
                    prevWasClosingQuote = !isInQuoted;
                    continue;
                }
                prevWasClosingQuote = false;
                curValue += c;
            }
            values.Add(curValue);

            return values;
        }
    }
    public class CsvStreamWriter : BaseCsv, IDisposable
    {
        private readonly StreamWriter stream;

        public CsvStreamWriter(string filename, char separator_ = ',') : base(separator_)
        {
            // ".csv" is appended to the name here, while CsvStreamReader opens its name unchanged.
            this.stream = Platform.GetTextResourceWriter((ResourceName)(filename + ".csv"), ResourceMode.Create);
        }

        public CsvStreamWriter(Stream stream_, bool leaveOpen, char separator_ = ',') : base(separator_)
        {
            // Writes UTF-8 through a 32 KiB buffer; leaveOpen decides whether disposing this
            // writer also disposes the caller's stream.
            this.stream = new StreamWriter(stream_, Encoding.UTF8, 1024*32, leaveOpen);
        }

        public void WriteLine(params object[] paramObjects)
        {
            this.stream.WriteLine(this.ToCsvLine(paramObjects));
            // Flushing after each row puts every line into the resource at once, at the cost of
            // one flush per row.
            this.stream.Flush();
        }

        public void WriteLine(IEnumerable<string> paramObjects)
        {
            // The strings are passed as objects, so they go through the object overload of
            // ToCsvLine.
            this.stream.WriteLine(this.ToCsvLine(paramObjects.Select(p => (object)p).ToArray()));
            this.stream.Flush();
        }

        public void Dispose()
        {
            this.stream.Dispose();
        }
    }

    public class CsvStreamReader : BaseCsv, IDisposable
    {
        private readonly StreamReader stream;

        public CsvStreamReader(string filename, char separator_ = ',') : base(separator_)
        {
            stream = Platform.GetTextResourceReader((ResourceName)filename);
        }

        public CsvStreamReader(Stream stream_, char separator_ = ',') : base(separator_)
        {
            this.stream = new StreamReader(stream_, Encoding.UTF8);
        }

        public void Dispose()
        {
            this.stream.Dispose();
        }

        public List<List<string>> ReadToEnd()
        {
            var lines = new List<List<string>>();
            List<string> line;
            while ((line = ReadLine()) != null)
            {
                lines.Add(line);
            }

            return lines;
        }

        public List<string> ReadLine()
        {
            var line = stream.ReadLine();
            return FromCsvLine(line);
        }
    }
    public class CsvWriters
    {
        /// <summary>
        /// Keys are whatever callers pass as filename or filepath, and these methods never remove
        /// or dispose an entry.
        /// </summary>
        private static readonly Dictionary<string, CsvStreamWriter> csvFileWriters = new Dictionary<string, CsvStreamWriter>();

        public static void PrintCsvFirstLine(char separator, string path, string filename, params object[] paramObjects)
        {
            // Only the first call for a key creates the file and writes its row; later calls with
            // that key write nothing, even with other values.
            if (csvFileWriters.ContainsKey(filename))
            {
                return;
            }

            Logger.Debug("Creating result file {0}", filename);
            // The key is the bare filename but the file goes to path/filename. Two paths with the
            // same filename therefore share the writer created first, and PrintCsvLine must be
            // given the bare filename to append to it.
            csvFileWriters.Add(filename, new CsvStreamWriter(Path.Combine(path, filename), separator));
            csvFileWriters[filename].WriteLine(paramObjects);
        }

        public static void PrintCsvFirstLine(string path, string filename, params object[] paramObjects)
        {
            PrintCsvFirstLine(',', path, filename, paramObjects);
        }

        public static void PrintCsvFirstLine(string filepath, params object[] paramObjects)
        {
            if (csvFileWriters.ContainsKey(filepath))
            {
                return;
            }

            Logger.Debug("Creating result file {0}", filepath);
            csvFileWriters.Add(filepath, new CsvStreamWriter(filepath, ','));
            csvFileWriters[filepath].WriteLine(paramObjects);
        }

        public static void PrintCsvLine(string filepath, params object[] paramObjects)
        {
            if (!csvFileWriters.ContainsKey(filepath))
            {
                // With no writer yet, this row becomes the file's first line.
                PrintCsvFirstLine(filepath, paramObjects);
                return;
            }

            csvFileWriters[filepath].WriteLine(paramObjects);
        }
    }
}
