// Stand-in for Mono.Android's Java.* bindings (Java.Lang.Object, Java.Interop.Export, Java.IO.File): base object, export names, real files.
using System;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        System.Array array; // the array behind an Object made from Object[]
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// Releases nothing. In Mono.Android, Dispose releases the object's Java peer handle.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
        public static implicit operator Object(Object[] value) => value == null ? null : new Object { array = value };
        public static explicit operator Object[](Object value) => (Object[])value?.array;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname) { Path = pathname; }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Parent => System.IO.Path.GetDirectoryName(System.IO.Path.TrimEndingDirectorySeparator(Path));
        public bool IsDirectory => Directory.Exists(Path);
        public bool Exists() => IsDirectory || System.IO.File.Exists(Path);
        public string[] List() => IsDirectory ? Directory.GetFileSystemEntries(Path).Select(System.IO.Path.GetFileName).ToArray() : null;
        public bool Delete()
        {
            try
            {
                if (IsDirectory) Directory.Delete(Path);
                else if (System.IO.File.Exists(Path)) System.IO.File.Delete(Path);
                else return false;
                return true;
            }
            catch (Exception) { return false; }
        }
        public override string ToString() => Path;
    }
}
