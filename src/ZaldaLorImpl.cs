/*
 * Public entry point that wires one SCModule and one RCModule into an InitTask, a ScanTask and a
 * TaskDistribution, and registers each task's handlers in TaskDistribution's tables keyed by
 * TaskID. Most public methods forward to one task. Subscription methods wrap the caller's callback
 * so the latest laser state, heat storage, X-ray event and horizontal table position are cached
 * here before the callback runs. These wrappers are assigned, not added, so a later call replaces
 * the earlier subscriber; SetEvEmergencyNotify instead adds handlers.
 */
using System;
using System.Collections;
using System.Timers;
using NovelLogManagement;


namespace ZaldaLor
{
    public class ZaldaLorImpl
    {
        private SCModule sCModule;
        private RCModule rCModule;
        private InitTask initTask;
        private ScanTask scanTask;
        private TaskDistribution taskDistribution;

        private EvHeatStorage heatStorage;
        /// <summary>
        /// These cached values change only through the wrapper callbacks below and through
        /// RunSetLaser, and keep their defaults until the first event.
        /// </summary>
        private float currentTablePositionHz = 0.0f;
        private int laser;
        public int LaserState { get => laser;  }
        private EvXray Xray;
        public EvHeatStorage CurrentHeatStorage { get => heatStorage;  }
        public float CurrentTablePositionHz { get =>  currentTablePositionHz; }

        public ZaldaLorImpl()
        {
            this.sCModule = new SCModule();
            this.rCModule = new RCModule();
            // Both tasks and the distributor receive the same module instances, so one pair of
            // connections carries all session traffic.
            this.initTask = new InitTask(this.sCModule, this.rCModule);
            this.scanTask = new ScanTask(this.sCModule, this.rCModule);
            this.taskDistribution = new TaskDistribution(this.sCModule, this.rCModule);



            // Routing: SC numbers KeepAlive, QueryHw, ScGetObject and EvHeatStorage go to
            // InitTask, and Scan, PostRecon, Movable, Warmup and AirCalibration go to ScanTask. On
            // RC, KeepAlive and ScGetObject reach InitTask, while Scan messages and image packets
            // reach ScanTask.
            this.taskDistribution.rCMsgCap[TaskID.KeepAlive] = this.initTask.RetrieveRCMessage;
            this.taskDistribution.rCMsgCap[TaskID.ScGetObject] = this.initTask.RetrieveRCMessage;
            this.taskDistribution.sCMsgCap[TaskID.KeepAlive] = this.initTask.RetrieveSCMessage;
            this.taskDistribution.sCMsgCap[TaskID.QueryHw] = this.initTask.RetrieveSCMessage;
            this.taskDistribution.sCMsgCap[TaskID.ScGetObject] = this.initTask.RetrieveSCMessage;
            this.taskDistribution.sCMsgCap[TaskID.EvHeatStorage] = this.initTask.RetrieveSCMessage;

            this.taskDistribution.rCImageCap[TaskID.Scan] = this.scanTask.RetrieveRCImagePacket;
            this.taskDistribution.rCMsgCap[TaskID.Scan] = this.scanTask.RetrieveRCMessage;
            this.taskDistribution.sCMsgCap[TaskID.Scan] = this.scanTask.RetrieveSCMessage;
            this.taskDistribution.sCMsgCap[TaskID.PostRecon] = this.scanTask.RetrieveSCMessage;
            this.taskDistribution.sCMsgCap[TaskID.Movable] = this.scanTask.RetrieveSCMessage;
            this.taskDistribution.sCMsgCap[TaskID.Warmup] = this.scanTask.RetrieveSCMessage;
            this.taskDistribution.sCMsgCap[TaskID.AirCalibration] = scanTask.RetrieveSCMessage;
          
         
        }

        public int Connect(string IP, ushort scMsgPort, ushort scNonimagePort,
            ushort rcMsgPort, ushort rcImagePort, ushort rcNonimagePort)
        {
            return this.initTask.Connect(IP, scMsgPort, scNonimagePort, rcMsgPort, rcImagePort, rcNonimagePort);
        }
        public int Disconnect()
        {
            return this.initTask.Disconnect();
        }

        /// <summary>
        /// Runs only InitTask, whose Run starts both modules.
        /// </summary>
        public void Run()
        {
            this.initTask.Run();
        }

        public int SetNotify(StartMoveNotify startMove, StartScanNotify startScan)
        {
            return this.scanTask.setNotify(startMove, startScan);
        }

        public int SetStartScanNotify(StartCTScanNotify startScanNotify)
        {
            return this.scanTask.SetStartCTScanNotify(startScanNotify);
        }
        public int SetMoveTableNotify(StartMoveTableNotify startMoveTable)
        {
            return this.scanTask.SetMoveTableNotify(startMoveTable);
        }

        private void GetCurrentTaskProcessInfo(ScanTaskProcessInfo processInfo)
        {
        }

        public int RunWarmup()
        {
            return this.scanTask.RunWarmup();
        }
        public int StartWarmup()
        {
            return this.scanTask.StartWarmup();
        }
        public int TermWarmup()
        {
            return this.scanTask.TermWarmup();
        }
        public int ConfirmEvEmergencyAck()
        {
            return this.scanTask.ConfirmEvEmergencyAck();
        }

        public void SetStartWarmupNotify(StartWarmupNotify startWarmup)
        {
            this.scanTask.SetStartWarmup(startWarmup);
        }

        public void SetEndWarmupNotiyfy(EndWarmupNotiyfy endWarmup)
        {
            this.scanTask.SetEndWarmupNotiyfy(endWarmup);
        }

        /// <summary>
        /// Adds to the emergency-acknowledgement handlers held by InitTask rather than replacing
        /// them, and returns its constant 0.
        /// </summary>
        public int SetEvEmergencyNotify(StartEvEmergencyAck startEvEmergency)
        {
            return this.initTask.SetEvEmergencyAck(startEvEmergency);
        }

        /// <summary>
        /// 设置开始空气定标通知
        /// </summary>
        /// <param name="scAirScan"></param>
        public void SetStartScAirScanNotify(StartScAirScanNotify scAirScan)
        {
            this.scanTask.SetStartScAirScanNotify(scAirScan);
        }

        /// <summary>
        /// 设置结束空气定标通知
        /// </summary>
        /// <param name="endAirScan"></param>
        public void SetEndAirScanNotify(EndAirScanNotify endAirScan)
        {
            this.scanTask.SetEndAirScanNotify(endAirScan);
        }

        /// <summary>
        /// 开始空气定标
        /// </summary>
        /// <returns></returns>
        public int StartScAirScan()
        {
            return this.scanTask.StartScAirScan();
        }

        /// <summary>
        /// 停止空气定标
        /// </summary>
        /// <returns></returns>
        public int TermAirScan()
        {
            return this.scanTask.TermAirScan();
        }

        /// <summary>
        /// Installs InitTask's heat-storage handler. Each event updates CurrentHeatStorage before
        /// calling the caller's action, which may be null.
        /// </summary>
        public void GetEvHeatStorage(Action<EvHeatStorage> action)
        {
            this.initTask.GetEvHeatStorageAction = (EvHeatStorage evHeatStorage) =>
            {
                heatStorage = evHeatStorage;
                action?.Invoke(evHeatStorage);
            };
        }

        public int Confirm(int NumberOfClusters, 
            int numProspectiveRecons, ArrayList Clusters, 
            ArrayList Recons)
        {
            return this.scanTask.RunScan(NumberOfClusters, numProspectiveRecons, Clusters, Recons);
        }

        /// <summary>
        /// Flips the cached laser state, asks ScanTask to apply it, and undoes the flip on a
        /// negative result. For example, state 0 sends 1, and if RunSetLaser returns -1 the state
        /// goes back to 0. A later EvLasers event overwrites the cache with the reported state.
        /// </summary>
        public int RunSetLaser()
        {
            laser = LaserState==0? 1 : 0;
            int ret = this.scanTask.RunSetLaser(laser);
            if (ret < 0)
            {
                laser = laser == 0 ? 1 : 0;
            }
            return ret;
        }

        public int Move()
        {
            return this.scanTask.MoveHz();
        }

        public int TableFixedPositionHz(float position)
        {
            return this.scanTask.TableFixedPositionHz(position);
        }

        public int StopMove()
        {
            return this.scanTask.StopMove();
        }

        public int TableFixedPositionVt(int position)
        {
            return this.scanTask.TableFixedPositionVt(position);
        }

        public int StopMoveVt()
        {
            return this.scanTask.StopMoveVt();
        }

        public int StartScan()
        {
            return this.scanTask.StartScan();
        }

        public int StopScan()
        {
            return this.scanTask.StopScan();
        }

        public int StopRotation()
        {
            return this.scanTask.StopRotation();
        }

        public int RunPostRecon(int numberRecons, ArrayList reconDatas)
        {
            return this.scanTask.RunPostRecon(numberRecons, reconDatas);
        }

        /// <summary>
        /// Returns -1 without sending when the list is null or empty. Otherwise it passes the
        /// list's count as the number of scans, with a deltaV of 0.
        /// </summary>
        public int RunAirScan(ArrayList scanData)
        {
            int ret = -1;
            if (scanData != null && scanData.Count > 0)
            {
                int deltaV = 0;
                ret = this.scanTask.RunAirScan(scanData.Count, deltaV, scanData);
            }
            return ret;
        }

        public void SubscribeEvAirScanEnd(Action<EvAirScanEnd> action)
        {
            this.scanTask.SubscribeEvAirScanEnd(action);
        }

        /// <summary>
        /// Both tasks report laser events, so the same wrapper is installed on each. The cache is
        /// updated before action runs, and action is called without a null check, so it must be
        /// non-null.
        /// </summary>
        public void SubscribeEvLasers(Action<int> action)
        {
            this.initTask.EvLasersAction = (int state) =>
            {
                laser = state;
                action(state);
            };
            this.scanTask.EvLasersAction = (int state) =>
            {
                laser = state;
                action(state);
            };
        }

        /// <summary>
        /// Caches the last X-ray event from either task before calling action, which must be
        /// non-null.
        /// </summary>
        public void SubscribeEvXray(Action<EvXray> action)
        {
            this.initTask.EvXrayAction = (EvXray xray) =>
            {
                Xray = xray;
                action(xray);
            };
            this.scanTask.EvXrayAction = (EvXray xray) =>
            {
                Xray = xray;
                action(xray);
            };
        }

        /// <summary>
        /// When TaskDistribution holds pixel data, the incoming info gets its current header, size
        /// and pixel array before forwarding. The array is assigned by reference, so the receiver
        /// sees TaskDistribution's buffer. Without pixel data the info is forwarded as received.
        /// </summary>
        public void ShowImageAction(Action<NovelImageInfo> showImageAction)
        {
            NovelLog.WriteLog(Log4NetLevel.INFO, "MelvaVo", this.GetType().Name, "ShowImageAction-->");
            this.taskDistribution.ShowImageAction = (NovelImageInfo imageData) =>
            {
                if (this.taskDistribution.ImagePixelData != null)
                {
                    imageData.ImageHeader = this.taskDistribution.ImageHeader;
                    imageData.Width = this.taskDistribution.ImageWidth;
                    imageData.Height = this.taskDistribution.ImageHeight;
                    imageData.ImagePixelData = taskDistribution.ImagePixelData;
                    Console.WriteLine("执行完成,PixelDataLength:{0}", imageData.ImagePixelData.Length);
                }
                NovelLog.WriteLog(Log4NetLevel.INFO, "MelvaVo", this.GetType().Name, "ShowImageAction-->:{0}", imageData.ImagePixelData?.Length);
                showImageAction(imageData);
            };
        }

        public void UpdateConnectStatus(Action<bool> action)
        {
            // Passes connection status changes from TaskDistribution through; a null action is
            // ignored.
            taskDistribution.ConnectStatusAction = (bool connect) =>
            {
                action?.Invoke(connect);
            };
        }

        public void GetMessageHeaderInfo(Action<MessageHeader> messageAction)
        {
            scanTask.MessageHeaderAction = (MessageHeader message) =>
            {
                messageAction?.Invoke(message);
            };
        }
        public void SubscribeTerminatedResult(Action<MessageHeader> messageAction)
        {
            this.scanTask.TerminatedMessageAction = (MessageHeader message)=>
            {
                messageAction?.Invoke(message);
            };
        }
       
        /// <summary>
        /// Only ScanTask progress reports whose trimmed command name is EndScan reach the caller. A
        /// null action leaves any earlier handler in place.
        /// </summary>
        public void GetCurrentTaskProcessInfo(Action<ScanTaskProcessInfo> action)
        {
            if (action != null)
            {
                this.scanTask.CurrentScanTaskInfo = (ScanTaskProcessInfo taskInfo) =>
                   {
                       if(taskInfo.CommandName.Trim()== "EndScan")
                       action?.Invoke(taskInfo);
                   };
            }
        }

        /// <summary>
        /// Horizontal position comes from InitTask and from ScanTask, and both round it to one
        /// decimal before caching. For example, 87.26 becomes 87.3 and 87.25 becomes 87.2, since
        /// Math.Round rounds midpoints to even.
        /// </summary>
        public void GetTableHzPositionAction(Action<float> action)
        {
            initTask.GetTableHzPosition = (float position) =>
             {
                 currentTablePositionHz= Convert.ToSingle(Math.Round(position, 1));
                 action?.Invoke(currentTablePositionHz);
             };
            scanTask.EvHzTbAction = (EvHzTbMv eV) =>
              {
                  currentTablePositionHz= Convert.ToSingle(Math.Round(eV.absoluteTableHorizontalPosition, 1));
                  action?.Invoke(currentTablePositionHz);
              };
        }





       
    }
    
}
