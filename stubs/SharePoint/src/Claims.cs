// Stand-in for the SharePoint 2013 server object model (not part of the product).
namespace Microsoft.SharePoint.Administration.Claims
{
    public class SPClaim
    {
        internal SPClaim(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>
    /// Windows claims as SharePoint writes a login name: i:0#.w|DOMAIN\user.
    /// </summary>
    public class SPClaimProviderManager
    {
        public static SPClaimProviderManager Local { get; } = new SPClaimProviderManager();

        public SPClaim DecodeClaim(string encodedClaim)
        {
            int bar = encodedClaim.IndexOf('|');
            return new SPClaim(bar >= 0 ? encodedClaim.Substring(bar + 1) : encodedClaim);
        }
    }
}
