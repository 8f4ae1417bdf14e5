/*
 * Turns images into OLE picture objects, either given directly or looked up by name in the project
 * resources, through the protected static converter that AxHost offers only to subclasses.
 */
using System.Drawing;
using System.Windows.Forms;
using stdole;

namespace ValsaRia.Core
{
    internal class PictureConverter : AxHost
    {
        private PictureConverter() : base(string.Empty) { }

        internal static IPictureDisp ImageToPictureDisp(Image image)
        {
            return (IPictureDisp)GetIPictureDispFromPicture(image);
        }

        internal static IPictureDisp ResourceToPictureDisp(string imageName)
        {
            return ImageToPictureDisp((Image)Properties.Resources.ResourceManager.GetObject(imageName));
        }
    }
}
