/*
 * Try-style contract for loading a bitmap from a file path.
 */
using System.Windows.Media.Imaging;
namespace Dalrotia.OE.MiniGui
{
    public interface IImageSourceLoader
    {
        bool TryLoadFromFile(string imagePath, out BitmapSource bitmapSource);
    }
}
