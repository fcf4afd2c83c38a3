/*
 * Fills in missing details of a PrinterDevice by looking up its product number in a product
 * information service, reached through the CommonUtils framework invocation helpers. The method
 * drops any text from '#' on in the product number and asks the service for matching devices. It
 * reads several properties from the first result and copies each one into the device only where
 * the device's own value is empty. It returns whether a result with a product number came back;
 * any exception makes it return false.
 */
namespace BelnoBex.Model
{
    using HP.SupportFramework.Common.Utilities;
    using BelnoBex.Utils;
    using BelnoBex.ViewModel;
    using Hp.PrintScanDoctor;
    using Hp.PrintScanDoctor.Enums;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    internal static class ProductWebService
    {
        /// <summary>
        /// Gets the product image file from PIDS.
        /// </summary>
        /// <param name="printerDevice">The printer device.</param>
        /// <returns>bool</returns>
        internal static bool GetProductImageFileFromPIDS(ref PrinterDevice printerDevice)
        {
            // Becomes true only after a result with a product number has been applied, even if
            // every field was already set and nothing changed.
            bool hasUpdates = false;
            object productInformationService = null;

            try
            {
                if (printerDevice != null)
                {
                    List<string> serialNumbers = null;

                    List<string> productIds = null;
                    string printerProductNumber = printerDevice.ProductNumber;

                    // A null product number leaves productIds null, and the lookup is still made.
                    if (printerProductNumber != null)
                    {
                        // Everything from the first '#' is dropped, so X1Y2#Z becomes X1Y2.
                        if(printerProductNumber.Contains('#'))
                        {
                            printerProductNumber = printerProductNumber.Substring(0, printerProductNumber.IndexOf('#'));
                        }

                        productIds = new List<string>() { printerProductNumber, };
                    }
                    
                    // These are positional arguments for GetDevicesInfoFromPID; the serial number
                    // list is always null here.
                    object[] args = new object[] { "HPPrinterOfflineCheck", serialNumbers, null, productIds };

                    // Get an instance of the IDeviceService.
                    productInformationService = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Instance", null, null);

                    // Call the GetDevicesInfoFromPID method.
                    object[] deviceResult = CommonUtils.InvokeHPFrameworkServiceInterface<object[]>("GetDevicesInfoFromPID", args, productInformationService);

                    // An empty result array makes deviceResult[0] throw, and the catch turns that
                    // into a false return.
                    if ((deviceResult != null) && (deviceResult[0] != null))
                    {
                        // NOTE: This will only apply to a single device.  To get more devices, iterate through the results.
                        object productNumber = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductNumber", null, deviceResult[0]);

                        // A first result without a product number leaves the device untouched and
                        // the return value false.
                        if (productNumber != null)
                        {
                            object lgImgUri = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "LgImgUri", null, deviceResult[0]);
                            object productLineCode = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductLineCode", null, deviceResult[0]);
                            object productName = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductName", null, deviceResult[0]);

                            // Set the missing printer information.
                            if (string.IsNullOrEmpty(printerDevice.ProductLineCode))
                            {
                                // Fields that already hold text are kept and only null or empty
                                // ones are filled. A null service value leaves the field null.
                                printerDevice.ProductLineCode = (productLineCode == null ? null : productLineCode.ToString());
                            }

                            if (string.IsNullOrEmpty(printerDevice.ImageUri))
                            {
                                printerDevice.ImageUri = (lgImgUri == null ? null : lgImgUri.ToString());
                            }

                            if (string.IsNullOrEmpty(printerDevice.ProductNumber))
                            {
                                printerDevice.ProductNumber = (productNumber == null ? null : productNumber.ToString());
                            }

                            if (string.IsNullOrEmpty(printerDevice.Name))
                            {
                                printerDevice.Name = (productName == null ? null : productName.ToString());
                            }

                            if (string.IsNullOrEmpty(printerDevice.Manufacturer))
                            {
                                // Manufacturer is filled with a fixed value, not taken from the
                                // result.
                                printerDevice.Manufacturer = "HP";
                            }

                            hasUpdates = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed, and any fields assigned before the failure keep their
                // new values.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetProductImageFileFromPIDS() => " + ex.Message, DebugLog.IndentType.None);
                }
            }

            return hasUpdates;
        }
    }
}
