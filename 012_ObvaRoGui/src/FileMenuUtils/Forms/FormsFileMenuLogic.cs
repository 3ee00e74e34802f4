/*
 * Wires WinForms menu items and a main form to the file-menu handlers of the FileMenuLogic base
 * class. The constructor looks at each supplied item: items left null are skipped, while a
 * non-null item needs its matching operation in the operations object, otherwise construction
 * fails with InvalidOperationException. Each remaining item's Click event then calls its On*
 * handler. The form's FormClosing event also calls OnExit, so closing the window takes the same
 * route as the Exit item.
 */
using System;
using System.Windows.Forms;

namespace ObvaRo.Gui.FileMenuUtils.Forms
{
    public class FormsFileMenuLogic : FileMenuLogic
    {
        #region Constructor
        public FormsFileMenuLogic(FormsFileMenuItems items, FileMenuOperations ops)
            : base(ops)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (items.New != null)
            {
                if (ops.New == null)
                {
                    throw new InvalidOperationException("Missing New operation");
                }
                items.New.Click += delegate
                {
                    OnNew();
                };
            }

            if (items.Open != null)
            {
                if (!ops.CanLoad)
                {
                    throw new InvalidOperationException("Missing one or more load operations");
                }
                items.Open.Click += delegate
                {
                    OnOpen();
                };
            }

            // Save and SaveAs share one check, so supplying either item alone still requires every
            // save operation that CanSave tests.
            if (items.Save != null || items.SaveAs != null)
            {
                if (!ops.CanSave)
                {
                    throw new InvalidOperationException("Missing one or more of the save operations");
                }
            }
            if (items.Save != null)
            {
                items.Save.Click += delegate
                {
                    OnSave();
                };
            }
            if (items.SaveAs != null)
            {
                items.SaveAs.Click += delegate
                {
                    OnSaveAs();
                };
            }

            if (items.Close != null)
            {
                if (ops.Close == null)
                {
                    throw new InvalidOperationException("Missing Close operation");
                }
                items.Close.Click += delegate
                {
                    OnClose();
                };
            }

            // The window counts as an exit route, so a form with no Exit item still needs
            // ops.Exit.
            if (items.Exit != null || items.Window != null)
            {
                if (ops.Exit == null)
                {
                    throw new InvalidOperationException("Missing Exit operation");
                }
            }
            if (items.Exit != null)
            {
                // Click supplies plain EventArgs while FormClosing supplies FormClosingEventArgs;
                // FormsFileMenuLogicImpl.Exit tells the two apart by type.
                items.Exit.Click += delegate(object sender, EventArgs ea)
                {
                    OnExit(ea);
                };
            }
            if (items.Window != null)
            {
                items.Window.FormClosing += delegate(object sender, FormClosingEventArgs ea)
                {
                    OnExit(ea);
                };
            }
        }
        #endregion
    }
}
