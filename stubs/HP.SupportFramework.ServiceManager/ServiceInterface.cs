// Stand-in for the support framework's HP.SupportFramework.ServiceManager.Interfaces.ServiceInterface: the
// product information service, answered from the product data file shipped beside this assembly.
using HP.SupportFramework.Common.Devices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace HP.SupportFramework.ServiceManager.Interfaces
{
    public class ServiceInterface
    {
        public static ServiceInterface Instance { get; } = new ServiceInterface();

        /// <summary>
        /// One ProductIDServiceResult per product id, null for an id the product data does not hold.
        /// </summary>
        public object[] GetDevicesInfoFromPID(string caller, List<string> serialNumbers, object options, List<string> productIds)
        {
            XElement products = XElement.Load(Path.Combine(Path.GetDirectoryName(typeof(ServiceInterface).Assembly.Location), "ProductData.xml"));
            return (productIds ?? new List<string>())
                .Select(id => products.Elements("Product").FirstOrDefault(product => string.Equals((string)product.Attribute("ProductNumber"), id, StringComparison.OrdinalIgnoreCase)))
                .Select(product => product == null ? null : new ProductIDServiceResult
                {
                    ProductNumber = (string)product.Attribute("ProductNumber"),
                    ProductName = (string)product.Attribute("ProductName"),
                    ProductLineCode = (string)product.Attribute("ProductLineCode"),
                    LgImgUri = (string)product.Attribute("LgImgUri"),
                })
                .ToArray<object>();
        }
    }
}
