namespace TOWNSHIP_APP.Interface
{
    /// <summary>
    /// Version check against the app store, implemented by each platform project.
    /// </summary>
    public interface Compare
    {
        /// <summary>
        /// True when the store offers a newer version than the installed one.
        /// </summary>
        bool IsAppUpdated();

        void OpenPlaystore();
    }
}
