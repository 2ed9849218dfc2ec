/*
 * Drives one FS2X camera through shared static state. Init picks the first enumerated camera,
 * wires its events and opens it with saved or default parameters, and StartGrab then starts
 * acquisition. Each GrabStarted event resets a ring of display lines sized to the configured
 * sample count, creates a new SPE sample and queues PreData on the thread pool. The GrabedData
 * handler only enqueues frames and pulses a lock; PreData dequeues them, applies optional
 * dark-current and lens corrections, renders a display line and writes both into the current ring
 * slot. When acquisition has ended and the queue is empty, PreData sets the line count, reorders a
 * wrapped sample and reports completion, after which MeasuredImage rebuilds the picture in
 * acquisition order.
 */
using Cameras;
using Cameras.Parms;
using BrireTo.IQ.Enums;
using BrireTo.IQ.Globals;
using FS2XCameras;
using Hyperspectral.Images;
using Hyperspectral.SpectralFile;
using Hyperspectral.SpectralProc;
using Hyperspectral.Tools;
using Log;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace BrireTo.IQ.Handles
{
    /// <summary>
    /// 相机管理
    /// </summary>
    class CameraHandler
    {
        /// <summary>
        /// 当前相机
        /// </summary>
        public static FS2XCamera Camera;
        /// <summary>
        /// 抓取模式
        /// </summary>
        internal static EnumGrabType GrabType = EnumGrabType.GrabData;
        /// <summary>
        /// 是否是捕获的样本
        /// </summary>
        public static bool IsGrabSample => Spe != null && IsGrabCompleted && GrabType == EnumGrabType.GrabData;
        /// <summary>
        /// 相机数据队列
        /// </summary>
        private static ConcurrentQueue<GrabData> GrabDatas = new ConcurrentQueue<GrabData>();
        /// <summary>
        /// 图像字节
        /// </summary>
        private static byte[][] ImageBytes;
        /// <summary>
        /// 图像数量
        /// </summary>
        private static int ImageNum = 0;
        /// <summary>
        /// 图像索引
        /// </summary>
        private static int ImageIndex = 0;
        /// <summary>
        /// 上一幅抓取的数据
        /// </summary>
        private static GrabData LastGrabData;
        /// <summary>
        /// 抓图完成
        /// </summary>
        public static bool IsGrabCompleted = true;
        /// <summary>
        /// 抓取数量
        /// </summary>
        public static int GrabNumber = 0;
        /// <summary>
        /// 抓图完成回调
        /// </summary>
        private static Action GrabCompleted;
        /// <summary>
        /// 数据处理锁
        /// </summary>
        private static object lockPreData = new object();
        /// <summary>
        /// 获取测量图像，图像字节为合并的采样数，图像宽度（长度）为图像宽度/合并的波长数
        /// </summary>
        internal static Bitmap MeasuredImage
        {
            // Unrolls the ring so the oldest kept line comes first. Example with 5 slots after 7
            // processed frames (ImageNum 7, ImageIndex 2): tranferNum is 5 and shift is 2, so
            // slots 2, 3 and 4 go to rows 0–2 and slots 0 and 1 go to rows 3–4. With 3 frames in 5
            // slots (ImageIndex 3), shift equals tranferNum, the first copy is skipped and slots
            // 0–2 map straight to rows 0–2.
            get
            {
                // Null before any grab has allocated the ring, while no frame has been processed
                // yet, or when RefreshImageBytes got null from its render function.
                if (ImageBytes == null || ImageNum == 0) { return null; }
                //当前已经完成的图像数量ImageNum；ImageBytes为循环rgb图像队列，队长为合并后的相机采样输；ImageIndex为循环数组当前索引
                int tranferNum = Math.Min(ImageBytes.Length, ImageNum);//需要保存的图像数量
                int shift = Math.Min(tranferNum, ImageIndex);//之前采集的图像数量
                // The target has the full ring length, but only the first tranferNum rows are
                // filled and passed to ToBitmap together with Spe.Samples, so a sample must exist
                // whenever the ring does.
                var bytes = new byte[ImageBytes.Length][];
                if (shift < tranferNum)//之前采集的图像数量不足，且之后需要采集图像补充，体现为队列尚未采集满，还有部分是数组初始化后的空白数据
                {
                    Array.Copy(ImageBytes, shift, bytes, 0, tranferNum - shift);//之前采集的图像拷贝到目标队列
                }
                // After RefreshImageBytes, ImageIndex is 0, so this copies nothing and the earlier
                // copy has already taken every row in order.
                Array.Copy(ImageBytes, 0, bytes, tranferNum - shift, shift);//将原始队列采集的图像补充到目标队列
                return Images.ToBitmap(bytes, tranferNum, Spe.Samples);
            }
        }
        /// <summary>
        /// 采集的样本
        /// </summary>
        public static SPE Spe;
        /// <summary>
        /// 波长缓存
        /// </summary>
        private static SpectraOfSPE SpeHandles = SpectraFactory.SpectraOfSPE(global::Hyperspectral.SpectralFile.EnumInterleave.BIL);
        /// <summary>
        /// 线数据处理
        /// </summary>
        private static SpectraOfLine LineHandles = SpectraFactory.SpectraOfLine(global::Hyperspectral.SpectralFile.EnumInterleave.BIL);
        /// <summary>
        /// 点数据处理
        /// </summary>
        private static SpectraOfPoint PointHandles = SpectraFactory.SpectraOfPoint(global::Hyperspectral.SpectralFile.EnumInterleave.BIL);
        /// <summary>
        /// 初始化相机
        /// </summary>
        /// <param name="CameraOpened">相机开启</param>
        /// <param name="CameraClosed">相机关闭</param>
        /// <returns></returns>
        public static bool Init(Action CameraOpened, Action CameraClosed)
        {
            // An open camera is kept as it is, so its events are not wired a second time.
            if (Camera?.IsOpen == true) { return true; }
            //关闭已经打开的相机
            List<FS2XCameraInfo> cameras;
            try
            {
                // Disposing the previous camera shares this try with enumeration, so a failure in
                // either one makes Init return false.
                Camera?.Dispose();
                cameras = FS2XEnumerate.GetCameras();
            }
            catch (Exception ex)
            {
                LogTool.WriteLog("获取相机列表失败", ex);
                return false;
            }
            //初始化相机
            if (cameras?.Count > 0)
            {
                try
                {
                    // Only the first enumerated camera is used.
                    Camera = FS2XEnumerate.InitCamera(cameras[0]);
                }
                catch (Exception ex)
                {
                    LogTool.WriteLog("初始化相机失败", ex);
                    return false;
                }
            }
            if (Camera == null) { return false; }
            // The wrappers call through ?. so callers may pass null callbacks.
            Camera.CameraOpened += () => { CameraOpened?.Invoke(); };//相机开启
            Camera.CameraClosed += () => { CameraClosed?.Invoke(); };//相机关闭
            Camera.GrabStarted += () =>//相机抓图开始
            {
                // Each grab restarts the ring: counters go back to zero and a fresh array gets one
                // slot per configured sample count, which is also the Lines value that CreateHdr
                // writes.
                ImageIndex = 0;
                ImageNum = 0;
                GrabNumber = 0;
                ImageBytes = new byte[(int)GlobalSettings.CameraSetting.Samples.Value][];
                // CreateHdr reads GrabType, which StartGrab stores before it starts the camera.
                var hdr = CreateHdr();
                // The previous sample is disposed before a new one, named by a fresh GUID, is
                // created in the local application data folder.
                Spe?.Dispose();
                Spe = new SPE(Guid.NewGuid().ToString(), hdr, GlobalSettings.ApplyInfo.LocalApplicationData);
                // Set true again only at the end of PreData; while it is false, IsGrabSample is
                // false and StopGrab keeps the queue.
                IsGrabCompleted = false;
                FuncHandler func = new FuncHandler();
                Func<GrabData, int, byte[]> displayFunc = null;
                float[] blackData = null;
                Dictionary<int, float[][]> coefficient = null;
                int bands = 0;
                int samples = 0;
                // Whiteboard and blackboard grabs only render the raw line. The dark line and lens
                // coefficients stay null and zero, so PreData stores these frames uncorrected.
                if (GrabType == EnumGrabType.Whiteboard)
                {
                    displayFunc = func.FuncOriginalImageByLine();
                }
                else if (GrabType == EnumGrabType.Blackboard)
                {
                    displayFunc = func.FuncOriginalImageByLine();
                }
                else if (GrabType == EnumGrabType.GrabData)
                {
                    // The display function is chosen once, when this handler runs, and kept for
                    // the whole grab; a later mode change reaches the image only through
                    // RefreshImageBytes.
                    if (GlobalSettings.DisplaySetting.DisplayMode == EnumDisplayMode.Reflectivity)
                    {
                        displayFunc = func.FuncReflectanceImageByLine();
                    }
                    else if (GlobalSettings.DisplaySetting.DisplayMode == EnumDisplayMode.CIERGB)
                    {
                        displayFunc = func.FuncCIERGBImageByLine();
                    }
                    else
                    {
                        displayFunc = func.FuncOriginalImageByLine();
                    }
                    // The dark line is read from the reference itself, since GetBlackData gives null once
                    // the new recording says dark current is deducted; when off, PreData skips that step.
                    blackData = GlobalSettings.CalibrationSetting.DeductingDarkCurrent ? CorrectionDataHandler.LoadBlackCorrectionData()?.GetLineData(0) : null;//黑电流数据
                    if (GlobalSettings.CalibrationSetting.LensCorrection)//镜头校正
                    {
                        // Loaded only when lens correction is enabled; its Surface, Bands and
                        // Samples go to PreData together.
                        var info = LensAdjustInfo.FromFile(GlobalSettings.CalibrationSetting.LensCorrectionFile);
                        coefficient = info.Surface;
                        bands = info.Bands;
                        samples = info.Samples;
                    }
                }
                // PreData reads this anonymous object by reflection, so these property names must
                // match the strings it looks up. A renamed property gives a null PropertyInfo and
                // a NullReferenceException in PreData.
                ThreadPool.QueueUserWorkItem(PreData, new { FuncDisplayImage = displayFunc, BlackLineData = blackData, Coefficient = coefficient, Coefficient_Band = bands, Coefficient_Samples = samples });//处理数据
            };
            // GrabNumber counts frames received. It can exceed ImageNum, the count that PreData
            // processed.
            Camera.GrabStopped += () => { LogTool.WriteLog($"总共采集到的帧数={GrabNumber}"); };//相机抓图结束
            Camera.GrabedData += (GrabData grabData) =>//抓取到图像
            {
                // The camera callback only enqueues and counts frames, which keeps the correction
                // and rendering work on the PreData thread.
                GrabDatas.Enqueue(grabData);
                GrabNumber++;
                // Monitor.Pulse must be called while the lock is held. It wakes PreData when it is
                // waiting on an empty queue, so it does not sleep out its 100 ms timeout.
                lock (lockPreData)
                {
                    Monitor.Pulse(lockPreData);
                }
            };
            // Each reported parameter is read back from the camera into the settings, and the
            // settings are saved once after the whole batch.
            Camera.ParamChanged += (paramTypes) =>
            {
                LogTool.WriteLog("============================ paramTypes=" + paramTypes.Length);
                foreach (var paramType in paramTypes)
                {
                    switch (paramType)
                    {
                        case EnumParamType.PixelFormat:
                            GlobalSettings.CameraSetting.PixelFormat = Camera.GetPixelFormat();
                            LogTool.WriteLog("PixelFormat=" + GlobalSettings.CameraSetting.PixelFormat.Value);
                            break;
                        case EnumParamType.BandBinning:
                            GlobalSettings.CameraSetting.BandBinning = Camera.GetBandBinning();
                            LogTool.WriteLog("BandBinning=" + GlobalSettings.CameraSetting.BandBinning.Value);
                            break;
                        case EnumParamType.SampleBinning:
                            GlobalSettings.CameraSetting.SampleBinning = Camera.GetSampleBinning();
                            LogTool.WriteLog("SampleBinning=" + GlobalSettings.CameraSetting.SampleBinning.Value);
                            break;
                        case EnumParamType.BandROI:
                            GlobalSettings.CameraSetting.BandROI = Camera.GetBandROI();
                            LogTool.WriteLog("BandROI=" + GlobalSettings.CameraSetting.BandROI.BandZones.Count);
                            break;
                        case EnumParamType.ExposureTime:
                            GlobalSettings.CameraSetting.ExposureTime = Camera.GetExposureTime();
                            LogTool.WriteLog("ExposureTime=" + GlobalSettings.CameraSetting.ExposureTime.Value);
                            break;
                        case EnumParamType.AcquisitionFrameRate:
                            GlobalSettings.CameraSetting.AcquisitionFrameRate = Camera.GetAcquisitionFrameRate();
                            LogTool.WriteLog("AcquisitionFrameRate=" + GlobalSettings.CameraSetting.AcquisitionFrameRate.Value);
                            break;
                        case EnumParamType.Gain:
                            GlobalSettings.CameraSetting.Gain = Camera.GetGain();
                            LogTool.WriteLog("Gain=" + GlobalSettings.CameraSetting.Gain.Value);
                            break;
                        case EnumParamType.SampleDirection:
                            GlobalSettings.CameraSetting.SampleDirection = Camera.GetSampleDirection();
                            LogTool.WriteLog("SampleDirection=" + GlobalSettings.CameraSetting.SampleDirection.Value);
                            break;
                        case EnumParamType.BandDirection:
                            GlobalSettings.CameraSetting.BandDirection = Camera.GetBandDirection();
                            LogTool.WriteLog("BandDirection=" + GlobalSettings.CameraSetting.BandDirection.Value);
                            break;
                        case EnumParamType.Samples:
                            GlobalSettings.CameraSetting.Samples = Camera.GetSamples();
                            LogTool.WriteLog("Samples=" + GlobalSettings.CameraSetting.Samples.Value);
                            break;
                        case EnumParamType.Bands:
                            GlobalSettings.CameraSetting.Bands = Camera.GetBands();
                            LogTool.WriteLog("Bands=" + GlobalSettings.CameraSetting.Bands.Value);
                            break;
                        case EnumParamType.Wavelength:
                            GlobalSettings.CameraSetting.Wavelength = Camera.GetWavelength();
                            LogTool.WriteLog("Wavelength=" + GlobalSettings.CameraSetting.Wavelength.Value.Length);
                            break;
                    }
                }
                GlobalSettings.CameraSetting.Save();
                LogTool.WriteLog("============================ SaveParamTypes");
            };
            // Dispose sets Camera to null, which also ends a running PreData loop once the queue
            // is empty.
            Camera.ConnectionLost += () => { Dispose(); };
            //打开相机
            try
            {
                // A missing or zero saved frame rate is treated as having no saved configuration.
                // The camera opens with exposure 5000, 12-bit pixels and the saved binnings, and
                // every parameter is then read back and saved, so a later Init can take the other
                // branch when the read-back frame rate is nonzero.
                if (GlobalSettings.CameraSetting.AcquisitionFrameRate == null || GlobalSettings.CameraSetting.AcquisitionFrameRate.Value == 0)
                {
                    Camera.OpenCamera(new ExposureTime { Value = 5000 }, new PixelFormat { Value = EnumPixelFormat.bit12 }, GlobalSettings.CameraSetting.SampleBinning, GlobalSettings.CameraSetting.BandBinning);
                    GlobalSettings.CameraSetting.PixelFormat = Camera.GetPixelFormat();
                    GlobalSettings.CameraSetting.BandBinning = Camera.GetBandBinning();
                    GlobalSettings.CameraSetting.SampleBinning = Camera.GetSampleBinning();
                    GlobalSettings.CameraSetting.BandROI = Camera.GetBandROI();
                    GlobalSettings.CameraSetting.ExposureTime = Camera.GetExposureTime();
                    GlobalSettings.CameraSetting.AcquisitionFrameRate = Camera.GetAcquisitionFrameRate();
                    GlobalSettings.CameraSetting.Gain = Camera.GetGain();
                    GlobalSettings.CameraSetting.Samples = Camera.GetSamples();
                    GlobalSettings.CameraSetting.Bands = Camera.GetBands();
                    GlobalSettings.CameraSetting.Wavelength = Camera.GetWavelength();
                    GlobalSettings.CameraSetting.Save();
                    LogTool.WriteLog($"OpenCamera AcquisitionFrameRate=" + 
                        GlobalSettings.CameraSetting.AcquisitionFrameRate.Value +
                        "  AcquisitionFrameRateMax=" +
                        GlobalSettings.CameraSetting.AcquisitionFrameRate.Max);
                }
                else
                {

                    LogTool.WriteLog($"OpenCamera AcquisitionFrameRate=" + 
                        GlobalSettings.CameraSetting.AcquisitionFrameRate.Value +
                        "  AcquisitionFrameRateMax=" +
                        GlobalSettings.CameraSetting.AcquisitionFrameRate.Max);
                    // Opens with every saved parameter, including the band ROI and the frame rate.
                    Camera.OpenCamera(GlobalSettings.CameraSetting.ExposureTime, GlobalSettings.CameraSetting.PixelFormat, GlobalSettings.CameraSetting.Gain, GlobalSettings.CameraSetting.BandBinning, GlobalSettings.CameraSetting.SampleBinning, GlobalSettings.CameraSetting.BandROI, GlobalSettings.CameraSetting.AcquisitionFrameRate);
                }
            }
            catch (Exception ex)
            {
                // A camera that failed to open is disposed and Camera is cleared, so the next Init
                // enumerates again.
                LogTool.WriteLog("打开相机失败", ex);
                Dispose();
                return false;
            }
            return true;
        }
        /// <summary>
        /// 释放
        /// </summary>
        public static void Dispose()
        {
            // Camera is set to null after disposal; the ?. calls in Init, StartGrab, StopGrab and
            // PreData rely on that null to skip camera work.
            Camera?.Dispose();
            Camera = null;
        }
        /// <summary>
        /// 开始抓图
        /// </summary>
        /// <param name="grabType"></param>
        /// <param name="grabCompleted"></param>
        public static void StartGrab(EnumGrabType grabType, Action grabStarted, Action grabCompleted)
        {
            // The caller's start callback runs before any camera state is touched.
            grabStarted?.Invoke();
            // GrabType and the completion callback are stored before the camera starts, because
            // the GrabStarted handler, CreateHdr and PreData read them.
            GrabType = grabType;
            GrabCompleted = grabCompleted;
            var frameRateMax = GlobalSettings.CameraSetting.AcquisitionFrameRate.Max;
            var samples = (int)GlobalSettings.CameraSetting.Samples.Value;
            var strideSample = (int)GlobalSettings.CameraSetting.SampleBinning.Value;
            // A blackboard grab requests 100 lines from the camera, while the ring and the header
            // are still sized from the configured sample count.
            if (grabType == EnumGrabType.Blackboard)
            {
                samples = 100;
            }
            LogTool.WriteLog($"开始抓图 当前配置 帧率：{frameRateMax} 采集行数：{samples} 波段个数：{GlobalSettings.CameraSetting.Bands.Value} 采样合并：{strideSample} 波长合并：{GlobalSettings.CameraSetting.BandBinning.Value}");
            // Like the call below, this line tolerates a missing camera; its values are then empty.
            LogTool.WriteLog($"开始抓图 相机配置 帧率：{Camera?.GetAcquisitionFrameRate().Value} 采集行数：{Camera?.GetSamples().Value} 波段个数：{Camera?.GetBands().Value} 采样合并：{Camera?.GetSampleBinning().Value} 波长合并：{Camera?.GetBandBinning().Value}");
            // With no camera, nothing starts and no GrabStarted event follows.
            Camera?.StartGrab(frameRateMax, samples, strideSample, true);
        }
        /// <summary>
        /// 结束抓图
        /// </summary>
        public static void StopGrab()
        {
            Camera?.StopGrab();
            // A running PreData loop drains the frames still queued, so the sample keeps its last
            // lines; only when none runs is a new, empty queue assigned.
            if (IsGrabCompleted) { GrabDatas = new ConcurrentQueue<GrabData>(); }
        }
        /// <summary>
        /// 处理数据
        /// </summary>
        /// <param name="obj">回调函数</param>
        private static void PreData(object obj)
        {
            // The names must match the anonymous object queued by the GrabStarted handler; the two
            // ints are unboxed and would throw if they were absent.
            var procFunction=obj.GetType().GetProperty("FuncDisplayImage").GetValue(obj) as Func<GrabData,int,byte[]>;//显示图像的函数
            var blackData= obj.GetType().GetProperty("BlackLineData").GetValue(obj) as float[];//黑电流数据
            var coefficient = obj.GetType().GetProperty("Coefficient").GetValue(obj) as Dictionary<int, float[][]>;//平场矫正系数
            var coefficient_Band= (int)obj.GetType().GetProperty("Coefficient_Band").GetValue(obj);//平场矫正系数对象波段
            var coefficient_Samples =(int)obj.GetType().GetProperty("Coefficient_Samples").GetValue(obj);//平场矫正系数对象采集行数
            // Keeps running while the camera grabs or frames remain, so frames still queued after
            // the stop are processed before the sample is finalised.
            while (Camera?.IsGrab == true || !GrabDatas.IsEmpty)
            {
                if (GrabDatas.IsEmpty)
                {
                    lock (lockPreData)
                    {
                        // The 100 ms timeout lets the loop recheck IsGrab even when no pulse
                        // arrives, for example after the camera has stopped.
                        Monitor.Wait(lockPreData, 100);
                    }
                }
                else
                {
                    if (GrabDatas.TryDequeue(out GrabData grabData))
                    {
                        try
                        {
                            // Format code 1 for Mono8 and 12 otherwise, the same mapping that
                            // CreateHdr writes as DataType. Both corrections receive it.
                            var originalPixeFormat = grabData.PixelFormat == EnumPixelFormat.Mono8 ? 1 : 12;
                            if(blackData != null)
                            { 
                                // The dark-corrected values replace the frame's values before any
                                // later step sees them.
                                grabData.Values = LineHandles.BlackCalibrationFormLine(grabData.Values, blackData, grabData.Samples, grabData.Bands, originalPixeFormat);//黑电流校正
                            }
                            if(coefficient != null)
                            {
                                // Unlike the dark step, nothing is assigned back here. It receives
                                // the running frame count ImageNum, not the ring slot, along with
                                // the coefficient band and sample sizes.
                                LineHandles.SufaceLensCalibration(grabData.Values, ImageNum, grabData.Samples, grabData.Bands, originalPixeFormat, coefficient, coefficient_Band, coefficient_Samples);//镜头校正
                            }
                            LastGrabData = grabData;//上一次抓取的数据
                            // A null display function leaves a null slot in the ring.
                            var image = procFunction?.Invoke(grabData, ImageNum);
                            ImageBytes[ImageIndex] = image;//缓存图像
                            // The sample line index equals the ring slot. Once the ring wraps,
                            // newer frames overwrite older lines at the same index in both the
                            // display ring and the sample.
                            Spe.AddLineData(ImageIndex, grabData.Values);//添加数据
                            // Example with 5 slots: slot 4 is followed by slot 0, while ImageNum
                            // keeps counting past the ring length.
                            ImageIndex = ImageIndex + 1 >= ImageBytes.Length ? 0 : ImageIndex + 1;
                            ImageNum++;
                        }
                        catch (Exception ex)
                        {
                            // A failing frame is logged and skipped. If the failure happens before
                            // the index update, ImageIndex and ImageNum do not advance for it.
                            LogTool.WriteLog("PreData方法保存错误 grabData.Values.Length =" + grabData.Values.Length, ex);
                            continue;
                        }
                    }
                }
            }
            try
            {
                // The line count is the processed frames, at most the ring size used for line
                // indices, since the file holds no more lines than that.
                Spe.Hdr.Lines = Math.Min(ImageNum, ImageBytes.Length);
                // Only a wrapped ring needs reordering. Example with 5 slots and 7 frames:
                // ImageIndex is 2 and ShiftX gets 3, the number of slots from the next write
                // position, where the oldest kept lines start, to the end of the ring.
                if (GrabNumber > ImageBytes.Length)
                {
                    SpeHandles.ShiftX(Spe, ImageBytes.Length - ImageIndex);
                }
            }
            catch (Exception ex)
            {
                LogTool.WriteLog("PreData方法中对数据进行ShiftX错误", ex);
            }
            finally
            {
                // The completion flag and callback run even when the header update or the shift
                // throws, so a waiting caller is still notified.
                IsGrabCompleted = true;
                GrabCompleted?.Invoke();
                LogTool.WriteLog("总共处理完的帧数=" + ImageNum);
            }
        }
        /// <summary>
        /// 自动曝光
        /// </summary>
        public static void CalAutoExposeTime()
        {
            try
            {
                // AutoExposure is called with fixed arguments. The exposure is changed only when
                // it returns true; otherwise the current exposure stays.
                if (Camera.AutoExposure(out float autoExposeTime, 500f, 200000f, 0.8f, 0.1f, 10, 10000f)) { Camera.SetExposureTime(autoExposeTime); }
            }
            catch (Exception ex)
            {
                // Any failure, including a null Camera, comes out as a new Exception with a
                // prefixed message, and the original exception is not attached as its inner
                // exception.
                throw new Exception("自动曝光异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 获取当前相机最终的头文件
        /// </summary>
        public static HDR CreateHdr()
        {
            // The default RGB bands come from the display channels used in original mode.
            var defaultBands = new uint[] { (uint)GlobalSettings.DisplaySetting.OriginalRedChannel, (uint)GlobalSettings.DisplaySetting.OriginalGreenChannel, (uint)GlobalSettings.DisplaySetting.OriginalBlueChannel };
            var dataType = GlobalSettings.CameraSetting.PixelFormat.Value == EnumPixelFormat.Mono8 ? 1 : 12;
            // Lines starts equal to Samples, the ring length, and PreData later sets it to the
            // number of lines actually kept. The dark-current flag is recorded as set only for
            // GrabData grabs, matching PreData, which leaves white and black reference frames
            // uncorrected.
            return new HDR
            {
                Samples = (int)GlobalSettings.CameraSetting.Samples.Value,
                Lines = (int)GlobalSettings.CameraSetting.Samples.Value,
                Bands = (int)GlobalSettings.CameraSetting.Bands.Value,
                HeaderOffset = 0,
                DataType = dataType,
                Interleave = EnumInterleave.BIL,
                DefaultBands = defaultBands,
                WaveLength = GlobalSettings.CameraSetting.Wavelength.Value,
                DeductingDarkCurrent = GrabType == EnumGrabType.GrabData ? GlobalSettings.CalibrationSetting.DeductingDarkCurrent : false,
                SN = GlobalSettings.CameraSetting.SerialNumber,
                SpaceBinning = (uint)GlobalSettings.CameraSetting.SampleBinning.Value,
                SpectrumBinning = (uint)GlobalSettings.CameraSetting.BandBinning.Value,
                ExposureTime = (int)GlobalSettings.CameraSetting.ExposureTime.Value,
                Gain = (int)GlobalSettings.CameraSetting.Gain.Value,
                FXModel=GlobalSettings.CameraSetting.FXModel
            };
        }
        /// <summary>
        /// 刷新图像字节
        /// </summary>
        public static void RefreshImageBytes()
        {
            // Without a sample there is nothing to render, and the ring and counters are left as
            // they are.
            if (Spe == null) { return; }
            // The whole sample is rendered from its first line, so with ImageIndex at 0
            // MeasuredImage copies the rows in order without unrolling them.
            ImageNum = Spe.Lines;
            ImageIndex = 0;
            var funcs = new FuncHandler();
            // A display mode not listed here leaves ImageBytes unchanged, although ImageNum and
            // ImageIndex have already been reset.
            switch (GlobalSettings.DisplaySetting.DisplayMode)
            {
                case EnumDisplayMode.Original:
                    ImageBytes = funcs.FuncOriginalImageBySpe()?.Invoke(Spe);
                    break;
                case EnumDisplayMode.Reflectivity:
                    ImageBytes = funcs.FuncReflectanceImageBySpe()?.Invoke(Spe);
                    break;
                case EnumDisplayMode.CIERGB:
                    ImageBytes = funcs.FuncCIERGBImageBySpe()?.Invoke(Spe);
                    break;
                default:
                    break;
            }
        }
    }
}
