using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class ClipboardTests
{
    [Fact]
    public void RefreshClearsTextPutOnTheClipboard()
    {
        Exception failure = null;
        bool before = false, after = true;
        var thread = new Thread(() =>
        {
            try
            {
                Clipboard.SetText("secret");
                before = Clipboard.ContainsText();
                new ClipboardService().Refresh();
                after = Clipboard.ContainsText();
            }
            catch (Exception e)
            {
                failure = e;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();

        Assert.Null(failure);
        Assert.True(before);
        Assert.False(after);
    }
}
