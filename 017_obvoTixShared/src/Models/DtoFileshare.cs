/*
 * Carries fileshare data in plain settable properties with no logic; DtoSchoolClass holds one in
 * its Fileshare property.
 */
using System.ComponentModel.DataAnnotations;
using obvoTix.Shared.Enums;

namespace obvoTix.Shared.Models
{
    public class DtoFileshare
    {
        #region public members        
        public string Name { get; set; }
        public string FullPath { get; set; }
        public FileshareTypes FileshareType { get; set; }
        public UserType UserType { get; set; }
        /// <summary>
        /// Typed as object, so callers must check its runtime type before use.
        /// </summary>
        public object Parent { get; set; }
        public bool HasContents { get; set; }
        public bool IsCompliant { get; set; }
        #endregion
    }
}
