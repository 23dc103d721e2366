/*
 * Wraps one image-file picker that allows a single selection and is built once in the constructor.
 * Open shows it, and FilePath then returns the chosen file name.
 */
using Microsoft.Win32;

class FileHelper {
    private readonly OpenFileDialog ofd;

    public FileHelper() {
        ofd = new OpenFileDialog() {
            Filter = "(*.BMP,*.JPG,*.JPEG,*.PNG)|*.BMP;*.JPG;*.JPEG;*.PNG;",
            Multiselect = false,
            Title = L10N.Get("_SelectImage"),
        };
    }

    public bool? Open() {
        return ofd.ShowDialog();
    }

    public string FilePath {
        get {
            return ofd.FileName;
        }
    }
}
