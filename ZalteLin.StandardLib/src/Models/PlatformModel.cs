namespace ZalteLin.StandardLib.Models
{
    public class PlatformModel
    {
        /// <summary>
        /// Order fixes the underlying numbers, so reordering changes any stored or sent values.
        /// </summary>
        public enum PlatformType { Facebook, Twitter, Google, Instagram }

        /// <summary>
        /// Only settable inside the class, so outside code reads but never assigns it.
        /// </summary>
        public PlatformType Target { get; private set; }
    }
}
