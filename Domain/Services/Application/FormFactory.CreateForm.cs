using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using StructureMap;
using MessageBox = System.Windows.Forms.MessageBox;

namespace SelmeNex.Domain.Services.Application {
        internal sealed partial class FormFactory : IFormFactory {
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
            global::System.Windows.Forms.Application.Run((Form) form);
        }

        public void CreateForm() {
            global::System.Windows.Forms.Application.EnableVisualStyles();
            global::System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
