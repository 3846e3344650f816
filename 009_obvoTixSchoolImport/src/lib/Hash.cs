/*
 * Produces an uppercase hex MD5 digest without dashes, either of one string or of five strings
 * joined together, and exposes it read-only.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace obvoTix.School.Import.lib
{
    class Hash
    {
        private string _computedHash;

        internal Hash( String Filename )
        {
            MD5 md5 = MD5.Create();
            // BitConverter gives pairs such as "A3-0F"; removing the dashes leaves 32 hex
            // characters.
            _computedHash = BitConverter.ToString(
                                md5.ComputeHash(Encoding.Default.GetBytes(Filename))
                                ).Replace("-", "");
        }

        internal Hash(string Benutzername, string Vorname, string Nachname, string Klasse, string Schulart)
        {
            MD5 md5 = MD5.Create();
            // The parts are joined with no separator, so ("ab","c",…) and ("a","bc",…) give the
            // same hash.
            _computedHash = BitConverter.ToString(
                                md5.ComputeHash(Encoding.Default.GetBytes(Benutzername + Vorname + Nachname + Klasse + Schulart))
                                ).Replace("-", "");
        }

        internal string ComputedHash
        {
            get { return _computedHash; }
        }
    }
}
