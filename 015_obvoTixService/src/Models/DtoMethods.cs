/*
 * Names a method by class name and method name, with optional parameters; ID, class and method are
 * marked required.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace obvoTix.Service.Models
{
    public class DtoMethods
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string ClassName { get; set; }
        [Required]
        public string Method { get; set; }
        public string Params { get; set; }
    }
}
