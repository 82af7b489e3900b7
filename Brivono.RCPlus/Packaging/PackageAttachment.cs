using Newtonsoft.Json;

namespace Brivono.RCPlus.Packaging
{
    /// <summary>
    /// One attachment of a package: stored beside package.json under its name.
    /// </summary>
    [JsonObject]
    public class PackageAttachment
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string ContentType { get; set; }

        [JsonProperty("length")]
        public long Length { get; set; }

        [JsonProperty("sha1")]
        public string Hash { get; set; }
    }
}
