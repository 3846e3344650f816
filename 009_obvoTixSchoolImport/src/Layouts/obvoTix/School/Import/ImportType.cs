using System.Web;

namespace obvoTix.School.Import.Layouts.obvoTix.School.Import
{
    enum ImportType
    {
        Teacher,
        Student,
        Undefined
    }
}
