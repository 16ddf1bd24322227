/*
 * Contract of int-returning connection, scan, table and recon commands, plus two methods that
 * deliver error messages and images through callbacks the caller supplies.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using ZaldaLor;

public interface NovelCTACQ
{
    int Connection();
    int DisConnection();
    int RunCTScan();
    int StopCTScan();
    int MoveTable();
    int StopMoveTable();
    int RunPostRecon(ArrayList reconDatas);
    void GetErroMessageInfo(Action<MessageHeader> messageAction);
    void GetImage(Action<NovelImageInfo> showImageAction);
}
