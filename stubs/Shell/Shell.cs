// Stand-in for the Windows shell property system: each file's properties are kept in a small text file
// beside it (name.props, one "canonical name<TAB>value<TAB>value..." line a property).
using System.IO;
using System.Linq;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile
    {
        /// <summary>
        /// The path is not checked here, unlike the code pack's FromFilePath, which throws
        /// FileNotFoundException for a file that does not exist.
        /// </summary>
        public static ShellFile FromFilePath(string path) { return new ShellFile { Properties = new ShellProperties(path) }; }
        public ShellProperties Properties { get; private set; }
    }

    public class ShellProperties
    {
        internal ShellProperties(string f) { System = new PropertySystem(f); }
        public PropertySystem System { get; }

        public class PropertySystem
        {
            internal PropertySystem(string f)
            {
                Title = new ShellProperty<string>(f, "System.Title");
                Subject = new ShellProperty<string>(f, "System.Subject");
                Comment = new ShellProperty<string>(f, "System.Comment");
                Keywords = new ShellProperty<string[]>(f, "System.Keywords");
                Author = new ShellProperty<string[]>(f, "System.Author");
                Music = new PropertySystemMusic(f);
            }
            public ShellProperty<string> Title { get; }
            public ShellProperty<string> Subject { get; }
            public ShellProperty<string> Comment { get; }
            public ShellProperty<string[]> Keywords { get; }
            public ShellProperty<string[]> Author { get; }
            public PropertySystemMusic Music { get; }
        }

        public class PropertySystemMusic
        {
            internal PropertySystemMusic(string f)
            {
                Artist = new ShellProperty<string[]>(f, "System.Music.Artist");
                TrackNumber = new ShellProperty<uint?>(f, "System.Music.TrackNumber");
            }
            public ShellProperty<string[]> Artist { get; }
            public ShellProperty<uint?> TrackNumber { get; }
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public class ShellPropertyDescription
    {
        internal ShellPropertyDescription(string name) { CanonicalName = name; }
        public string CanonicalName { get; }
    }

    public class ShellProperty<T>
    {
        readonly string store;
        internal ShellProperty(string f, string name) { store = f + ".props"; CanonicalName = name; Description = new ShellPropertyDescription(name); }
        public ShellPropertyDescription Description { get; }
        public string CanonicalName { get; }
        string[] Lines() { return File.Exists(store) ? File.ReadAllLines(store) : new string[0]; }
        public T Value
        {
            get
            {
                string[] v = Lines().Select(l => l.Split('\t')).FirstOrDefault(l => l[0] == CanonicalName);
                if (v == null) { return default(T); }
                return (T)(typeof(T) == typeof(string[]) ? v.Skip(1).ToArray() : typeof(T) == typeof(string) ? v[1] : (object)uint.Parse(v[1]));
            }
            set
            {
                var l = Lines().Where(x => x.Split('\t')[0] != CanonicalName).ToList();
                if (value != null) { l.Add(CanonicalName + "\t" + (value is string[] a ? string.Join("\t", a) : value.ToString())); }
                File.WriteAllLines(store, l);
            }
        }
    }
}
