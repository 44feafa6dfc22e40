using System;
using System.Windows.Forms;

/// <summary>
/// Adds the dialog result and the close notification to the basic form contract.
/// </summary>
public interface IDialog : IDisposable, IForm
{
    DialogResult DialogResult { get; set; }
    event FormClosedEventHandler FormClosed;
}
