/*
 * Graphic login options from FastLoginConfig.json: the touch-point grid size, the background color
 * as text, and a lock error count.
 */
namespace ZalteLin.Models
{
    public class GraphicsSetting
    {
        public int HorizontalTouchPoints { get; set; }

        public int VerticalTouchPoints { get; set; }

        public string GraphicsBackGroundColor { get; set; }

        public int LockErrorCount { get; set; }
    }
}
