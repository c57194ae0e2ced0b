using System.Windows.Forms;

namespace Sysatro.Dialogs
{
    /// <summary>
    /// Sysatro.Dialogs.FileBox encapsulates OpenFileDialog and SaveFileDialog methods
    /// </summary>
    public static class FileBox
    {
        /// <summary>
        /// Opens the FolderBrowserDialog and returns the path of the user selection
        /// </summary>
        public static bool OpenFolder(ref string path)
        {
            FolderBrowserDialog open = new FolderBrowserDialog();

            open.ShowNewFolderButton = true;
            open.SelectedPath        = path;
            if (open.ShowDialog() == DialogResult.OK)
            {
                path = open.SelectedPath;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Opens the OpenFileDialog and returns the path and file of the user selection
        /// </summary>
        public static bool OpenFile(ref string file, string path, string ext, string filter)
        {
            OpenFileDialog open = new OpenFileDialog();

            open.InitialDirectory = path;
            open.DefaultExt = ext;
            open.Filter = filter;
            open.CheckFileExists = true;
            open.FileName = file;

            if (open.ShowDialog() == DialogResult.OK)
            {
                file = open.FileName;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Opens the OpenFileDialog and returns an array of the user selection (multiple)
        /// </summary>
        public static bool OpenFile(ref string[] files, string path, string ext, string filter)
        {
            OpenFileDialog open = new OpenFileDialog();

            open.InitialDirectory = path;
            open.DefaultExt = ext;
            open.Filter = filter;
            open.CheckFileExists = true;
            open.Multiselect = true;

            if (open.ShowDialog() == DialogResult.OK)
            {
                files = open.FileNames;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Opens the SaveFileDialog and returns the path and file of the user selection
        /// </summary>
        public static bool SaveFile(ref string file, string path, string ext, string filter, bool prompt = true)
        {
            SaveFileDialog save   = new SaveFileDialog();

            //Path to the file (the string to return the file path)
            save.InitialDirectory = path;

            //The default extension is used when no extension is specified
            save.DefaultExt = ext;

            //The filter is the filter string for the extensions drop down box on the dialog
            save.Filter = filter;

            //Check that the path exists before returning
            save.CheckPathExists = true;

            //Prompt to overwrite an existing file
            save.OverwritePrompt = prompt;

            //Default file name
            save.FileName = file;

            if (save.ShowDialog() == DialogResult.OK)
            {
                file = save.FileName;
                return true;
            }
            return false;
        }
    }
}
