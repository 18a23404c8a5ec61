// Stand-in for PCLStorage (not served here): the app's local storage is the phone's storage folder,
// TOWNSHIP_PHONE_HOME (default: a folder under the user's local data), handled with System.IO.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        ReplaceExisting
    }

    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    public enum FileAccess
    {
        ReadAndWrite
    }

    public interface IFile
    {
        string Path { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public interface IFolder
    {
        string Path { get; }

        Task<ExistenceCheckResult> CheckExistsAsync(string name);

        Task<IFolder> GetFolderAsync(string name);

        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);

        Task DeleteAsync();
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new PhoneFileSystem();

        class PhoneFileSystem : IFileSystem
        {
            public IFolder LocalStorage
            {
                get
                {
                    // The variable is read, and the folder created, again on every access, so
                    // LocalStorage can point somewhere else while the app runs. PCLStorage's local
                    // folder stays fixed for the app.
                    string home = Environment.GetEnvironmentVariable("TOWNSHIP_PHONE_HOME");
                    if (string.IsNullOrEmpty(home))
                    {
                        home = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TownshipPhone");
                    }
                    Directory.CreateDirectory(home);
                    return new PhoneFolder(System.IO.Path.GetFullPath(home));
                }
            }
        }
    }

    /// <summary>
    /// The members here and in PhoneFile do their file work synchronously on the calling thread and
    /// return a finished task, while PCLStorage moves that work off the calling thread. They also
    /// take no cancellation token.
    /// </summary>
    class PhoneFolder : IFolder
    {
        public PhoneFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (Directory.Exists(path))
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists : ExistenceCheckResult.NotFound);
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException(path);
            return Task.FromResult<IFolder>(new PhoneFolder(path));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new PhoneFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult<IFile>(new PhoneFile(path));
        }

        public Task DeleteAsync()
        {
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }

    class PhoneFile : IFile
    {
        public PhoneFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            return Task.FromResult<Stream>(new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite));
        }
    }
}
