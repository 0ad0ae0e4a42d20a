using System;
using System.Management;

namespace MasterCleaner.Services
{
    // Creates a Windows System Restore point so the user can roll the machine
    // back if something goes wrong. Best-effort: any failure is logged and
    // reported as false.
    public static class RestorePoint
    {
        public static bool Create(string description)
        {
            try
            {
                using (var cls = new ManagementClass(@"\\.\root\default", "SystemRestore", new ObjectGetOptions()))
                {
                    var inParams = cls.GetMethodParameters("CreateRestorePoint");
                    inParams["Description"] = description;
                    inParams["RestorePointType"] = 12;   // MODIFY_SETTINGS
                    inParams["EventType"] = 100;         // BEGIN_SYSTEM_CHANGE
                    var result = cls.InvokeMethod("CreateRestorePoint", inParams, null);
                    return Convert.ToUInt32(result["ReturnValue"]) == 0;
                }
            }
            catch (Exception ex)
            {
                AppPaths.Log("restore point: " + ex.Message);
                return false;
            }
        }
    }
}
