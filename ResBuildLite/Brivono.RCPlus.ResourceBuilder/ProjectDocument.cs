/*
 * Turns an in-memory resource project into a zipped audio package. NewDocument returns an empty
 * document, which the caller then fills through PropertyItems and ItemGroupCompiles.
 * BuildResourceSimple loads each compile item's XML track source and stores its raw audio as one
 * SoundData stream. It wraps that stream, the optional icon and the product settings in an
 * AudioResource, then writes a ResourcePackage next to the project file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brivono.Utils;

namespace Brivono.RCPlus.ResourceBuilder
{
    public class ProjectProperties
    {
        public string PackageName { get; set; }

        /// <summary>
        /// The icon file (PNG).
        /// </summary>
        public string PackageIcon { get; set; }

        public VehicleTypes TargetProductProfile { get; set; }
    }

    /// <summary>
    /// A resource project: its properties and items, built into an audio resource package (.rcx).
    /// </summary>
    public class ProjectDocument
    {
        private ProjectDocument(string fileName)
        {
            this.FileName = fileName;
            // The project path is made absolute once, here, so a relative file name resolves
            // against the current directory at construction; BasePath later roots the package
            // store.
            this.BasePath = Path.GetDirectoryName(Path.GetFullPath(fileName));
            this.PropertyItems = new ProjectProperties();
            this.ItemGroupNones = new List<NoneItem>();
            this.ItemGroupCompiles = new List<CompileItem>();
        }

        public string FileName { get; private set; }

        public string BasePath { get; private set; }

        public ProjectProperties PropertyItems { get; private set; }

        public IList<NoneItem> ItemGroupNones { get; private set; }

        public IList<CompileItem> ItemGroupCompiles { get; private set; }

        public static ProjectDocument NewDocument(string fileName)
        {
            return new ProjectDocument(fileName);
        }

        /// <summary>
        /// Builds the package beside the project file (same name, .rcx): a new id, the icon, the
        /// compiled tracks as the sound data, the target product and the track names.
        /// Returns the package file.
        /// </summary>
        public string BuildResourceSimple()
        {
            var prop = this.PropertyItems;
            var id = Guid.NewGuid();
            var sound = new SoundData(id, prop.PackageName);
            foreach (var item in this.ItemGroupCompiles)
            {
                // The track kind is the last segment of Target, split on either slash:
                // 'Sounds\EngineLoop' gives EngineLoop. A repeated kind overwrites the earlier
                // track.
                var type = (SoundComponentType)EnumHelper.Parse(typeof(SoundComponentType), item.Target.Split('\\', '/').Last());
                // A source of any kind but Custom yields an empty track.
                sound.Tracks[type] = new SoundComponent(SoundComponentSource.Load(item.FullPath).GetRawData());
            }

            byte[] content;
            using (var stream = new MemoryStream())
            {
                sound.ToStream(stream);
                content = stream.ToArray();
            }
            // The same id ties the sound data to the resource; the serialized SoundData becomes
            // its main content.
            var resource = new AudioResource(id, prop.PackageName, "", 1, DateTime.Now, "",
                new ResourceContent(AudioResource.KEY_CONTENT, "application/octet-stream", content));
            if (!string.IsNullOrEmpty(prop.PackageIcon))
            {
                // The icon path is used as given, so a relative one resolves against the current
                // directory, not BasePath.
                resource.AddOrUpdate(new ResourceContent(Resource.KEY_ICON, "image/png", File.ReadAllBytes(prop.PackageIcon)));
            }
            resource.ProductType = prop.TargetProductProfile;
            resource.ComponentTypes = sound.Tracks.Keys.ToArray();

            // A project file car.xml gives car.rcx in the same folder.
            string output = Path.ChangeExtension(Path.GetFullPath(this.FileName), ".rcx");
            var package = new ResourcePackage(new LocalPackageStore(this.BasePath, 0, null, resource.Timestamp), resource);
            package.WriteToZip(output);
            return output;
        }
    }
}
