/*
 * Holds two requests. One reports a module status by type, identifier, title and title key, and
 * the other sends the device's latitude and longitude as decimals.
 */
using TALNEVEX.Mobile.Modules;

namespace TALNEVEX.Mobile.Core.Models
{
    public class IdentityUpdateStatusModel : BaseModel
    {
        public ModuleType ModuleType { set; get; }

        public string ModuleIdentifier { get; set; }

        public string Title { set; get; }

        public string TitleKey { set; get; }
    }

    public class IdentityUpdateDeviceAddressModel : BaseModel
    {
        public decimal DeviceLat { get; set; }

        public decimal DeviceLng { get; set; }
    }
}
