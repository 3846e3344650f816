namespace obvoTix.Shared.Classes
{
    /// <summary>
    /// Common Klasse um mit Blacklists zu arbeiten
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class BlacklistInfo : CommonlistInfo
    {
        /// <summary>
        /// Default Konstruktor
        /// </summary>
        public BlacklistInfo()
        {
        }
    }
}
