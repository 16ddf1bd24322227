/*
 * Declares callback signatures, some taking no arguments and some taking a string or a float with
 * an optional bool defaulting to false, plus an interface whose only member is an EventHandler
 * event.
 */
using System;

namespace ZaldaLor
{
    public delegate void StartWarmupNotify();
    public delegate void StartCTScanNotify( string EvScanReady, bool isOK = false );
    public delegate void StartScanNotify( string EvScanReady );
    public delegate void StartMoveTableNotify( float HzPos, bool isOK = false );
    public delegate void StartMoveNotify( float HzPos );
    public delegate void StartScAirScanNotify();
    public delegate void EndAirScanNotify();
    public delegate void EndWarmupNotiyfy();
    public delegate void StartEvEmergencyAck();

    public interface IZaldaLor
    {
        event EventHandler OnGcbStatus;
    }
}
