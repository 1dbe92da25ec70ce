namespace MelvaRa.Helpers
{
    /// <summary>Icon of <see cref="View.LanleTroMessageBox"/></summary>
    public enum LanleTroMessageBoxIcon
    {
        /// <summary>No icon</summary>
        None,

        /// <summary>Information</summary>
        Information,

        /// <summary>Question</summary>
        Question,

        /// <summary>Warning</summary>
        Warning,

        /// <summary>Error</summary>
        Error
    }
}
