/*
 * Edits an XML data model as a tree. A model comes either from a file or from a gate's ReadModel
 * through the new-model wizard, and ShowModel makes it current and rebuilds the tree. Each tree
 * node holds its XML element, so renaming a node changes the document that SaveModel writes.
 * InitDialog and AddRow lay out the small fixed-size dialogs used here and in the login prompt.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Korzh.EasyQuery.ModelEditor
{
    public class ModelEditorForm : Form
    {
        // Relative model file names and the save dialog start here.
        public string WorkFolder = "";
        /// <summary>
        /// Checked when the form is first shown, so it must be set before Show or ShowDialog to
        /// take effect.
        /// </summary>
        public bool RunNewModelWizardOnStart;
        private XmlDocument model;
        /// <summary>
        /// Null for a model read from a database and not yet saved; SaveModel then asks for a name.
        /// </summary>
        private string modelFileName;
        private TreeView tree = new TreeView();

        public ModelEditorForm()
        {
            Text = "Data Model Editor";
            tree.Dock = DockStyle.Fill;
            tree.LabelEdit = true;
            tree.AfterLabelEdit += delegate(object sender, NodeLabelEditEventArgs e)
            {
                // Label is null when the edit is cancelled.
                if (e.Label != null)
                {
                    ((XmlElement)e.Node.Tag).SetAttribute("Name", e.Label);
                }
            };
            Controls.Add(tree);
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem fileMenu = (ToolStripMenuItem)menu.Items.Add("&File");
            fileMenu.DropDownItems.Add("&New model...", null, delegate { RunNewModelWizard(); });
            fileMenu.DropDownItems.Add("&Save", null, delegate { SaveModel(); });
            Controls.Add(menu);
            Shown += delegate
            {
                if (RunNewModelWizardOnStart)
                {
                    RunNewModelWizard();
                }
            };
        }

        /// <summary>
        /// Reads a model file; a relative name is taken from WorkFolder.
        /// </summary>
        public void LoadModelFromFile(string fileName)
        {
            XmlDocument document = new XmlDocument();
            // Path.Combine returns a rooted fileName unchanged; with WorkFolder empty, "shop.xml"
            // stays relative to the current directory.
            fileName = Path.Combine(WorkFolder, fileName);
            document.Load(fileName);
            ShowModel(document, fileName);
        }

        private void ShowModel(XmlDocument document, string fileName)
        {
            model = document;
            modelFileName = fileName;
            tree.Nodes.Clear();
            AddNodes(tree.Nodes, model.DocumentElement);
            tree.ExpandAll();
        }

        // Each node is tagged with its Entity or Attribute element.
        private static void AddNodes(TreeNodeCollection nodes, XmlNode parent)
        {
            // Only Entity and Attribute children are shown, in document order; any other element
            // is skipped along with everything under it.
            foreach (XmlElement element in parent.SelectNodes("Entity|Attribute"))
            {
                TreeNode node = nodes.Add(element.GetAttribute("Name"));
                node.Tag = element;
                AddNodes(node.Nodes, element);
            }
        }

        /// <summary>
        /// Writes the model back to its file; a model with no file yet is named in a dialog.
        /// </summary>
        private void SaveModel()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.InitialDirectory = WorkFolder;
            // The dialog opens only when a model exists but has no file yet; cancelling it leaves
            // the name null, so nothing is written.
            if (model != null && modelFileName == null && dialog.ShowDialog(this) == DialogResult.OK)
            {
                modelFileName = dialog.FileName;
            }
            if (modelFileName != null)
            {
                model.Save(modelFileName);
            }
        }

        /// <summary>
        /// Asks for a gate and a connection string, and shows that database as a new model.
        /// </summary>
        private void RunNewModelWizard()
        {
            Form wizard = InitDialog(new Form(), "New model");
            ComboBox gateBox = new ComboBox();
            gateBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (DbGate gate in ModelEditor.DbGates)
            {
                gateBox.Items.Add(gate.GetName());
            }
            if (gateBox.Items.Count > 0)
            {
                gateBox.SelectedIndex = 0;
            }
            AddRow(wizard, "Database:", gateBox, 10);
            TextBox connectionStringBox = new TextBox();
            AddRow(wizard, "Connection string:", connectionStringBox, 40);
            Button builderButton = new Button();
            builderButton.Text = "...";
            // Sits to the right of the connection-string box, which spans x 120 to 360 on the row
            // at y 40.
            builderButton.SetBounds(365, 39, 25, 23);
            wizard.Controls.Add(builderButton);
            builderButton.Click += delegate
            {
                IConnectionStringBuilderDlg dialog = ModelEditor.DbGates.FindByName(gateBox.Text, null).ConnectionStringBuilderDlg;
                if (dialog != null)
                {
                    dialog.ConnectionString = connectionStringBox.Text;
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        connectionStringBox.Text = dialog.ConnectionString;
                    }
                }
            };
            if (wizard.ShowDialog(this) == DialogResult.OK)
            {
                // A failing connection or query is shown as a message and the current model stays,
                // since ShowModel runs only after ReadModel returns.
                try
                {
                    DbGate gate = ModelEditor.DbGates.FindByName(gateBox.Text, null);
                    gate.ConnectionString = connectionStringBox.Text;
                    // A null file name marks the model as unsaved, so the first Save asks where to
                    // write it.
                    ShowModel(gate.ReadModel(), null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        internal static Form InitDialog(Form dialog, string text)
        {
            dialog.Text = text;
            // Leaves room for two AddRow rows, at y 10 and 40, above the OK button in the lower
            // right corner.
            dialog.ClientSize = new Size(400, 105);
            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.SetBounds(315, 72, 75, 23);
            okButton.DialogResult = DialogResult.OK;
            dialog.Controls.Add(okButton);
            dialog.AcceptButton = okButton;
            return dialog;
        }

        internal static void AddRow(Form dialog, string label, Control box, int y)
        {
            Label labelControl = new Label();
            labelControl.Text = label;
            // The label sits 3 pixels below its box so their text lines up; the box fills the
            // width up to x 360.
            labelControl.SetBounds(10, y + 3, 105, 20);
            box.SetBounds(120, y, 240, 23);
            dialog.Controls.Add(labelControl);
            dialog.Controls.Add(box);
        }
    }
}
