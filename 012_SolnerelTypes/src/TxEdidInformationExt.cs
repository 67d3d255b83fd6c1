/*
 * Deep-copies transmitter EDID state. DeepClone starts from a blank instance, and the protected
 * overload copies every property, sharing the strings and cloning the recommended video mode.
 */
namespace Solnerel.Types {
    partial class TxEdidInformation {
        public virtual object DeepClone() {
            return DeepClone(new TxEdidInformation());
        }


        protected TxEdidInformation DeepClone(TxEdidInformation obj) {
            if (obj == null) {
                return null;
            }

            obj.IsFixed = this.IsFixed;
            obj.IsMonitorPresent = this.IsMonitorPresent;
            obj.Manufacturer = this.Manufacturer;
            obj.Model = this.Model;
            obj.SerialNumber = this.SerialNumber;
            obj.RecommendedMode = this.RecommendedMode?.DeepClone() as VideoMode;

            return obj;
        }
    }
}
