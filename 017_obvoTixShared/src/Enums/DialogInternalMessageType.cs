namespace obvoTix.Shared.Enums
{
    /// <summary>
    /// Modal Dialog Interne MessageType.
    /// Wird genutzt um auf Server seitigen Ausnahmen bzw. auftretenden Problemen zu reagieren.
    /// </summary>
    public enum DialogInternalMessageType
    {
        /// <summary>
        /// Error is 0 and therefore the default value of this type.
        /// </summary>
        Error,
        Warning,
        Success,
        Hint
    }
}
