using Microsoft.Win32;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// Asks the user for a picture file (png, jpg, bmp, gif).
    /// </summary>
    public class ImageFile
    {
        private readonly OpenFileDialog dialog = new OpenFileDialog
        {
            Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif",
            CheckFileExists = true,
            Multiselect = false
        };

        /// <summary>
        /// Full path of the chosen file; empty until a file is chosen.
        /// </summary>
        public string FileName
        {
            get { return dialog.FileName; }
        }

        /// <summary>
        /// True when a file was chosen, false when the dialog was cancelled.
        /// </summary>
        public bool? ShowDialog()
        {
            return dialog.ShowDialog();
        }
    }
}
