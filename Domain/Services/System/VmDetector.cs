using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace SelmeNex.Domain.Services.System
{
    internal sealed partial class VmDetector : IVirtualMachineDetector
    {
        private static readonly IReadOnlyDictionary<VirtualMachineKind, DetectionCheck> Detectors = new Dictionary<VirtualMachineKind, DetectionCheck>
        {
            {VirtualMachineKind.VMwareVirtualHardDisk, new ComputerSystemCheck() },
            {VirtualMachineKind.VMwareVirtualScsiDisk, new ManagementObjectCheck() },
            {VirtualMachineKind.VirtualBox, new HardwareCheck() },
            {VirtualMachineKind.HyperV, new DeviceDriverCheck() },
            {VirtualMachineKind.Parallels, new MotherboardCheck() },
            {VirtualMachineKind.XenOrcitrix, new BiosVendorCheck() },
            {VirtualMachineKind.SandBoxie, new ServiceCheck() }
        };

        /// <summary>
        /// Detection runs at most once per process; ExecutionAndPublication makes concurrent first
        /// callers wait for that single run, and every later call returns the cached result,
        /// including null.
        /// </summary>
        private static readonly Lazy<VirtualMachineKind?> detectedVmCache = new Lazy<VirtualMachineKind?>(DetectVm, LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// The first call blocks while all WMI queries, the service scan and the process scan run.
        /// </summary>
        public VirtualMachineKind? Detect() => detectedVmCache.Value;

        /// <summary>
        /// Returns the key of the first check that reports a match, or null when none does. The
        /// dictionary's enumeration order decides which key wins when several checks match, so the
        /// order of entries matters.
        /// </summary>
        private static VirtualMachineKind? DetectVm()
        {
            // The context is built once and shared by every check, so each WMI class, service and
            // process is read only once per detection.
            var ctx = CreateContext();
            foreach (var component in Detectors)
            {
                if (component.Value.Matches(ctx))
                {
                    return component.Key;
                }
            }

            // Null means no check matched.
            return default(VirtualMachineKind?);
        }

        private static EnvironmentDetectionContext CreateContext()
        {
            // A WMI query that throws here stops detection, and the Lazy caches that exception for
            // every later call.
            return new EnvironmentDetectionContext(
                GetFirstInstance<ComputerSystemInfo>(ResourceStrings2.awt(1517530414)),
                GetFirstInstance<DiskDriveInfo>(ResourceStrings2.awt(1517530437)),
                GetFirstInstance<BaseBoardInfo>(ResourceStrings2.awt(1517530482)),
                GetAllInstances<AdapterInfo>(ResourceStrings2.awt(1517530516)),
                GetAllInstances<DiskDriveCheckInfo>(ResourceStrings2.awt(1517530506)),
                GetAllInstances<BiosInfo>(ResourceStrings2.awt(1517530532)),
                GetAllInstances<NetworkAdapterInfo>(ResourceStrings2.awt(1517530588)),
                GetServices(),
                GetProcessNames());
        }

        /// <summary>
        /// Returns default(T), which is null for these classes, when the WMI class has no
        /// instances.
        /// </summary>
        private static T GetFirstInstance<T>(string clazz)
        {
            return QueryInstances<T>(clazz).FirstOrDefault();
        }

        private static T[] GetAllInstances<T>(string clazz)
        {
            return QueryInstances<T>(clazz).ToArray();
        }

        private static IEnumerable<T> QueryInstances<T>(string clazz)
        {
            // Each WMI object is passed to the single-argument constructor of T, so every type
            // used here must take a ManagementBaseObject. The query is deferred until the caller
            // enumerates the result; the class, the collection and each object read are disposed.
            using (var managementClass = new ManagementClass(clazz))
            using (var instances = managementClass.GetInstances())
            {
                foreach (var instance in instances.OfType<ManagementBaseObject>())
                {
                    using (instance)
                    {
                        yield return (T)Activator.CreateInstance(typeof(T), instance);
                    }
                }
            }
        }

        private static IReadOnlyCollection<DriverInfo> GetServices()
        {
            // Names are lowercased in DriverInfo, so this sort is effectively case-insensitive.
            return ServiceController.GetServices().Select(t => { using (t) return new DriverInfo(t); }).OrderBy(t => t.GetServiceName())
                .ToArray();
        }

        private static IReadOnlyCollection<string> GetProcessNames()
        {
            // Process names are taken as reported, with no extension and no case change.
            return Process.GetProcesses().Select(t => { using (t) return t.ProcessName; }).OrderBy(t => t).ToArray();
        }

        private sealed partial class ManagementObjectCheck : DetectionCheck
        {
        }

        private sealed partial class DeviceDriverCheck : DetectionCheck
        {
        }

        private abstract partial class ManagementObjectBase
        {
            private readonly Dictionary<string, object> properties;
            private readonly string name;
            private readonly string manufacturer;
            private readonly string model;
            private readonly string version;
            private readonly string serialNumber;

            /// <summary>
            /// Copies every WMI property into a dictionary before reading the common fields. A
            /// duplicate property name would make Add throw.
            /// </summary>
            protected ManagementObjectBase(ManagementBaseObject obj)
            {
                properties = new Dictionary<string, object>();
                foreach (var p in obj.Properties)
                {
                    PropertyMap().Add(p.Name, p.Value);
                }

                name = ReadProperty(obj, ResourceStrings2.awt(1517529187));
                manufacturer = ReadProperty(obj, ResourceStrings2.awt(1517529237));
                model = ReadProperty(obj, ResourceStrings2.awt(1517529240));
                version = ReadProperty(obj, ResourceStrings2.awt(1517529271));
                serialNumber = ReadProperty(obj, ResourceStrings2.awt(1517529275));
            }
        }

        private sealed class BiosInfo : ManagementObjectBase
        {
            private readonly string biosVersion;

            public BiosInfo(ManagementBaseObject obj) : base(obj)
            {
                biosVersion = ReadProperty(obj, ResourceStrings2.awt(1517529915));
            }

            public string GetBiosVersion() => biosVersion;
        }

        private sealed partial class BiosVendorCheck : DetectionCheck
        {
        }

        private sealed partial class DiskDriveInfo : ManagementObjectBase
        {
            private readonly IEnumerable<DiskCapability> diskCapabilities;
            private readonly string diskModel;
            private readonly string diskFirmware;

            public DiskDriveInfo(ManagementBaseObject obj) : base(obj)
            {
                // This throws if the property is absent or null, because Select is then called on
                // null.
                var capabilities = (ushort[])obj[ResourceStrings2.awt(1517529257)];
                // Each raw ushort value is cast to DiskCapability and copied into an array, so the values are
                // read once here.
                diskCapabilities = capabilities.Select(c => (DiskCapability)c).ToArray();
                diskModel = ReadProperty(obj, ResourceStrings2.awt(1517529295));
                diskFirmware = ReadProperty(obj, ResourceStrings2.awt(1517529338));
            }
        }

        private sealed class BaseBoardInfo : ManagementObjectBase
        {
            private readonly string baseBoardProduct;

            public BaseBoardInfo(ManagementBaseObject obj) : base(obj)
            {
                baseBoardProduct = ReadProperty(obj, ResourceStrings2.awt(1517529896));
            }

            public string GetBaseBoardProduct() => baseBoardProduct;
        }

        private sealed partial class ComputerSystemCheck : DetectionCheck
        {
        }

        private sealed partial class ComputerSystemInfo : ManagementObjectBase
        {
            private readonly string computerSystemModel;

            public ComputerSystemInfo(ManagementBaseObject obj) : base(obj)
            {
                var model = obj[ResourceStrings2.awt(1517529324)];
                // Lowercased so later comparisons need no case handling; a missing value becomes
                // an empty string rather than null.
                computerSystemModel = model != null ? ToText(model).ToLowerInvariant() : string.Empty;
            }
        }

        private sealed partial class MotherboardCheck : DetectionCheck
        {
        }

        private sealed partial class ServiceCheck : DetectionCheck
        {
        }

        private sealed class AdapterInfo : ManagementObjectBase
        {
            public AdapterInfo(ManagementBaseObject obj) : base(obj)
            {
            }
        }

        private sealed class DriverInfo
        {
            // ReSharper disable once InconsistentNaming
            private static readonly Regex regexPath = new Regex(@"(?<path>.+\.exe)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            private readonly string displayName;
            private readonly string serviceName;
            private readonly string binaryPath;
            private readonly FileInfo binaryFile;
            private readonly FileVersionInfo binaryVersionInfo;

            /// <summary>
            /// Every failure after the names are set is swallowed, so binaryPath, binaryFile and
            /// binaryVersionInfo may each be null. Callers must handle those nulls.
            /// </summary>
            public DriverInfo(ServiceController controller)
            {
                // ServiceName and DisplayName are read outside the try, so an exception there
                // still propagates to GetServices.
                serviceName = controller.ServiceName.ToLower();
                displayName = controller.DisplayName.ToLower();
                try
                {
                    using (var serviceRegistryKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + controller.ServiceName))
                    {
                        // A missing key leaves an empty path. A key with no ImagePath value throws
                        // on ToString and is swallowed, which leaves binaryPath null.
                        binaryPath = Environment.ExpandEnvironmentVariables(serviceRegistryKey?.GetValue("ImagePath").ToString() ?? string.Empty).ToLower();
                    }

                    // A null binaryPath makes Match throw, and that exception is swallowed.
                    var match = regexPath.Match(GetBinaryPath());
                    if (!match.Success)
                    {
                        return;
                    }

                    // A quoted image path, as in "c:\program files\x\svc.exe" -k, loses its opening quote.
                    var path = match.Groups["path"].Value.TrimStart('"');

                    // This allows for a path that matched ".exe" but names a file that exists only
                    // with ".dll" appended.
                    if (!File.Exists(path))
                    {
                        path += ".dll";
                    }
                    if (!File.Exists(path))
                    {
                        return;
                    }

                    binaryFile = new FileInfo(path);
                    // Version info is read only for a file confirmed to exist.
                    if (GetBinaryFile() != null && GetBinaryFile().Exists)
                    {
                        binaryVersionInfo = FileVersionInfo.GetVersionInfo(path);
                    }
                }
                catch
                {
                    // ignored
                }
            }

            public string GetDisplayName() => displayName;

            public string GetServiceName() => serviceName;

            public string GetBinaryPath() => binaryPath;

            public FileInfo GetBinaryFile() => binaryFile;

            public FileVersionInfo GetBinaryVersionInfo() => binaryVersionInfo;
        }

        private sealed class DiskDriveCheckInfo : ManagementObjectBase
        {
            public DiskDriveCheckInfo(ManagementBaseObject obj) : base(obj)
            {
            }
        }

        private sealed class NetworkAdapterInfo : ManagementObjectBase
        {
            public NetworkAdapterInfo(ManagementBaseObject obj) : base(obj)
            {
            }
        }

        private abstract partial class DetectionCheck
        {
            /// <summary>
            /// Each yielded bool is one individual test for the environment this check covers.
            /// </summary>
            protected abstract IEnumerable<bool> RunChecks(EnvironmentDetectionContext context);
        }

        private sealed partial class HardwareCheck : DetectionCheck
        {
        }

        private sealed class EnvironmentDetectionContext
        {
            private readonly ComputerSystemInfo computerSystem;
            private readonly DiskDriveInfo diskDriveInfo;
            private readonly BaseBoardInfo baseBoard;
            private readonly IReadOnlyCollection<AdapterInfo> videoControllers;
            private readonly IReadOnlyCollection<DiskDriveCheckInfo> diskDrives;
            private readonly IReadOnlyCollection<BiosInfo> biosInfos;
            private readonly IReadOnlyCollection<NetworkAdapterInfo> networkAdapters;
            private readonly IReadOnlyCollection<DriverInfo> services;
            private readonly IReadOnlyCollection<string> processNames;

            public EnvironmentDetectionContext(
                ComputerSystemInfo computerSystem,
                DiskDriveInfo diskDriveInfo,
                BaseBoardInfo baseBoard,
                IEnumerable<AdapterInfo> videoControllers,
                IEnumerable<DiskDriveCheckInfo> diskDrives,
                IEnumerable<BiosInfo> biosInfos,
                IEnumerable<NetworkAdapterInfo> networkAdapters,
                IEnumerable<DriverInfo> services,
                IEnumerable<string> processNames
            )
            {
                // These three single objects may be null when WMI returned no instance, so checks
                // must null-test them.
                this.computerSystem = computerSystem;
                this.diskDriveInfo = diskDriveInfo;
                this.baseBoard = baseBoard;

                // The collections are never null and never contain null items, so checks can
                // enumerate them directly.
                this.videoControllers = ToNonNullArray(videoControllers);
                this.diskDrives = ToNonNullArray(diskDrives);
                this.biosInfos = ToNonNullArray(biosInfos);
                this.networkAdapters = ToNonNullArray(networkAdapters);
                this.services = ToNonNullArray(services);
                this.processNames = ToNonNullArray(processNames);
            }

            public ComputerSystemInfo ComputerSystem() => computerSystem;

            public DiskDriveInfo DiskDriveInfo() => diskDriveInfo;

            public BaseBoardInfo BaseBoard() => baseBoard;

            public IReadOnlyCollection<AdapterInfo> VideoControllers() => videoControllers;

            public IReadOnlyCollection<DiskDriveCheckInfo> DiskDrives() => diskDrives;

            public IReadOnlyCollection<BiosInfo> BiosInfos() => biosInfos;

            public IReadOnlyCollection<NetworkAdapterInfo> NetworkAdapters() => networkAdapters;

            public IReadOnlyCollection<DriverInfo> Services() => services;

            public IReadOnlyCollection<string> ProcessNames() => processNames;

            private static T[] ToNonNullArray<T>(IEnumerable<T> items)
            {
                // A null input becomes an empty array, and null items are dropped.
                return items?.Where(t => t != null).ToArray() ?? new T[0];
            }
        }
    }
}
