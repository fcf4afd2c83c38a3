// Stand-in for the host's page viewer (HPSFViewer.exe). It is started as
//   HPSFViewer.exe <page> "<folder>" ResourceName=<app> version=<version>
// and opens <folder>\<page>.html with the default browser.
using System.Diagnostics;
using System.IO;

namespace HPSFViewer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
                return 1;
            string page = Path.Combine(args[1], args[0] + ".html");
            if (!File.Exists(page))
                return 2;
            Process.Start(page);
            return 0;
        }
    }
}
