/*
 * Starts a Windows Forms model editor after loading plugin assemblies found next to the
 * executable. Main first loads the required DataGates assembly and then every DLL in a dbgates
 * subfolder. Each concrete DbGate subclass found is instantiated, has its login event routed to
 * one shared prompt dialog, and is registered in ModelEditor.DbGates. Connection dialog assemblies
 * are loaded afterwards, because each dialog is attached only to a gate already registered under
 * the name it reports. Command-line switches then configure the form before the message loop runs.
 */
using System;
using System.IO;

using System.Windows.Forms;
using System.Reflection;
using Korzh.EasyQuery;
using Korzh.EasyQuery.ModelEditor;

namespace DataModelEditorApp
{
    public class ModelEditorMain
    {
        /// <summary>
        /// Created on the first login request and reused afterwards, so every gate shares one
        /// dialog instance.
        /// </summary>
        private static LoginPromptDlg loginPromptDlg; 

        [STAThread]
        static void Main(string[] args)
        {
            XPStyle.EnableVisualStyles();

            string exeFolder = Path.GetDirectoryName(Application.ExecutablePath);
            string pathDatagate = FindDbGatesAssembly(exeFolder);
            if (pathDatagate == null)
            {
                throw new Exception("Can not find Korzh.EasyQuery.DataGates assembly");
            }
            LoadDbGateAssembly(pathDatagate);
            // A missing dbgates folder is skipped silently; only the main DataGates assembly is
            // mandatory.
            LoadDbGates(Path.Combine(exeFolder, @"dbgates\"));

            string pathConnDlgs = FindConnectionDlgsAssembly(exeFolder);
            if (pathConnDlgs != null)
            {
                LoadConnectionDlgsAssembly(pathConnDlgs);
            }
            // Must run after all gates are loaded, since a dialog whose gate is not yet registered
            // is ignored.
            LoadConnectionDlgs(Path.Combine(exeFolder, @"connectiondlgs\"));
            
            ModelEditorForm f = new ModelEditorForm();
            // Switches are matched by prefix and handled in order; unknown arguments are ignored.
            // The substring offsets equal the prefix lengths, so "-workdir:" (9 characters)
            // followed by a path yields just the path. Any argument starting with "-new" sets the
            // flag.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-workdir:"))
                {
                    f.WorkFolder = args[i].Substring(9);
                }
                else if (args[i].StartsWith("-new"))
                {
                    f.RunNewModelWizardOnStart = true;
                }
                else if (args[i].StartsWith("-file:"))
                {
                    // The model is loaded before Application.Run, so before the form is shown.
                    f.LoadModelFromFile(args[i].Substring(6));
                }
            }
            Application.Run(f);
        }

        /// <summary>
        /// The dialog is pre-filled with the current credentials. The event arguments are
        /// overwritten only when the user presses OK; on cancel they keep their incoming values.
        /// </summary>
        static void DoLoginRequest(object sender, LoginRequestEventArgs e)
        {
            if (loginPromptDlg == null)
            {
                loginPromptDlg = new LoginPromptDlg();
            }
            loginPromptDlg.UserID = e.UserID;
            loginPromptDlg.Password = e.Password;
            if (loginPromptDlg.ShowDialog() == DialogResult.OK)
            {
                e.UserID = loginPromptDlg.UserID;
                e.Password = loginPromptDlg.Password;
            }
        }

        /// <summary>
        /// Returns the full path of the first DLL in the folder whose file name starts with the
        /// DataGates prefix, or null if none matches.
        /// </summary>
        static string FindDbGatesAssembly(string path)
        {
            string[] dlls = Directory.GetFiles(path, "*.dll");

            foreach (string dll in dlls)
            {
                // Takes the name after the last directory separator. The first file in GetFiles order
                // whose name starts with the prefix wins.
                int j = dll.LastIndexOf(Path.DirectorySeparatorChar);
                string name = dll.Substring(j + 1);
                if (name.StartsWith("Korzh.EasyQuery.DataGates"))
                {
                    return dll;
                }
            }
            return null;
        }

        /// <summary>
        /// Same prefix search as FindDbGatesAssembly. Here a null result is allowed, and Main then
        /// skips loading.
        /// </summary>
        static string FindConnectionDlgsAssembly(string path)
        {
            string[] dlls = Directory.GetFiles(path, "*.dll");

            foreach (string dll in dlls)
            {
                int j = dll.LastIndexOf(Path.DirectorySeparatorChar);
                string name = dll.Substring(j + 1);
                if (name.StartsWith("Korzh.EasyQuery.ConnectionDialogs"))
                {
                    return dll;
                }
            }
            return null;
        }

        private static void LoadDbGates(string dbGatesFolder)
        {
            if (!Directory.Exists(dbGatesFolder)) return;

            string[] dbGateLibs = Directory.GetFiles(dbGatesFolder, "*.dll");
            foreach (string filePath in dbGateLibs)
            {
                LoadDbGateAssembly(filePath);
            }
        }

        private static void LoadConnectionDlgs(string conDlgsFolder)
        {
            if (!Directory.Exists(conDlgsFolder)) return;

            string[] conDlgLibs = Directory.GetFiles(conDlgsFolder, "*.dll");
            foreach (string filePath in conDlgLibs)
            {
                LoadConnectionDlgsAssembly(filePath);
            }
        }

        /// <summary>
        /// Compares full type names as strings while walking up the BaseType chain. A null type, or
        /// reaching the top of the chain without a match, returns false.
        /// </summary>
        private static bool IsInheritedFrom(Type type, string fullTypeName)
        {
            while (type != null)
            {
                if (type.FullName.Equals(fullTypeName)) { return true; }
                type = type.BaseType;
            }
            return false;
        }


        private static void LoadDbGateAssembly(string assemblyPath)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(assemblyPath);
                Type[] types = assembly.GetTypes();
                DbGate dbGate;
                foreach(Type t in types)
                {
                    if (t.IsClass && !t.IsAbstract)
                    {
                        // Passing t.BaseType means t itself is never compared, so only strict
                        // subclasses of DbGate qualify.
                        if (IsInheritedFrom(t.BaseType, "Korzh.EasyQuery.DbGate"))
                        {
                            dbGate = (DbGate)Activator.CreateInstance(t);
                            dbGate.LoginRequest += DoLoginRequest;
                            ModelEditor.DbGates.Add(dbGate);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // A failure anywhere in this assembly stops processing its remaining types. Gates
                // already added stay registered.
                MessageBox.Show(ex.Message);
            }
        }

        private static void LoadConnectionDlgsAssembly(string assemblyPath)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(assemblyPath);
                Type[] types = assembly.GetTypes();
                IConnectionStringBuilderDlg conDlg;
                DbGate dbGate;
                foreach (Type t in types)
                {
                    // Failures outside the creation block are swallowed, so one bad type does not
                    // stop the loop over the others.
                    try
                    {
                        if (t.IsClass && (typeof(IConnectionStringBuilderDlg).IsAssignableFrom(t)))
                        {
                            try
                            {
                                // A throwing constructor surfaces as a wrapper exception, which is
                                // why the catch below prefers the inner exception's message.
                                conDlg = (IConnectionStringBuilderDlg)Activator.CreateInstance(t);

                                dbGate = ModelEditor.DbGates.FindByName(conDlg.DBGateName, null);
                                if (dbGate != null)
                                {
                                    // Attaches only when the gate's own name exactly equals the
                                    // name the dialog reports. A later dialog for the same gate
                                    // replaces an earlier one.
                                    if (dbGate.GetName() == conDlg.DBGateName)
                                    {
                                        dbGate.ConnectionStringBuilderDlg = conDlg;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show((ex.InnerException ?? ex).Message);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
