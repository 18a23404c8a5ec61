/*
 * Exposes the root directory of the platform IFiles service, resolved through DependencyService,
 * as a bindable property and forwards image writes to that service.
 */
using System;
using System.ComponentModel;
using TOWNSHIP_APP.Interface;
using Xamarin.Forms;
namespace TOWNSHIP_APP.Helpers
{
    public class Checkstorage : INotifyPropertyChanged
    {
        string _rootDirectory;
        public string RootDirectory
        {
            get
            {
                return _rootDirectory;
            }
            set
            {
                // Equal values, compared ordinally, return early so no change event fires.
                if (string.Equals(_rootDirectory, value, StringComparison.Ordinal) == true)
                    return;
                _rootDirectory = value;
                // Call RaisePropertyChanged whenever the property is updated
                this.RaisePropertyChanged(DataItem.RootDirectory);
            }
        }
        public Checkstorage()
        {
            // Any failure resolving the service is swallowed, leaving RootDirectory null.
            try
            {
                RootDirectory = DependencyService.Get<IFiles>().RootDirectory();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Static, so no instance is needed; returns the service's result.
        /// </summary>
        public static bool WriteFileCommand(string Filename, string Imageval)
        {
            return DependencyService.Get<IFiles>().WriteImgefile(Filename, Imageval);
        }
        // Event that is called when a property is changed
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The local copy keeps the null check and the call on one handler list if a subscriber
            // detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, eventArgs);
        }
    }
}
