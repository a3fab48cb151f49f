/*
 * Wraps a path string in a small value type for image references.
 */
namespace Mobile.Tools
{
    public struct File
    {
        public string Path { get; private set; }

        /// <summary>
        /// Same result as calling the constructor directly.
        /// </summary>
        public static File FromPath(string path)
        {
            return new File(path);
        }

        public File(string path) : this()
        {
            Path = path;
        }
    }
}
