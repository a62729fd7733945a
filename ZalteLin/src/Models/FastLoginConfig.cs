/*
 * Root object of FastLoginConfig.json, holding the graphic login settings.
 */
namespace ZalteLin.Models
{
    public class FastLoginConfig
    {
        public GraphicsSetting GraphicsSetting { get; set; }
    }
}
