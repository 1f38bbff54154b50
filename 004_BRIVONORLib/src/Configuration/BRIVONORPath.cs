/*
 * Builds the images folder path under the application's startup folder, plus its buttons and
 * treeviews subfolders.
 */
namespace BRIVONOR.Lib.Configuration
{
    public class BRIVONORPath
    {
        public BRIVONORPath()
        {
        }

        public static readonly string Images = System.Windows.Forms.Application.StartupPath + "\\images";       
        public static readonly string ButtonImages = Images + "\\buttons";
        public static readonly string TreeViewImages = Images + "\\treeviews";
    }
}
