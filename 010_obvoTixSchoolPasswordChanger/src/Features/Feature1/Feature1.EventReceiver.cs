using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;

namespace obvoTix.School.PasswordChanger.Features.Feature1
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("05965b98-58a3-410d-8c5b-2e71ecca4124")]
    public class Feature1EventReceiver : SPFeatureReceiver
    {
    }
}
