/*
 * Tests the editor in three ways: loading gate and dialog assemblies through the main program's
 * private loaders and checking what was registered, showing a model file as a tree, and reading a
 * live PostgreSQL schema through PostgreSqlGate. The gate list is static, so registrations stay
 * for the rest of the process.
 */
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
            // Closes the message boxes, as for the pdb, which is no assembly.
            Timer timer = new Timer();
            // Each tick closes the first open form, dismissing any modal box a loader raises so
            // the loads don't stay blocked.
            timer.Tick += delegate { Application.OpenForms[0].Close(); };
            timer.Start();
            Load("LoadDbGateAssembly", "Korzh.EasyQuery.DataGates.dll");
            Load("LoadDbGateAssembly", "ModelEditor.Tests.dll");
            Load("LoadConnectionDlgsAssembly", "ModelEditor.Tests.pdb");
            Load("LoadConnectionDlgsAssembly", "Korzh.EasyQuery.ConnectionDialogs.dll");
            timer.Stop();
            Assert.IsType<PostgreSqlConnectionDlg>(ModelEditor.DbGates.FindByName("PostgreSQL", null).ConnectionStringBuilderDlg);
            // TestGate inherits the name PostgreSQL, so FindByName above returns the first gate,
            // and index 1 must be TestGate, which means the abstract AbstractGate is not
            // registered.
            Assert.IsType<TestGate>(ModelEditor.DbGates[1]);
        }

        [Fact]
        public void ModelFileFromWorkFolderIsShownAsTree()
        {
            File.WriteAllText(Path.GetTempPath() + "shop.xml", "<DataModel><Entity Name='item'><Attribute Name='id' /></Entity></DataModel>");
            ModelEditorForm form = new ModelEditorForm();
            form.WorkFolder = Path.GetTempPath();
            form.LoadModelFromFile("shop.xml");
            // Controls[0] is the tree, added before the menu; its first node is the item entity
            // and that node's first child is the id attribute.
            Assert.Equal("id", ((TreeView)form.Controls[0]).Nodes[0].FirstNode.Text);
        }

        [Fact]
        public void GateAsksForLoginAndReadsTablesInColumnOrder()
        {
            // Needs a PostgreSQL server on the local machine; this connection recreates the
            // modeltest schema with two tables.
            NpgsqlConnection connection = new NpgsqlConnection("Host=127.0.0.1;Username=postgres;Password=postgres");
            connection.Open();
            new NpgsqlCommand("DROP SCHEMA IF EXISTS modeltest CASCADE; CREATE SCHEMA modeltest;"
                + " CREATE TABLE modeltest.sale (total numeric, id integer); CREATE TABLE modeltest.item (name text)", connection).ExecuteNonQuery();
            PostgreSqlGate gate = new PostgreSqlGate();
            // Search Path makes current_schema() return modeltest, and with no password here
            // ReadModel raises LoginRequest with user postgres.
            gate.ConnectionString = "Host=127.0.0.1;Username=postgres;Search Path=modeltest";
            string user = null;
            gate.LoginRequest += delegate(object sender, LoginRequestEventArgs e)
            {
                user = e.UserID;
                e.Password = "postgres";
            };
            // Sorted by table name, item comes before sale, while sale's columns keep their
            // declared order, total then id, not alphabetical order.
            Assert.Equal("<DataModel><Entity Name=\"item\"><Attribute Name=\"name\" Type=\"text\" /></Entity><Entity Name=\"sale\">"
                + "<Attribute Name=\"total\" Type=\"numeric\" /><Attribute Name=\"id\" Type=\"integer\" /></Entity></DataModel>",
                gate.ReadModel().OuterXml);
            Assert.Equal("postgres", user);
        }
    }

    public abstract class AbstractGate : PostgreSqlGate
    {
    }

    public class TestGate : AbstractGate
    {
    }
}
