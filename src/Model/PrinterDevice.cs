namespace BelnoBex.Model
{
    /// <summary>
    /// A printer found on this computer or its network.
    /// </summary>
    public class PrinterDevice
    {
        public string SerialNumber { get; set; }
        public string ProductNumber { get; set; }
        public string ProductLineCode { get; set; }
        public string ImageUri { get; set; }
        public string Name { get; set; }
        public string Manufacturer { get; set; }
    }
}
