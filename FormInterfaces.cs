using System;
using System.Collections.Generic;
using System.Windows.Forms;
using StructureMap;

public partial interface IForm : IDisposable
{
    void Show();
    /// <summary>
    /// Runs the delegate through the form, as with Control.Invoke, so UI work stays on the form's
    /// thread.
    /// </summary>
    object Invoke(Delegate method);
}

internal interface IFormHost
{
    /// <summary>
    /// modal and topMost control how the hosted form is shown; the callback receives a string
    /// result.
    /// </summary>
    void ShowWithCallback(Action<string> callback, bool modal, bool topMost);
    void ShowWithActions(bool modal, bool topMost, Action[] actions);
    void SetForm(IForm form);
    IForm GetForm();
}

internal interface IModalForm : IDisposable, IForm
{
    DialogResult DialogResult { get; }
    bool ShowModal();
}

public partial interface IFormFactory
{
    TForm CreateForm<TForm>() where TForm : IForm;
    /// <summary>
    /// Named parameters are passed to the form when it is constructed.
    /// </summary>
    TForm CreateFormWithParameters<TForm>(IReadOnlyDictionary<string, object> parameters) where TForm : IForm;
    void ShowForm(IForm form);
    DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, IWin32Window owner);
    void CloseAllForms();
    /// <summary>
    /// owner may be used as the parent of the modal dialog.
    /// </summary>
    DialogResult ShowDialog(IForm form, IForm owner);
}

internal interface IDisposableForm : IDisposable, IForm
{
    string GetTitle();
    string GetStatus();
    string GetMessage();
}

internal interface IContainerHost
{
    string GetName();
    void Configure(IRegistry registry);
    /// <summary>
    /// showForms and restart shape startup; the returned IDisposable ends what was bootstrapped.
    /// </summary>
    IDisposable Bootstrap(IContainer container, bool showForms, bool restart);
    void Register(IFormFactory formFactory, IForm mainForm);
}
