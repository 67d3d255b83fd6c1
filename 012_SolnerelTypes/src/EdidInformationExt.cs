/*
 * Deep-copies an EDID record. DeepClone hands the raw bytes to the constructor, which copies them
 * or substitutes EmptyEDID when they are null or empty, and the protected overload then copies the
 * other properties and clones the recommended mode.
 */
namespace Solnerel.Types {
    partial class EdidInformation : IDeepCloneable {
        public virtual object DeepClone() {
            return DeepClone(new EdidInformation(this.Edid));
        }


        protected EdidInformation DeepClone(EdidInformation obj) {
            if (obj == null) {
                return null;
            }

            obj.Manufacturer = this.Manufacturer;
            obj.Model = this.Model;
            obj.SerialNumber = this.SerialNumber;
            obj.RecommendedMode = this.RecommendedMode?.DeepClone() as VideoMode;
            obj.IsAudioPresent = this.IsAudioPresent;

            return obj;
        }
    }
}
