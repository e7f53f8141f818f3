/*
 * Plain property holders for student image data: an Sid or UserId paired with image text, and a
 * System.Drawing.Image paired with a path, none with behavior of its own.
 */
using System.Web;
using System.Drawing;
namespace Application.Api.App.shared.ImageCapturing
{
    public class StudentImageDetails
    {
        public string Sid { get; set; }
        public string Image { get; set; }
    }

    public class ImageClass
    {
        public System.Drawing.Image Image { get; set; }
        public string Imagepath { get; set; }
    }

    public class StudentImageDetailss
    {
        public string UserId { get; set; }
        public string Image { get; set; }
    }

}
