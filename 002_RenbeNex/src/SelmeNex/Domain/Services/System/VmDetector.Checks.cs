// PLACEHOLDER: written in full by the VM detection work.
internal enum OptionalKeyState
{
    VMwareVirtualHardDisk,
    VMwareVirtualScsiDisk,
    VirtualBox,
    HyperV,
    Parallels,
    XenOrcitrix,
    SandBoxie
}

internal interface IOptionalKeyProvider
{
    OptionalKeyState? DetectAsync();
}

namespace SelmeNex.Domain.Services.System
{
    internal sealed partial class VmDetector
    {
        private abstract partial class DetectionCheck { public bool bzi(EnvironmentDetectionContext context) => throw new global::System.NotImplementedException(); }
        private abstract partial class ManagementObjectBase
        {
            protected global::System.Collections.Generic.Dictionary<string, object> bwr() => throw new global::System.NotImplementedException();
            protected static string bwr(global::System.Management.ManagementBaseObject obj, string name) => throw new global::System.NotImplementedException();
            protected static string bwr(object value) => throw new global::System.NotImplementedException();
        }
        private sealed partial class ManagementObjectCheck { protected override global::System.Collections.Generic.IEnumerable<bool> RunChecks(EnvironmentDetectionContext context) => throw new global::System.NotImplementedException(); }
        private sealed partial class DeviceDriverCheck { protected override global::System.Collections.Generic.IEnumerable<bool> RunChecks(EnvironmentDetectionContext context) => throw new global::System.NotImplementedException(); }
        private sealed partial class BiosVendorCheck { protected override global::System.Collections.Generic.IEnumerable<bool> RunChecks(EnvironmentDetectionContext context) => throw new global::System.NotImplementedException(); }
        private sealed partial class ComputerSystemCheck { protected override global::System.Collections.Generic.IEnumerable<bool> RunChecks(EnvironmentDetectionContext context) => throw new global::System.NotImplementedException(); }
        private sealed partial class MotherboardCheck { protected override global::System.Collections.Generic.IEnumerable<bool> RunChecks(EnvironmentDetectionContext context) => throw new global::System.NotImplementedException(); }
        private sealed partial class ServiceCheck { protected override global::System.Collections.Generic.IEnumerable<bool> RunChecks(EnvironmentDetectionContext context) => throw new global::System.NotImplementedException(); }
        private sealed partial class HardwareCheck { protected override global::System.Collections.Generic.IEnumerable<bool> RunChecks(EnvironmentDetectionContext context) => throw new global::System.NotImplementedException(); }
    }
}
