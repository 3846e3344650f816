using System.Windows;

namespace obvoTix.Administration.CleanUp
{
    public partial class App : Application
    {
    }
}
