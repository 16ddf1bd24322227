/*
 * Wraps a settable AirScanData reference, which starts out as null.
 */
namespace ZaldaLor
{
    public class EvAirScanEnd
    {
        public AirScanData ScanData { get; set; }
    }
}
