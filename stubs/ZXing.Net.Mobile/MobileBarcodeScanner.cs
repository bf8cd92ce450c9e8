// Stand-in for the camera scanner library's one-shot scanner: it takes one frame from the camera
// stand-in and gives what ZXing.Net read in it, or null when nothing was read.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }

    public class MobileBarcodeScanner
    {
        public Task<Result> Scan()
        {
            return Task.Run(() => Camera.Read(null));
        }
    }
}
