using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DataModelEditorApp;
using Korzh.EasyQuery;
using Korzh.EasyQuery.ConnectionDialogs;
using Korzh.EasyQuery.DataGates;
using Korzh.EasyQuery.ModelEditor;
using Npgsql;
using Xunit;

namespace ModelEditorTests
{
    public class ModelEditorTests
    {
        private static void Load(string loader, string assemblyName)
        {
            // Main's private loaders, called as Main calls them.
            typeof(ModelEditorMain).GetMethod(loader, BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName) });
        }

        [Fact]
        public void StartRegistersTheGateAndItsDialog()
        {
            Load("LoadDbGateAssembly", "Korzh.EasyQuery.DataGates.dll");
            Load("LoadConnectionDlgsAssembly", "Korzh.EasyQuery.ConnectionDialogs.dll");
            Assert.IsType<PostgreSqlConnectionDlg>(ModelEditor.DbGates.FindByName("PostgreSQL", null).ConnectionStringBuilderDlg);
        }

        [Fact]
        public void ModelFileFromWorkFolderIsShownAsTree()
        {
            File.WriteAllText(Path.GetTempPath() + "shop.xml", "<DataModel><Entity Name='item'><Attribute Name='id' />"
                + "<Attribute Name='name' /></Entity><Entity Name='sale'><Attribute Name='total' /></Entity></DataModel>");
            ModelEditorForm form = new ModelEditorForm();
            form.WorkFolder = Path.GetTempPath();
            form.LoadModelFromFile("shop.xml");
            string shown = "";
            foreach (TreeNode entity in ((TreeView)form.Controls[0]).Nodes)
            {
                shown += entity.Text + ":" + entity.FirstNode.Text + "," + entity.LastNode.Text + " ";
            }
            Assert.Equal("item:id,name sale:total,total ", shown);
        }

        [Fact]
        public void GateAsksForLoginAndReadsTablesInColumnOrder()
        {
            NpgsqlConnection connection = new NpgsqlConnection("Host=127.0.0.1;Username=postgres;Password=postgres");
            connection.Open();
            new NpgsqlCommand("DROP SCHEMA IF EXISTS modeltest CASCADE; CREATE SCHEMA modeltest;"
                + " CREATE TABLE modeltest.sale (total numeric, id integer); CREATE TABLE modeltest.item (name text)", connection).ExecuteNonQuery();
            PostgreSqlGate gate = new PostgreSqlGate();
            gate.ConnectionString = "Host=127.0.0.1;Username=postgres;Search Path=modeltest";
            string user = null;
            gate.LoginRequest += delegate(object sender, LoginRequestEventArgs e)
            {
                user = e.UserID;
                e.Password = "postgres";
            };
            Assert.Equal("<DataModel><Entity Name=\"item\"><Attribute Name=\"name\" Type=\"text\" /></Entity><Entity Name=\"sale\">"
                + "<Attribute Name=\"total\" Type=\"numeric\" /><Attribute Name=\"id\" Type=\"integer\" /></Entity></DataModel>",
                gate.ReadModel().OuterXml);
            Assert.Equal("postgres", user);
        }
    }
}
