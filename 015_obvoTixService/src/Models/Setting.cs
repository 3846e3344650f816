/*
 * Name-value pair whose setters are internal to the assembly.
 */
namespace obvoTix.Service.Models
{
    public class Setting
    {
        public string Name { get; internal set; }
        public string Value { get; internal set; }
    }
}
