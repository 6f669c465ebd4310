#pragma warning disable 1591
#pragma warning disable 419

namespace PetRescueAPP {
    public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant {
        public Resource() :
                base() {
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 419
