namespace MelvaRa.Helpers
{
    /// <summary>Buttons of <see cref="View.LanleTroMessageBox"/></summary>
    public enum LanleTroMessageBoxButtons
    {
        /// <summary>OK</summary>
        Ok,

        /// <summary>Yes and No</summary>
        YesNo,

        /// <summary>Retry and Cancel</summary>
        RetryCancel
    }
}
