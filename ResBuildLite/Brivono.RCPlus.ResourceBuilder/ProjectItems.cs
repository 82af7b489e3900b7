using System;
using System.IO;

namespace Brivono.RCPlus.ResourceBuilder
{
    /// <summary>
    /// A file of a resource project, kept relative to the project folder where it lies inside it.
    /// </summary>
    public abstract class ProjectItem
    {
        protected ProjectItem(string basePath, string path, string target)
        {
            this.BasePath = basePath;
            string full = Path.GetFullPath(Path.Combine(basePath, path));
            string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            this.Include = full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full.Substring(root.Length) : full;
            this.Target = target;
        }

        public string BasePath { get; private set; }

        public string Include { get; private set; }

        /// <summary>
        /// Where the item goes in the package (e.g. <c>tracks\custom</c>); null for none.
        /// </summary>
        public string Target { get; private set; }

        public string FullPath
        {
            get { return Path.Combine(this.BasePath, this.Include); }
        }
    }

    /// <summary>
    /// A file kept with the project but not compiled into the package.
    /// </summary>
    public class NoneItem : ProjectItem
    {
        public NoneItem(string basePath, string path, string target) : base(basePath, path, target)
        {
        }
    }

    /// <summary>
    /// A sound component source (<see cref="SoundComponentSource"/> XML) compiled into a track.
    /// </summary>
    public class CompileItem : ProjectItem
    {
        public CompileItem(string basePath, string path, string target) : base(basePath, path, target)
        {
        }
    }
}
