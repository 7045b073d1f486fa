/*
 * A property-grid dialog that edits a PostgreSQL connection string. The setter parses the string
 * into an Npgsql builder that the grid shows, and the getter rebuilds the string from the edited
 * builder, so ConnectionString must be set before it is read.
 */
using System.Windows.Forms;
using Npgsql;

namespace Korzh.EasyQuery.ConnectionDialogs
{
    public class PostgreSqlConnectionDlg : Form, IConnectionStringBuilderDlg
    {
        private PropertyGrid propertyGrid = new PropertyGrid();

        public PostgreSqlConnectionDlg()
        {
            Text = "PostgreSQL connection";
            propertyGrid.Dock = DockStyle.Fill;
            Controls.Add(propertyGrid);
            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Dock = DockStyle.Bottom;
            okButton.DialogResult = DialogResult.OK;
            Controls.Add(okButton);
        }

        public string DBGateName
        {
            // Equals the name PostgreSqlGate.GetName returns.
            get { return "PostgreSQL"; }
        }

        public string ConnectionString
        {
            get { return ((NpgsqlConnectionStringBuilder)propertyGrid.SelectedObject).ConnectionString; }
            set { propertyGrid.SelectedObject = new NpgsqlConnectionStringBuilder(value); }
        }
    }
}
