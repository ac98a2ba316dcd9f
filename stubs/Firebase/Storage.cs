// Stand-in for Firebase Storage: objects are files under a local folder (env FIREBASE_STORAGE_PATH or src/StreamingAssets/Storage).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase.Storage
{
    public sealed class FirebaseStorage
    {
        public static FirebaseStorage DefaultInstance { get; } = new FirebaseStorage();
        public static FirebaseStorage GetInstance(FirebaseApp app) => DefaultInstance;

        internal static string Root =>
            Path.GetFullPath(Environment.GetEnvironmentVariable("FIREBASE_STORAGE_PATH") ?? Path.Combine("src", "StreamingAssets", "Storage"));

        public StorageReference GetReference(string path) => new StorageReference(path ?? "");
    }

    public class StorageReference
    {
        internal StorageReference(string path) { Path = path.Trim('/'); }

        public string Path { get; }

        string File => System.IO.Path.Combine(FirebaseStorage.Root, Path.Replace('/', System.IO.Path.DirectorySeparatorChar));

        public Task<byte[]> GetBytesAsync(long maxDownloadSizeBytes)
        {
            var file = File;
            if (!System.IO.File.Exists(file)) return FirebaseApp.Fail<byte[]>(-13010, "Object does not exist at location: " + Path);
            if (new FileInfo(file).Length > maxDownloadSizeBytes) return FirebaseApp.Fail<byte[]>(-13000, "Object is larger than the maximum size: " + Path);
            return Task.Run(() => System.IO.File.ReadAllBytes(file));
        }

        public Task<Uri> GetDownloadUrlAsync()
        {
            var file = File;
            if (!System.IO.File.Exists(file)) return FirebaseApp.Fail<Uri>(-13010, "Object does not exist at location: " + Path);
            return Task.FromResult(new Uri(file));
        }
    }
}
