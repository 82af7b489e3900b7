using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivono.RCPlus
{
    /// <summary>
    /// One stored object as described by the response headers; Data stays null unless the content
    /// was downloaded.
    /// </summary>
    public class StorageObject
    {
        private readonly Dictionary<string, string> dicMetadata;

        public string BucketName { get; private set; }

        public string Key { get; private set; }

        public long Size { get; private set; }

        public string ETag { get; private set; }

        public DateTime LastModified { get; private set; }

        public string ContentType { get; private set; }

        public StorageObject(string bucketName, string key,
            string contentType, long size, string eTag, DateTime lastModified)
        {
            this.BucketName = bucketName;
            this.Key = key;
            this.Size = size;
            this.ETag = eTag;
            this.LastModified = lastModified;
            this.ContentType = contentType;
            // Metadata keys ignore case, so "PackageHash" and "packagehash" name the same entry
            // and a second Add of either throws.
            this.dicMetadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            this.Data = null;
        }

        /// <summary>
        /// The dictionary is exposed directly, so callers fill and change it in place.
        /// </summary>
        public IDictionary<string, string> Metadata
        {
            get { return dicMetadata; }
        }

        public byte[] Data{get;set;}
    }



    /// <summary>
    /// Describes an object by its listing information only, without a content type, metadata or
    /// data.
    /// </summary>
    public class StorageObjectSummary
    {
        /// <summary>
        /// The name of the bucket in which the object is stored.
        /// </summary>
        public string BucketName { get; private set; }

        /// <summary>
        /// A string that uniquely identifies the object in the bucket.
        /// </summary>
        /// <remarks>
        /// Object keys are similar to the concept of a file path or system path
        /// in a modern computing environment. For an object stored in a bucket,
        /// the object key acts as a file path in the bucket's hierarchy.
        /// </remarks>
        public string Key { get; private set; }

        /// <summary>
        /// The number of bytes of the object's data.
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// An opaque identifier that is calculated from the object and can be
        /// used to test whether an object has been changed.
        /// </summary>
        public string ETag { get; private set; }

        /// <summary>
        /// The date and time at which the object was last modified.
        /// </summary>
        public DateTime LastModified { get; private set; }

        /// <summary>
        /// Constructs a new instance of the StorageObjectSummary type.
        /// </summary>
        public StorageObjectSummary(string bucketName, string key, long size, 
            string eTag, DateTime lastModified)
        {
            this.BucketName = bucketName;
            this.Key = key;
            this.Size = size;
            this.ETag = eTag;
            this.LastModified = lastModified;
        }
    }

}
