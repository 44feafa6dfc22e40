using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;

internal enum VirtualMachineKind
{
    VMwareVirtualHardDisk,
    VMwareVirtualScsiDisk,
    VirtualBox,
    HyperV,
    Parallels,
    XenOrcitrix,
    SandBoxie
}

internal interface IVirtualMachineDetector
{
    VirtualMachineKind? Detect();
}

namespace SelmeNex.Domain.Services.System
{
    internal sealed partial class VmDetector
    {
        private abstract partial class DetectionCheck
        {
            /// <summary>
            /// True as soon as one of RunChecks yields true; the remaining tests are not run. A
            /// test that throws ends this check as no match, so one faulty check never stops the
            /// others from running.
            /// </summary>
            public bool Matches(EnvironmentDetectionContext context)
            {
                try
                {
                    return RunChecks(context).Any(t => t);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// Case-insensitive substring test; a null value never matches.
            /// </summary>
            protected static bool Has(string value, string part)
            {
                return value != null && value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        private abstract partial class ManagementObjectBase
        {
            protected Dictionary<string, object> PropertyMap() => properties;

            /// <summary>
            /// Reads a property (WMI names are case-insensitive) as trimmed text; null when the
            /// object has no such property or its value is null.
            /// </summary>
            protected static string ReadProperty(ManagementBaseObject obj, string name)
            {
                var property = obj.Properties.Cast<PropertyData>()
                    .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                return ToText(property?.Value)?.Trim();
            }

            /// <summary>
            /// Array values (such as a BIOS version list) are joined with ", "; null stays null.
            /// </summary>
            protected static string ToText(object value)
            {
                if (value == null)
                {
                    return null;
                }

                return value is IEnumerable items && !(value is string)
                    ? string.Join(", ", items.Cast<object>())
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            public string GetName() => name;

            public string GetManufacturer() => manufacturer;

            public string GetModel() => model;
        }

        private sealed partial class ComputerSystemInfo
        {
            public string GetComputerSystemModel() => computerSystemModel;
        }

        private sealed partial class DiskDriveInfo
        {
            public string GetDiskModel() => diskModel;
        }

        private sealed partial class ComputerSystemCheck
        {
            protected override IEnumerable<bool> RunChecks(EnvironmentDetectionContext context)
            {
                yield return Has(context.ComputerSystem()?.GetComputerSystemModel(), "vmware");
                yield return context.DiskDrives().Any(t => Has(t.GetModel(), "vmware virtual"));
            }
        }

        private sealed partial class ManagementObjectCheck
        {
            protected override IEnumerable<bool> RunChecks(EnvironmentDetectionContext context)
            {
                var diskModel = context.DiskDriveInfo()?.GetDiskModel();
                yield return Has(diskModel, "vmware") && Has(diskModel, "scsi");
            }
        }

        private sealed partial class HardwareCheck
        {
            protected override IEnumerable<bool> RunChecks(EnvironmentDetectionContext context)
            {
                yield return context.VideoControllers().Any(t => Has(t.GetName(), "virtualbox") || Has(t.GetName(), "vbox"));
                yield return context.DiskDrives().Any(t => Has(t.GetModel(), "vbox"));
                yield return context.NetworkAdapters().Any(t => Has(t.GetName(), "virtualbox"));
            }
        }

        private sealed partial class DeviceDriverCheck
        {
            protected override IEnumerable<bool> RunChecks(EnvironmentDetectionContext context)
            {
                // Service and display names are already lowercased by DriverInfo.
                yield return context.Services().Any(t => t.GetServiceName() == "vmbus");
                yield return context.Services().Any(t => Has(t.GetDisplayName(), "hyper-v") || Has(t.GetDisplayName(), "microsoft virtual"));
            }
        }

        private sealed partial class MotherboardCheck
        {
            protected override IEnumerable<bool> RunChecks(EnvironmentDetectionContext context)
            {
                yield return Has(context.BaseBoard()?.GetBaseBoardProduct(), "parallels");
            }
        }

        private sealed partial class BiosVendorCheck
        {
            protected override IEnumerable<bool> RunChecks(EnvironmentDetectionContext context)
            {
                yield return context.BiosInfos().Any(t => Has(t.GetBiosVersion(), "xen") || Has(t.GetManufacturer(), "xen"));
            }
        }

        private sealed partial class ServiceCheck
        {
            protected override IEnumerable<bool> RunChecks(EnvironmentDetectionContext context)
            {
                yield return context.Services().Any(t => t.GetServiceName() == "sbiesvc" || Has(t.GetDisplayName(), "sandboxie"));
                // Process names keep their reported case.
                yield return context.ProcessNames().Any(t => string.Equals(t, "sbiesvc", StringComparison.OrdinalIgnoreCase) || Has(t, "sandboxie"));
            }
        }
    }
}
