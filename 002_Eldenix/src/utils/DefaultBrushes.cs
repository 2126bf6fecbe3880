using System.Windows.Media;

namespace Eldenix.Utils
{
    static class DefaultBrushes
    {
        public static Brush
            red,
            blue,
            green,
            black,
            white;
        
        static DefaultBrushes()
        {
            red = (Brush)new BrushConverter().ConvertFrom("#D6001A");
            blue = (Brush)new BrushConverter().ConvertFrom("#007CB1");
            green = (Brush)new BrushConverter().ConvertFrom("#00AB11");
            black = (Brush)new BrushConverter().ConvertFrom("#000000");
            white = (Brush)new BrushConverter().ConvertFrom("#FFFFFF");
        }
    }
}
