using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using StructureMap;
using MessageBox = System.Windows.Forms.MessageBox;

namespace SelmeNex.Domain.Services.Application {
        internal sealed class FormFactory : IFormFactory {
        private readonly Func<Type, IDictionary<string, object>, IForm> _create;

        public FormFactory(Func<Type, IDictionary<string, object>, IForm> create) {
            if (create == null) throw new ArgumentNullException("create");

            _create = create;
        }

        public TForm CreateForm<TForm>()
                where TForm : IForm {
            return CreateFormWithArgs<TForm>(new Dictionary<string, object>());
        }

        public TForm CreateFormWithArgs<TForm>(IReadOnlyDictionary<string, object> args)
                where TForm : IForm {
            var dict = args as Dictionary<string, object>;

			var form = (TForm)_create(typeof(TForm), dict ?? args.ToDictionary(x => x.Key, x => x.Value));

            if (form == null) throw new Exception(" doesn't implement " + typeof(TForm).FullName + ".");

            return form;
        }

        public void RunForm(IForm form) {
            System.Windows.Forms.Application.Run((Form) form);
        }

        public DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, IWin32Window owner = null) {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }

        public void CreateForm() {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        }

        public DialogResult ShowDialog(IForm sender, IForm owner) {
            return sender.ShowDialog(owner as Control);
        }
    }
}
