// Stand-in for Xamarin.Android (Mono.Android): Java.IO. File works on the local file system.
using System;
using System.IO;
using Android.Runtime;

namespace Java.IO
{
    public interface ISerializable : IJavaObject, IDisposable
    {
    }

    public class File : Java.Lang.Object, ISerializable
    {
        public static readonly string Separator = "/";
        public static readonly char SeparatorChar = '/';

        readonly string path;

        public File(string pathname) { path = pathname ?? throw new Java.Lang.NullPointerException(); }
        /// <summary>
        /// A null parent makes the child the path unchecked, and a null child gives the parent
        /// alone or a null path. java.io.File throws NullPointerException for a null child.
        /// </summary>
        public File(string parent, string child) { path = parent == null ? child : Combine(parent, child); }
        public File(File parent, string child) : this(parent?.path, child) { }

        static string Combine(string parent, string child)
        {
            if (string.IsNullOrEmpty(child)) return parent;
            return parent.EndsWith("/") ? parent + child.TrimStart('/') : parent + "/" + child.TrimStart('/');
        }

        public string Path => path;
        public string Name => System.IO.Path.GetFileName(path.TrimEnd('/'));
        public string Parent => System.IO.Path.GetDirectoryName(path.TrimEnd('/'));
        public File ParentFile => Parent == null ? null : new File(Parent);
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public File AbsoluteFile => new File(AbsolutePath);
        /// <summary>
        /// This is the same as AbsolutePath here, so symbolic links are not resolved, unlike
        /// java.io.File.getCanonicalPath.
        /// </summary>
        public string CanonicalPath => System.IO.Path.GetFullPath(path);
        public File CanonicalFile => new File(CanonicalPath);
        public bool IsAbsolute => path.StartsWith("/");
        public bool IsDirectory => Directory.Exists(path);
        public bool IsFile => System.IO.File.Exists(path);
        public bool IsHidden => Name.StartsWith(".");
        public long UsableSpace => Space(d => d.AvailableFreeSpace);
        public long FreeSpace => Space(d => d.TotalFreeSpace);
        public long TotalSpace => Space(d => d.TotalSize);

        long Space(Func<DriveInfo, long> get)
        {
            try
            {
                string full = AbsolutePath;
                DriveInfo best = null;
                foreach (var d in DriveInfo.GetDrives())
                    if (d.IsReady && full.StartsWith(d.RootDirectory.FullName) && (best == null || d.RootDirectory.FullName.Length > best.RootDirectory.FullName.Length))
                        best = d;
                return best == null ? 0 : get(best);
            }
            catch (System.Exception) { return 0; }
        }

        public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);
        /// <summary>
        /// CanRead and CanWrite take their answer from existence alone in this stub, whereas
        /// java.io.File checks the process's access permissions.
        /// </summary>
        public bool CanRead() => Exists();
        public bool CanWrite() => Exists();
        public long Length() => System.IO.File.Exists(path) ? new FileInfo(path).Length : 0;
        public long LastModified() => Exists() ? (long)(System.IO.File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds : 0;

        public bool Mkdir()
        {
            if (Exists() || Parent == null || !Directory.Exists(Parent)) return false;
            Directory.CreateDirectory(path);
            return true;
        }

        public bool Mkdirs()
        {
            if (Exists()) return false;
            try { Directory.CreateDirectory(path); return true; }
            catch (System.Exception) { return false; }
        }

        public bool CreateNewFile()
        {
            if (Exists()) return false;
            try { using (new FileStream(path, FileMode.CreateNew)) { } return true; }
            catch (System.IO.IOException e) { throw new IOException(e.Message); }
        }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(path)) { System.IO.File.Delete(path); return true; }
                if (Directory.Exists(path)) { Directory.Delete(path, false); return true; }
            }
            catch (System.Exception) { }
            return false;
        }

        public bool RenameTo(File dest)
        {
            try
            {
                if (System.IO.File.Exists(path)) { System.IO.File.Move(path, dest.path); return true; }
                if (Directory.Exists(path)) { Directory.Move(path, dest.path); return true; }
            }
            catch (System.Exception) { }
            return false;
        }

        public string[] List() => Directory.Exists(path) ? Array.ConvertAll(Directory.GetFileSystemEntries(path), System.IO.Path.GetFileName) : null;
        public File[] ListFiles() => Directory.Exists(path) ? Array.ConvertAll(Directory.GetFileSystemEntries(path), p => new File(p)) : null;

        public int CompareTo(File other) => string.CompareOrdinal(path, other?.path);
        public override bool Equals(object obj) => obj is File f && f.path == path;
        public override int GetHashCode() => path.GetHashCode();
        public override string ToString() => path;
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
        public IOException(string message, Java.Lang.Throwable cause) : base(message, cause) { }
        public IOException(Java.Lang.Throwable cause) : base(cause) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
    }

    public class EOFException : IOException
    {
        public EOFException() { }
        public EOFException(string message) : base(message) { }
    }
}
