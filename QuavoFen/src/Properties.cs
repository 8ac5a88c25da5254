namespace QuavoFen
{
    /// <summary>
    /// Settings of the core.
    /// </summary>
    internal sealed class Properties
    {
        public static readonly Properties Default = new Properties();

        /// <summary>
        /// Folder under the base directory that updates are downloaded to; 005 applies it.
        /// </summary>
        public string CopyToPath { get; } = "download";
    }
}
