/*
 * Each database gate subclass supplies a provider factory and a name. ReadModel uses them to open
 * a connection and turn the current schema's columns into an XML model of Entity and Attribute
 * elements, asking for a login through the event when no password is given. A gate can carry a
 * connection-string dialog, and DbGateList finds a gate by name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;
using System.Xml;

namespace Korzh.EasyQuery
{
    public interface IConnectionStringBuilderDlg
    {
        string DBGateName { get; }
        string ConnectionString { get; set; }
        /// <summary>
        /// Has the same signature as Form.ShowDialog, so a Form subclass meets it without extra
        /// code; callers set ConnectionString before showing the dialog and read it back after OK.
        /// </summary>
        DialogResult ShowDialog();
    }

    public class LoginRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Filled with the connection's user ID before LoginRequest is raised; handlers may change
        /// it and set Password, and both are written back into the connection string.
        /// </summary>
        public string UserID;
        public string Password;
    }

    public abstract class DbGate
    {
        public event EventHandler<LoginRequestEventArgs> LoginRequest;
        public IConnectionStringBuilderDlg ConnectionStringBuilderDlg;
        public string ConnectionString;

        public abstract string GetName();

        protected abstract DbProviderFactory Factory { get; }

        /// <summary>
        /// Reads the tables and columns of the connection's current schema into a new model,
        /// raising LoginRequest first when the connection string holds no password.
        /// </summary>
        public XmlDocument ReadModel()
        {
            DbConnectionStringBuilder builder = Factory.CreateConnectionStringBuilder();
            builder.ConnectionString = ConnectionString;
            // Convert.ToString turns a missing (null) password into an empty string, so an unset
            // or empty password both prompt, but only when a handler is attached.
            if (Convert.ToString(builder["Password"]) == "" && LoginRequest != null)
            {
                LoginRequestEventArgs e = new LoginRequestEventArgs();
                e.UserID = Convert.ToString(builder["User ID"]);
                LoginRequest(this, e);
                builder["User ID"] = e.UserID;
                builder["Password"] = e.Password;
            }
            XmlDocument model = new XmlDocument();
            model.LoadXml("<DataModel />");
            XmlElement entity = null;
            using (DbConnection connection = Factory.CreateConnection())
            {
                connection.ConnectionString = builder.ConnectionString;
                connection.Open();
                DbCommand command = connection.CreateCommand();
                command.CommandText = "SELECT table_name, column_name, data_type FROM information_schema.columns"
                    + " WHERE table_schema = current_schema() ORDER BY table_name, ordinal_position";
                DbDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Rows come table by table, so a new table name starts an Entity.
                    if (entity == null || entity.GetAttribute("Name") != reader.GetString(0))
                    {
                        entity = model.CreateElement("Entity");
                        entity.SetAttribute("Name", reader.GetString(0));
                        model.DocumentElement.AppendChild(entity);
                    }
                    XmlElement attribute = model.CreateElement("Attribute");
                    attribute.SetAttribute("Name", reader.GetString(1));
                    attribute.SetAttribute("Type", reader.GetString(2));
                    entity.AppendChild(attribute);
                }
            }
            return model;
        }
    }

    public class DbGateList : List<DbGate>
    {
        public DbGate FindByName(string name, DbGate defaultGate)
        {
            // Exact, case-sensitive match; the first gate in list order wins, and defaultGate is
            // returned when none matches.
            return Find(delegate(DbGate gate) { return gate.GetName() == name; }) ?? defaultGate;
        }
    }
}
