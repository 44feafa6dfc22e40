using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SelmeNex.Domain.Services.System;
using Xunit;

public class VmDetectorTests
{
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    [Fact]
    public void Detect_ThrowsUnderMonoBecauseWmiIsWindowsOnly_AndCachesThatFailure()
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT) return;
        var first = Record.Exception(() => new VmDetector().Detect());
        Assert.IsType<NotImplementedException>(first);
        Assert.Same(first, Record.Exception(() => new VmDetector().Detect()));
    }

    // A source is "Class.field=value" (a WMI object or service as read, holding what its check reads) or "process=name".
    [Theory]
    [InlineData("VMwareVirtualHardDisk", "ComputerSystemInfo.computerSystemModel=vmware virtual platform")]
    [InlineData("VMwareVirtualHardDisk", "DiskDriveCheckInfo.model=VMware Virtual disk SCSI Disk Device", "DiskDriveInfo.diskModel=VMware Virtual disk SCSI Disk Device")]
    [InlineData("VMwareVirtualScsiDisk", "DiskDriveInfo.diskModel=VMware Virtual disk SCSI Disk Device", "process=SbieSvc")]
    [InlineData("VirtualBox", "AdapterInfo.name=VirtualBox Graphics Adapter")]
    [InlineData("VirtualBox", "DiskDriveCheckInfo.model=VBOX HARDDISK ATA Device", "BaseBoardInfo.baseBoardProduct=Parallels Virtual Platform")]
    [InlineData("HyperV", "DriverInfo.serviceName=vmbus", "BiosInfo.biosVersion=Xen 4.11")]
    [InlineData("Parallels", "BaseBoardInfo.baseBoardProduct=Parallels Virtual Platform", "BiosInfo.biosVersion=Xen 4.11")]
    [InlineData("XenOrcitrix", "BiosInfo.biosVersion=Xen 4.11", "NetworkAdapterInfo.name=Intel PRO/1000")]
    [InlineData("SandBoxie", "process=SbieSvc")]
    [InlineData("SandBoxie", "DriverInfo.serviceName=sbiesvc")]
    [InlineData(null, "ComputerSystemInfo.computerSystemModel=standard pc", "DiskDriveInfo.diskModel=Samsung SSD", "process=explorer", "DriverInfo.serviceName=spooler")]
    public void FirstMatchingCheckInDictionaryOrderWins_NoMatchIsNull(string expected, params string[] sources)
    {
        Assert.Equal(expected, Detect(Context(sources)));
    }

    [Fact]
    public void ACheckThatThrowsCountsAsNoMatch()
    {
        // Null collections make the enumerating checks throw; Matches must turn that into no match for each of them.
        Assert.Null(Detect(FormatterServices.GetUninitializedObject(Nested("EnvironmentDetectionContext"))));
    }

    // The loop of DetectVm over the Detectors dictionary, with a context built here instead of by WMI.
    private static string Detect(object context)
    {
        foreach (var entry in (IEnumerable)typeof(VmDetector).GetField("Detectors", Any).GetValue(null))
        {
            var check = entry.GetType().GetProperty("Value").GetValue(entry);
            if ((bool)check.GetType().GetMethod("Matches").Invoke(check, new[] { context }))
                return entry.GetType().GetProperty("Key").GetValue(entry).ToString();
        }
        return null;
    }

    private static object Context(string[] sources)
    {
        var parameters = Nested("EnvironmentDetectionContext").GetConstructors()[0].GetParameters();
        var args = new object[parameters.Length];
        foreach (var source in sources)
        {
            var (key, value) = (source.Split('=')[0].Split('.'), source.Split('=')[1]);
            var item = key.Length == 1 ? value : FormatterServices.GetUninitializedObject(Nested(key[0]));
            if (key.Length == 2)
                (item.GetType().GetField(key[1], Any) ?? item.GetType().BaseType.GetField(key[1], Any)).SetValue(item, value);
            var i = Array.FindIndex(parameters, p => p.ParameterType == item.GetType() || p.ParameterType == typeof(IEnumerable<>).MakeGenericType(item.GetType()));
            var list = Array.CreateInstance(item.GetType(), 1);
            list.SetValue(item, 0);
            args[i] = parameters[i].ParameterType == item.GetType() ? item : list;
        }
        return Activator.CreateInstance(Nested("EnvironmentDetectionContext"), args);
    }

    private static Type Nested(string name) => typeof(VmDetector).GetNestedType(name, BindingFlags.NonPublic);
}
