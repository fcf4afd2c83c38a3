// Stand-in for the support framework's HP.SupportFramework.Common.Devices.ProductIDServiceResult: one
// product's details as the product information service answers them.
namespace HP.SupportFramework.Common.Devices
{
    public class ProductIDServiceResult
    {
        public string ProductNumber { get; set; }
        public string LgImgUri { get; set; }
        public string ProductLineCode { get; set; }
        public string ProductName { get; set; }
    }
}
