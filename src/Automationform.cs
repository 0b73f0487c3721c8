/*
 * Empties the current user's temp folder, deleting every file first and then every subdirectory
 * with all of its contents.
 */
using System.IO;
using System.Windows.Forms;

namespace Cleanerr
{
    public class Automationform : Form
    {
        public void StartupClean()
        {
            DirectoryInfo temp = new DirectoryInfo(Path.GetTempPath());
            foreach (FileInfo file in temp.GetFiles())
            {
                // Any failure, such as a file in use, is swallowed, so one item that cannot be
                // deleted does not stop the rest.
                try
                {
                    file.Delete();
                }
                catch
                {
                }
            }
            foreach (DirectoryInfo directory in temp.GetDirectories())
            {
                try
                {
                    directory.Delete(true);
                }
                catch
                {
                }
            }
        }
    }
}
