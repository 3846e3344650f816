/*
 * Data record describing a set of files with their original names and content types, plus a title
 * and creation and update timestamps.
 */
using System;
using System.Collections.Generic;
namespace obvoTix.Service.Models
{
    public class FileResult
    {
        public IEnumerable<string> OriginalFilenames { get; set; }
        public string Title { get; set; }
        public DateTime CreatedTimestamp { get; set; }
        public DateTime UpdatedTimestamp { get; set; }
        public IEnumerable<string> ContentTypes { get; set; }
        public IEnumerable<string> Files { get; set; }
    }
}
