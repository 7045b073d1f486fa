/*
 * Keeps the static, process-wide gate list that the wizard offers and searches by name.
 */
using System.Windows.Forms;

namespace Korzh.EasyQuery.ModelEditor
{
    public static class ModelEditor
    {
        public static DbGateList DbGates = new DbGateList();
    }

    public static class XPStyle
    {
        public static void EnableVisualStyles()
        {
            Application.EnableVisualStyles();
        }
    }
}
