namespace TOWNSHIP_APP.Interface
{
    /// <summary>
    /// Toast messages, implemented by each platform project.
    /// </summary>
    public interface IMessage
    {
        void LongAlert(string message);

        void ShortAlert(string message);
    }
}
