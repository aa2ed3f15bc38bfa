namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties {
    /// <summary>
    ///   một lớp tài nguyên mạnh kiểu, dành cho việc tra cứu chuỗi được bản địa hóa, v.v.
    /// </summary>
    // Lớp này được tự động tạo bởi lớp StronglyTypedResourceBuilder
    // thông qua một công cụ như ResGen hoặc Visual Studio.
    // Để thêm hoặc loại bỏ một thành viên, hãy chỉnh sửa tệp .ResX của bạn rồi chạy lại ResGen
    // với tùy chọn /str hoặc xây dựng lại dự án VS của bạn.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Trả về phiên bản ResourceManager được lưu trong bộ đệm bởi lớp này.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Ghi đè thuộc tính CurrentUICulture của luồng hiện tại cho tất cả
        ///   việc tra cứu tài nguyên bằng cách sử dụng lớp Tài nguyên mạnh kiểu này.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Failed to save IP settings: {0}.
        /// </summary>
        internal static string ErrorFailedSaveIPSettingsFormat {
            get {
                return ResourceManager.GetString("ErrorFailedSaveIPSettingsFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như This platform isn&apos;t supported.
        /// </summary>
        internal static string ErrorNotSupportPlatform {
            get {
                return ResourceManager.GetString("ErrorNotSupportPlatform", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tìm kiếm một tài nguyên cục bộ hóa kiểu Icon.
        /// </summary>
        internal static System.Drawing.Icon ethernet {
            get {
                object obj = ResourceManager.GetObject("ethernet", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Tìm kiếm một tài nguyên cục bộ hóa kiểu Icon.
        /// </summary>
        internal static System.Drawing.Icon ethernet_unplugged {
            get {
                object obj = ResourceManager.GetObject("ethernet_unplugged", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Tìm kiếm một tài nguyên cục bộ hóa kiểu Icon.
        /// </summary>
        internal static System.Drawing.Icon ethernetManagement {
            get {
                object obj = ResourceManager.GetObject("ethernetManagement", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Tìm kiếm một tài nguyên cục bộ hóa kiểu Icon.
        /// </summary>
        internal static System.Drawing.Icon ethernetOffline {
            get {
                object obj = ResourceManager.GetObject("ethernetOffline", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Detected that there is an IP in another adapter has the same IP configuration. {0}.
        /// </summary>
        internal static string InfoSameIPInDifferentAdapter {
            get {
                return ResourceManager.GetString("InfoSameIPInDifferentAdapter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như All the host address are 1&apos;s in binary. This may cause a network problem..
        /// </summary>
        internal static string WarningAllHostAddressAreOnes {
            get {
                return ResourceManager.GetString("WarningAllHostAddressAreOnes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như All the host address are 0&apos;s in binary. This may cause a network problem..
        /// </summary>
        internal static string WarningAllHostAddressAreZero {
            get {
                return ResourceManager.GetString("WarningAllHostAddressAreZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như All the network address are 0&apos;s in binary..
        /// </summary>
        internal static string WarningAllNetworkAddressAreZero {
            get {
                return ResourceManager.GetString("WarningAllNetworkAddressAreZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Cannot disable the network adapter: {0}.
        /// </summary>
        internal static string WarningCannotDisable {
            get {
                return ResourceManager.GetString("WarningCannotDisable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Cannot enable the network adapter: {0}.
        /// </summary>
        internal static string WarningCannotEnable {
            get {
                return ResourceManager.GetString("WarningCannotEnable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Cannot refresh the network adapter: {0}.
        /// </summary>
        internal static string WarningCannotRefreshAdapter {
            get {
                return ResourceManager.GetString("WarningCannotRefreshAdapter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Cannot rename the network adapter: {0}.
        /// </summary>
        internal static string WarningCannotRename {
            get {
                return ResourceManager.GetString("WarningCannotRename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như The provided DNS server already existed. Please choose a different one..
        /// </summary>
        internal static string WarningDnsAlreadyExisted {
            get {
                return ResourceManager.GetString("WarningDnsAlreadyExisted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như The provided gateway already existed. Please choose a different one..
        /// </summary>
        internal static string WarningGatewayAlreadyExisted {
            get {
                return ResourceManager.GetString("WarningGatewayAlreadyExisted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Invalid alternate DNS server. Please enter a valid IP..
        /// </summary>
        internal static string WarningInvalidAlternateDns {
            get {
                return ResourceManager.GetString("WarningInvalidAlternateDns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Invalid gateway. Please enter a valid IP if the gateway&apos;s needed or leave it empty if the gateway&apos;s not needed..
        /// </summary>
        internal static string WarningInvalidGateway {
            get {
                return ResourceManager.GetString("WarningInvalidGateway", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như The provided gateway is invalid.
        ///NOTE: If you don&apos;t need a gateway, leave the gateway address empty..
        /// </summary>
        internal static string WarningInvalidGatewayDetailed {
            get {
                return ResourceManager.GetString("WarningInvalidGatewayDetailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Invalid IP address.
        ///To make sure the IP is valid, please:
        ///(1) Check the formats, which only supports numbers and dot symbols..
        /// </summary>
        internal static string WarningInvalidIPAddress {
            get {
                return ResourceManager.GetString("WarningInvalidIPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Invalid subnet mask. Please make sure the subnet mask is valid..
        /// </summary>
        internal static string WarningInvalidMask {
            get {
                return ResourceManager.GetString("WarningInvalidMask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Invalid preferred DNS server. Please enter a valid IP..
        /// </summary>
        internal static string WarningInvalidPreferredDns {
            get {
                return ResourceManager.GetString("WarningInvalidPreferredDns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như The provided subnet mask is invalid. It should be between 8 to 32..
        /// </summary>
        internal static string WarningInvalidSubnetPrefixLength {
            get {
                return ResourceManager.GetString("WarningInvalidSubnetPrefixLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như The provided IP has already existed. Please choose a different one..
        /// </summary>
        internal static string WarningIpAlreadyExisted {
            get {
                return ResourceManager.GetString("WarningIpAlreadyExisted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Missing IP address. Please enter a valid IP address..
        /// </summary>
        internal static string WarningMissingIPAddress {
            get {
                return ResourceManager.GetString("WarningMissingIPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Missing subnet mask. Please enter a valid subnet mask..
        /// </summary>
        internal static string WarningMissingSubnetMask {
            get {
                return ResourceManager.GetString("WarningMissingSubnetMask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như You can only have one default gateway. This page will delete all the existed default gateway. Are you sure to continue..
        /// </summary>
        internal static string WarningMultipleGateways {
            get {
                return ResourceManager.GetString("WarningMultipleGateways", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như The name already exists. Please choose a different one..
        /// </summary>
        internal static string WarningNameAlreadyExisted {
            get {
                return ResourceManager.GetString("WarningNameAlreadyExisted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như No item is selected..
        /// </summary>
        internal static string WarningNoItemSelected {
            get {
                return ResourceManager.GetString("WarningNoItemSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như It appears that the IP address or the gateway address are not in the same network segment. Please make sure the addresses are valid..
        /// </summary>
        internal static string WarningNotInSameNetworkSegment {
            get {
                return ResourceManager.GetString("WarningNotInSameNetworkSegment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Only support IPv4 format.
        ///To make sure the IP is valid, please:
        ///(1) Check the formats, which only supports numbers and dot symbol; (2) Check the scope, which only supports 0 ~ 255 for one segment. Invalid format example: 192.1688.22; Invalid scope example: 346.22.15.2..
        /// </summary>
        internal static string WarningNotSupportIPv4Format {
            get {
                return ResourceManager.GetString("WarningNotSupportIPv4Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như Only support IPv6 format.
        ///To make sure the IP is valid, please check the formats..
        /// </summary>
        internal static string WarningNotSupportIPv6Format {
            get {
                return ResourceManager.GetString("WarningNotSupportIPv6Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như The alternate DNS server and the preferred DNS server are identical. Please set a different DNS server address..
        /// </summary>
        internal static string WarningSameDnsServers {
            get {
                return ResourceManager.GetString("WarningSameDnsServers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như The gateway is identical to the IP. Please set a different gateway..
        /// </summary>
        internal static string WarningSameIPAndGateway {
            get {
                return ResourceManager.GetString("WarningSameIPAndGateway", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự như WMI service is not running on this machine, please manually turn it on..
        /// </summary>
        internal static string WarningWmiNotRunning {
            get {
                return ResourceManager.GetString("WarningWmiNotRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tìm kiếm một tài nguyên cục bộ hóa kiểu Icon.
        /// </summary>
        internal static System.Drawing.Icon wifi {
            get {
                object obj = ResourceManager.GetObject("wifi", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Tìm kiếm một tài nguyên cục bộ hóa kiểu Icon.
        /// </summary>
        internal static System.Drawing.Icon wifi_notconnected {
            get {
                object obj = ResourceManager.GetObject("wifi_notconnected", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Tìm kiếm một tài nguyên cục bộ hóa kiểu Icon.
        /// </summary>
        internal static System.Drawing.Icon wifiOffine {
            get {
                object obj = ResourceManager.GetObject("wifiOffine", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
