namespace obvoTix.Shared.Enums
{
    /// <summary>
    ///     Repräsentiert die verschiedenen Status eines modalen Dialogs.
    /// </summary>
    public enum ModalDialogResult
    {
        /// <summary>
        /// Cancel is 0, so an unset ModalDialogResult reads as Cancel.
        /// </summary>
        Cancel = 0,

        Ok = 1,

        InvalidOrError = 2,

        OK = Ok,
        Failed = InvalidOrError,
        Error = InvalidOrError,
        MessageOnly = 3
    }
}
