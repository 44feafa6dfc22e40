using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RenbeNex.Contracts;

namespace SelmeNex.Domain.Services.Application
{
    sealed partial class FormFactory : IFormFactory
    {
        readonly Func<Type, IDictionary<string, object>, IForm> _create;

        public FormFactory(Func<Type, IDictionary<string, object>, IForm> create) {
            if (create == null)
                throw new ArgumentNullException(nameof(create));

            _create = create;
        }

        public TForm Create<TForm>() where TForm : IForm
         => CreateWith<TForm>(new Dictionary<string, object>());

        /// <summary>
        /// A Dictionary argument is passed through as is, so the creator sees the caller's
        /// instance. Any other dictionary is copied, and a null argument throws.
        /// </summary>
        public TForm CreateWith<TForm>(IReadOnlyDictionary<string, object> parameters) where TForm : IForm
        {
            var _params = parameters as Dictionary<string, object>;
            TForm form = (TForm)_create(typeof(TForm), _params ?? parameters.ToDictionary(el => el.Key, el => el.Value));
            if (form == null)
                throw new Exception($"Not found form {typeof(TForm).FullName} in DI container");
            return form;
        }

        /// <summary>
        /// The form must derive from Form or the cast throws.
        /// </summary>
        public void RunApplication(IForm form) { global::System.Windows.Forms.Application.Run((Form)form); }

        public DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, IWin32Window parent = null)
            => MessageBox.Show(parent, text, caption, buttons, icon);

        /// <summary>
        /// Call this before any window is created, since SetCompatibleTextRenderingDefault throws
        /// once one exists.
        /// </summary>
        public void Create()
        {
            global::System.Windows.Forms.Application.EnableVisualStyles();
            global::System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        }

        public TForm CreateFormWithParameters<TForm>(IReadOnlyDictionary<string, object> parameters) where TForm : IForm
            => CreateWith<TForm>(parameters);

        public void ShowForm(IForm form) { RunApplication(form); }

        public void CloseAllForms()
        {
            foreach (var form in global::System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                form.Close();
        }

        /// <summary>
        /// A parent that is not a Control is passed as null, so the dialog gets no owner.
        /// </summary>
        public DialogResult ShowDialog(IForm form, IForm parent)
            => form.ShowDialog(parent as Control);
    }
}
