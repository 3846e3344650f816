/*
 * Object class names in several letter cases, each a distinct value.
 */
namespace obvoTix.Shared.Enums
{
    public enum objectClass
    {
        user,
        group,
        computer,
        printer,
        USER,
        GROUP,
        COMPUTER,
        Computer,
        Printer
    }
}
