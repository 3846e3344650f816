/*
 * Return formats in two spellings that remain distinct enum values.
 */
namespace obvoTix.Shared.Enums
{
    public enum returnType
    {
        distinguishedName,
        ObjectGUID,
        DISTINGUISHEDNAME,
        OBJECTGUID
    }
}
