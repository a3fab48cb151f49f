/*
 * Holds the shared pieces of the text database. These are the key separator with helpers for
 * joining and splitting multi-part keys, reflection over [Indexed] members that decides which
 * index and document files a type has, the attribute and interfaces that mark indexed members and
 * queryable types, and a reset for the pooled file handles. A multi-part key is its prefix parts
 * joined by '|', which is the form the file searches expect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SolvoVia.Common;
using SolvoVia.Common.Reflection;
using JetBrains.Annotations;

namespace SolvoVia
{
    public partial class TextDb
    {
        public const string TEXT_DB_DIR = "TextDb";

        /// <summary>
        /// Separates the parts of a composite key; TextDbFile treats a prefix as matching only up
        /// to this character unless a startsWith search is requested.
        /// </summary>
        private static readonly char keySeparator = '|';
        private static readonly char keySeparatorSurrogate = '#';

        private readonly static ThreadLocal<ArrayBuffer<byte>> decryptBuffer = new ThreadLocal<ArrayBuffer<byte>>(() => new ArrayBuffer<byte>(0));

        public static string JoinPrefixes(IEnumerable<string> prefixList)
        {
            // Example: ["eu","42"] gives "eu|42".
            return string.Join(keySeparator.ToString(), prefixList);
        }

        public static string[] SplitPrefixes(string key)
        {
            return key.Split(keySeparator);
        }

        public static string StringifyKey(string key)
        {
            // Replaces '|' with '#'; RestoreKey reverses this, which gives back the original key
            // only when that key held no '#'.
            return key.Replace(keySeparator, keySeparatorSurrogate);
        }

        public static string RestoreKey(string strigifiedKey)
        {
            return strigifiedKey.Replace(keySeparatorSurrogate, keySeparator);
        }

        public static IEnumerable<string> JoinToIndexableString(params IIndexable[] prefix)
        {
            // Stops at the first null argument, so (a, null, b) uses only a; the strings produced
            // by each remaining value are then concatenated.
            return prefix.TakeWhile(i => i != null).ToList().SelectMany(p => p.ToIndexedString());
        }

        public static void ResetCache()
        {
            // Empties the pool dictionary, so the next Acquire for any key builds a new pool.
            TextDbFile.instanceCache.Clear();
        }

        public static FastValueMemberInfo[] GetIndexedMembers(Type documentType)
        {
            return documentType.GetFastType().GetAllInstanceFieldsAndProperties().Where(m => m.GetCustomAttribute<Indexed>() != null).ToArray();
        }

        public static IEnumerable<TextDbFile.FileType> GetIndexedFileTypes(FastValueMemberInfo indexedMember)
        {
            return indexedMember.GetCustomAttribute<Indexed>().AssertNotNull().fileTypes;
        }

        public static bool IsDocumentFileUsed(Type documentType)
        {
            FastValueMemberInfo[] indexedMembers = GetIndexedMembers(documentType);

            // A type with no indexed members always needs the document file.
            if (indexedMembers.None())
                return true;

            // Otherwise the document file is used only when some member lists DOCUMENT, and that
            // includes members whose Indexed attribute names no file types.
            return indexedMembers.SelectMany(im => GetIndexedFileTypes(im)).Any(ft => ft == TextDbFile.FileType.DOCUMENT);
        }

        public static ResourceName[] GetDocumentFileNames(Type documentType, DatabaseName databaseName = null)
        {
            databaseName = databaseName ?? DatabaseName.Default();
            return new [] { TextDbFile.GetFilename(databaseName, documentType, null, TextDbFile.FileType.DOCUMENT) };
        }

        public static ResourceName[] GetIndexFileNames(Type documentType, DatabaseName databaseName = null)
        {
            databaseName = databaseName ?? DatabaseName.Default();
            FastValueMemberInfo[] indexedMembers = GetIndexedMembers(documentType);

            // A null member gives a null indexed type, which GetFilename requires for the document
            // file.
            Func<FastValueMemberInfo, TextDbFile.FileType, ResourceName> getFname = (m, ft) => TextDbFile.GetFilename(databaseName, documentType, m?.MemberType, ft);

            var result = new List<ResourceName>();
            foreach (var indexedMember in indexedMembers)
            {
                TextDbFile.FileType[] fileTypes = GetIndexedFileTypes(indexedMember).ToArray();

                // Files are listed per member in the order property index, count, key, with the
                // document file added last.
                if (fileTypes.Contains(TextDbFile.FileType.INDEXED_PROPERTY))
                    result.Add(getFname(indexedMember, TextDbFile.FileType.INDEXED_PROPERTY));
                if (fileTypes.Contains(TextDbFile.FileType.COUNT))
                    result.Add(getFname(indexedMember, TextDbFile.FileType.COUNT));
                if (fileTypes.Contains(TextDbFile.FileType.KEY))
                    result.Add(getFname(indexedMember, TextDbFile.FileType.KEY));
            }
            if (IsDocumentFileUsed(documentType))
                result.Add(getFname(null, TextDbFile.FileType.DOCUMENT));

            return result.ToArray();
        }

        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
        [MeansImplicitUse]
        public sealed class Indexed : Attribute
        {
            public readonly TextDbFile.FileType[] fileTypes;
            public readonly int order = 0;
            public readonly ComparerType comparerType;

            public Indexed(ComparerType comparerType = ComparerType.CASE_SENSITIVE, params TextDbFile.FileType[] fileTypes)
            {
                this.comparerType = comparerType;
                // An explicit null array means no files, while an empty params list means every
                // FileType value.
                if (fileTypes == null)
                    this.fileTypes = new TextDbFile.FileType[0];
                else
                    this.fileTypes = fileTypes.Any() ? fileTypes : EnumExt.GetValues<TextDbFile.FileType>();
            }

            public enum ComparerType
            {
                CASE_SENSITIVE,
                CASE_INSENSITIVE
            }
        }

        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
        [MeansImplicitUse]
        public sealed class PrimaryKey : Attribute
        {
        }

        public interface IIndexable
        {
            /// <summary>
            /// Returns the key parts of a value, which are joined with the separator to form the
            /// searched prefix.
            /// </summary>
            string[] ToIndexedString();
        }

        /// <summary>
        /// A document type that TextDb stores and that queries can fetch.
        /// </summary>
        public interface IQueryable
        {
        }

        public abstract class BaseIndexableString : StringHungarianBase<BaseIndexableString>
        {
            protected BaseIndexableString([NotNull] string value) : base(value)
            {
            }
        }
    }
}
