/*
 * Shows a borderless, topmost startup window that reports progress: status text goes to the
 * summary label, while each step's subject fills the detail label as its action runs, pumping
 * messages so changes repaint.
 */
using System.Reactive.Linq;
using System;
using System.Windows.Forms;

public sealed partial class SplashForm : Form, IForm, IProgressForm
{
    #region Methods
    public SplashForm()
    {
        InitializeComponent();
        // Overrides the designer's half opacity.
        Opacity = 1;
        TopMost = true;
        ShowInTaskbar = false;
    }

    // Display a notification in the bottom right
    public void Connect(string message)
    {
        lblSummary.Text = String.Format(ReplayStrings.GetSummaryFormat(), message);
    }

    // Display a notification and run the action, keeping it visible for at least the given duration (0.3 seconds by default)
    public void ConnectWithTimeout(string subject, string operation = null, Action action = null, TimeSpan? duration = null)
    {
        var start = DateTime.Now;
        var expiry = start + (duration ?? TimeSpan.FromSeconds(0.3));

        lblDetail.Text = subject;
        // Repaints the new text before the action blocks the UI thread.
        Application.DoEvents();

        try
        {
            if (action != null)
            {
                action();
            }
        }
        catch (Exception err)
        {
            lblDetail.Text = ReplayStrings.GetStartFailedLabel();
            Application.DoEvents();

            // The original error becomes the inner exception; the minimum display wait is skipped.
            throw new Exception(String.Format(ReplayStrings.GetStepFailedFormat(), operation, err.Message), err);
        }
        // Busy-waits pumping messages; an action taking 0.1 s under the default waits about 0.2 s
        // more.
        while (DateTime.Now < expiry)
        {
            Application.DoEvents();
        }
    }

    void IProgressForm.SetStatus(string status) => Connect(status);

    void IProgressForm.SetStatus(string status, string detail, Action onCancel, TimeSpan? timeout) => ConnectWithTimeout(status, detail, onCancel, timeout);
    #endregion
}
