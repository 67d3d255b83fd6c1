/*
 * Deep-copies EDID settings into a fresh instance. A null Information is not carried over; it is
 * replaced by a new record built from EmptyEDID.
 */
using ServiceStack;

using Solnerel.Types.FrameworkHelper;

namespace Solnerel.Types {
    public partial class EdidSettings: IDeepCloneable {
        public virtual object DeepClone() {
            return DeepClone(new EdidSettings());
        }


        protected EdidSettings DeepClone(EdidSettings obj) {
            if (obj == null) {
                return null;
            }

            obj.IsFixed = this.IsFixed;
            obj.Information = this.Information?.DeepClone() as EdidInformation ?? new EdidInformation(EdidInformation.EmptyEDID);

            return obj;
        }
    }
}
