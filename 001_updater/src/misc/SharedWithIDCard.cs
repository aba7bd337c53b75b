namespace updater.misc
{
    /// <summary>
    /// The updater's names for IDCard's logger, which both programs share.
    /// </summary>
    class LogtoFile : IDCard.misc.LogtoFile
    {
    }

    enum LogLevel { INFO = 1, ERROR = 5 }

    /// <summary>
    /// The updater's name for IDCard's single-instance guard.
    /// </summary>
    class SingleInstance : IDCard.SingleInstance
    {
        public SingleInstance(string id) : base(id)
        {
        }
    }
}
