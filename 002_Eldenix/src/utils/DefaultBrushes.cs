/*
 * Shared brushes that are built once and reused instead of being parsed again at each use.
 */
using System.Windows.Media;

namespace Eldenix.utils
{
    static class DefaultBrushes
    {
        public static Brush
            red,
            blue,
            green,
            gray,
            lightGray,
            black,
            white;
        
        /// <summary>
        /// The static constructor runs before the first access to any field, so every brush is
        /// ready by then.
        /// </summary>
        static DefaultBrushes()
        {
            red = (Brush)new BrushConverter().ConvertFrom("#D6001A");
            blue = (Brush)new BrushConverter().ConvertFrom("#007CB1");
            green = (Brush)new BrushConverter().ConvertFrom("#00AB11");
            gray = (Brush)new BrushConverter().ConvertFrom("#808080");
            lightGray = (Brush)new BrushConverter().ConvertFrom("#D3D3D3");
            black = (Brush)new BrushConverter().ConvertFrom("#000000");
            white = (Brush)new BrushConverter().ConvertFrom("#FFFFFF");
        }
    }
}
