using System.ComponentModel;

namespace TOWNSHIP_APP.Interface
{
    /// <summary>
    /// The phone's storage, implemented by each platform project.
    /// </summary>
    public interface IFiles
    {
        string RootDirectory();

        /// <summary>
        /// Writes the Base64 image value to the named file; true when it was written.
        /// </summary>
        bool WriteImgefile(string Filename, string Imageval);
    }

    public static class DataItem
    {
        public static readonly PropertyChangedEventArgs RootDirectory = new PropertyChangedEventArgs("RootDirectory");
    }
}
