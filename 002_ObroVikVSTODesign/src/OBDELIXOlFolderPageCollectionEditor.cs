/*
 * A property-grid collection editor for folder pages that reworks its window. The window shows a
 * single Close button, and its list is captioned "Pages". EditValue hands the call to a new editor
 * of the same collection type when this instance's form field holds a visible form; otherwise the
 * base editor runs and builds its window through CreateCollectionForm.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroVik.VSTO.Design {
    [ComVisible(false)]
    public class OBDELIXOlFolderPageCollectionEditor : System.ComponentModel.Design.CollectionEditor {
        private System.ComponentModel.Design.CollectionEditor.CollectionForm collectionForm;
        public OBDELIXOlFolderPageCollectionEditor(Type type)
            : base(type) {
            this.collectionType = type;
        }

        /// <summary>
        /// Kept so EditValue can create a second editor for the same collection type.
        /// </summary>
        private Type collectionType;

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value) {
            if ((this.collectionForm != null) && this.collectionForm.Visible) {
                OBDELIXOlFolderPageCollectionEditor collectionEditor = new OBDELIXOlFolderPageCollectionEditor(this.collectionType);
                return collectionEditor.EditValue(context, provider, value);
            }
            return base.EditValue(context, provider, value);
        }

        // customize the collection editor window
        protected override System.ComponentModel.Design.CollectionEditor.CollectionForm CreateCollectionForm() {
            System.ComponentModel.Design.CollectionEditor.CollectionForm retVal = base.CreateCollectionForm();
            Form frm = retVal as Form;
            frm.Text = "OBDELIXOlFolderPage Collection Editor";
            // Relies on the base form's layout. Its first control is the container whose direct
            // children are matched by Name, and a child whose name matches no case is left
            // untouched.
            Control createParams = frm.Controls[0];
            foreach (Control ctrl in createParams.Controls) {
                switch (ctrl.Name) {
                    case "okCancelTableLayoutPanel":
                        TableLayoutControlCollection coll = ctrl.Controls as TableLayoutControlCollection;
                        int w = ctrl.Width;
                        // Assumes OK sits at index 0 and Cancel at index 1. The two buttons swap
                        // columns 0 and 1 in row 0, and the width read before the removal is set
                        // again after the re-add.
                        Control btnOk = ctrl.Controls[0];
                        Control btnCancel = ctrl.Controls[1];
                        btnOk.Text = "Close";
                        btnCancel.Visible = false;
                        coll.Remove(btnOk);
                        coll.Remove(btnCancel);
                        coll.Add(btnOk, 1, 0);
                        coll.Add(btnCancel, 0, 0);
                        ctrl.Width = w;
                        break;
                    case "membersLabel":
                        ctrl.Text = "Pages";
                        break;
                }
            }
            frm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            return retVal;
        }
    }
}
