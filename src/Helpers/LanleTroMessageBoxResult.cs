namespace MelvaRa.Helpers
{
    /// <summary>Result of <see cref="View.LanleTroMessageBox"/></summary>
    public enum LanleTroMessageBoxResult
    {
        /// <summary>Nothing was shown</summary>
        None,

        /// <summary>OK</summary>
        Ok,

        /// <summary>Yes</summary>
        Yes,

        /// <summary>No</summary>
        No,

        /// <summary>Retry</summary>
        Retry,

        /// <summary>Cancel</summary>
        Cancel
    }
}
