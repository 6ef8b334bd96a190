/*
 * Drives one camera through the GxIAPINET library and keeps its settings in the application's
 * appSettings. The constructor enumerates devices, opens the chosen one exclusively with its first
 * stream, tunes the GigE packet size and caches the frame size. initGxCam must then be called; it
 * takes each setting from the config file, or else from the camera's current value, and writes it
 * back to the device. Each set method changes one feature within fixed bounds and saves it to the
 * exe configuration, so the next initGxCam restores it. StartGxCam has to run before
 * GetImageBuffer or GetRawBuffer can return frames, and StopGxCam ends acquisition.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GxIAPINET;
using System.Configuration;

namespace GxCam
{
    public class GxCam
    {
        // 是否打开设备
        bool m_bIsOpen = false;

        // 是否已开始采集
        bool m_bIsSnap = false;

        // 设备相关
        IGXFactory m_objIGXFactory = null;
        /// <summary>
        /// Opened in the constructor; stays null when the requested index had no device, and the
        /// set methods assume the feature control taken from it is present.
        /// </summary>
        IGXDevice m_objIGXDevice = null;
        IGXStream m_objIGXStream = null;
        /// <summary>
        /// Remote feature control, meaning the camera's own features, used by initGxCam and every
        /// set method.
        /// </summary>
        IGXFeatureControl m_objIGXFeatureControl = null;
        /// <summary>
        /// Host-side stream features, used only to choose the buffer handling mode in StartGxCam.
        /// </summary>
        IGXFeatureControl m_objIGXStreamFeatureControl = null;

        /// <summary>
        /// Read once in the constructor; setAWBRoi and setAWBRoiOffset use these as the frame
        /// bounds.
        /// </summary>
        public int m_nWidth;
        public int m_nHeight;
        /// <summary>
        /// Byte count that GetRawBuffer copies out of each frame.
        /// </summary>
        int m_nPayloadSize;
        /// <summary>
        /// Three bytes per pixel times width times height, for example 1280 x 1024 gives 3,932,160
        /// bytes, the size of each GetImageBuffer result.
        /// </summary>
        public int m_nColorSize;
        bool m_bIsColor;

        /// <summary>
        /// AWB region fields mirror the device and the config file; each size is bounded by the
        /// matching offset and each offset by the matching size.
        /// </summary>
        public long m_AWBROIWidth;
        public long m_AWBROIHeight;
        public long m_AWBROIOffsetX;
        public long m_AWBROIOffsetY;

        /// <summary>
        /// Gain values are held as long, so fractional device values lose their fraction when read.
        /// </summary>
        public long m_Gain;
        public long m_AutoGainMin;
        public long m_AutoGainMax;
        public int m_ExpectedGrayValue;

        public long m_AutoExposureTimeMin;
        public long m_AutoExposureTimeMax;

        /// <summary>
        /// Set to false by the constructor when no device exists at the requested index; callers
        /// can test it before using the object.
        /// </summary>
        public bool isdeviceexsit = true;
        public string m_BalanceWhiteAuto = "";
        public string m_AWBLampHouse = "";
        public string m_GainAuto = "";
        public string m_ExposureAuto = "";
        /// <summary>
        /// The list order defines what the index argument of the enum setters means, for example
        /// index 1 selects "Continuous" and index 2 "Once".
        /// </summary>
        List<string> List_AWBValue = new List<string>() { "Off", "Continuous", "Once" };
        /// <summary>
        /// Seven lamp presets, so setAWBLamp accepts indexes 0 to 6.
        /// </summary>
        List<string> List_AWBLamp = new List<string>() { "Adaptive", "D65", "Fluorescence", "Incandescent", "D75", "D50", "U30" };
        List<string> List_GainAuto = new List<string>() { "Off", "Continuous", "Once" };
        List<string> List_ExposureAuto = new List<string>() { "Off", "Continuous", "Once" };

        /// <summary>
        /// Runs the whole body only when a device was opened. Without one it does nothing and still
        /// returns 0.
        /// </summary>
        public int initGxCam()
        {
            // 设置固定采集模式连续采集
            if (m_objIGXFeatureControl != null)
            {
                // Continuous mode keeps frames coming after AcquisitionStart until
                // AcquisitionStop, which the image getters rely on.
                m_objIGXFeatureControl.GetEnumFeature("AcquisitionMode").SetValue("Continuous");

                //带宽管理
                m_objIGXFeatureControl.GetEnumFeature("DeviceLinkThroughputLimitMode").SetValue("Off");

                // BalanceWhiteAuto
                m_BalanceWhiteAuto = GxCam.ReadSetting("BalanceWhiteAuto");
                // ReadSetting gives null only when the key is absent or the config cannot be read;
                // an empty string in the file is passed to the device as it stands.
                if (m_BalanceWhiteAuto == null)
                {
                    m_BalanceWhiteAuto = m_objIGXFeatureControl.GetEnumFeature("BalanceWhiteAuto").GetValue();
                }
                m_objIGXFeatureControl.GetEnumFeature("BalanceWhiteAuto").SetValue(m_BalanceWhiteAuto);

                // AWBLampHouse
                m_AWBLampHouse = GxCam.ReadSetting("AWBLampHouse");
                if (m_AWBLampHouse == null)
                {
                    m_AWBLampHouse = m_objIGXFeatureControl.GetEnumFeature("AWBLampHouse").GetValue();
                }
                m_objIGXFeatureControl.GetEnumFeature("AWBLampHouse").SetValue(m_AWBLampHouse);

                // AWBROIWidth
                string AWBROIWidth = GxCam.ReadSetting("AWBROIWidth");
                // TryParse fails on null, empty or non-numeric text, and each of those falls back
                // to the device's current value. The value is then written back, so the field and
                // the device agree.
                if (!long.TryParse(AWBROIWidth, out m_AWBROIWidth))
                {
                    m_AWBROIWidth = m_objIGXFeatureControl.GetIntFeature("AWBROIWidth").GetValue();
                }
                // Width and height are written before the offsets.
                m_objIGXFeatureControl.GetIntFeature("AWBROIWidth").SetValue(m_AWBROIWidth);

                // AWBROIHeight
                string AWBROIHeight = GxCam.ReadSetting("AWBROIHeight");
                if (!long.TryParse(AWBROIHeight, out m_AWBROIHeight))
                {
                    m_AWBROIHeight = m_objIGXFeatureControl.GetIntFeature("AWBROIHeight").GetValue();
                }
                m_objIGXFeatureControl.GetIntFeature("AWBROIHeight").SetValue(m_AWBROIHeight);

                // AWBROIOffsetX
                string AWBROIOffsetX = GxCam.ReadSetting("AWBROIOffsetX");
                if (!long.TryParse(AWBROIOffsetX, out m_AWBROIOffsetX))
                {
                    m_AWBROIOffsetX = m_objIGXFeatureControl.GetIntFeature("AWBROIOffsetX").GetValue();
                }
                m_objIGXFeatureControl.GetIntFeature("AWBROIOffsetX").SetValue(m_AWBROIOffsetX);

                // AWBROIOffsetY
                string AWBROIOffsetY = GxCam.ReadSetting("AWBROIOffsetY");
                if (!long.TryParse(AWBROIOffsetY, out m_AWBROIOffsetY))
                {
                    m_AWBROIOffsetY = m_objIGXFeatureControl.GetIntFeature("AWBROIOffsetY").GetValue();
                }
                m_objIGXFeatureControl.GetIntFeature("AWBROIOffsetY").SetValue(m_AWBROIOffsetY);

                // GainAuto
                m_GainAuto = GxCam.ReadSetting("GainAuto");
                if (m_GainAuto == null)
                {
                    m_GainAuto = m_objIGXFeatureControl.GetEnumFeature("GainAuto").GetValue();
                }
                m_objIGXFeatureControl.GetEnumFeature("GainAuto").SetValue(m_GainAuto);

                // Gain
                if (m_GainAuto == "Off")
                {
                    // The selector is set before Gain so that the Gain feature addresses the
                    // AnalogAll channel. Fixed gain is only loaded when auto gain is Off.
                    m_objIGXFeatureControl.GetEnumFeature("GainSelector").SetValue("AnalogAll");
                    string Gain = GxCam.ReadSetting("Gain");
                    if (!long.TryParse(Gain, out m_Gain))
                    {
                        // The cast truncates; a device gain of 6.8 becomes 6, and 6 is what gets
                        // written back on the next line.
                        m_Gain = (long)m_objIGXFeatureControl.GetFloatFeature("Gain").GetValue();
                    }
                    m_objIGXFeatureControl.GetFloatFeature("Gain").SetValue(m_Gain);
                }

                // AutoGainMin
                string AutoGainMin = GxCam.ReadSetting("AutoGainMin");
                if (!long.TryParse(AutoGainMin, out m_AutoGainMin))
                {
                    m_AutoGainMin = (long)m_objIGXFeatureControl.GetFloatFeature("AutoGainMin").GetValue();
                }
                m_objIGXFeatureControl.GetFloatFeature("AutoGainMin").SetValue(m_AutoGainMin);

                // AutoGainMax
                string AutoGainMax = GxCam.ReadSetting("AutoGainMax");
                if (!long.TryParse(AutoGainMax, out m_AutoGainMax))
                {
                    m_AutoGainMax = (long)m_objIGXFeatureControl.GetFloatFeature("AutoGainMax").GetValue();
                }
                m_objIGXFeatureControl.GetFloatFeature("AutoGainMax").SetValue(m_AutoGainMax);

                // ExpectedGrayValue
                string ExpectedGrayValue = GxCam.ReadSetting("ExpectedGrayValue");
                // Parsed as int, unlike the long settings around it.
                if (!int.TryParse(ExpectedGrayValue, out m_ExpectedGrayValue))
                {
                    m_ExpectedGrayValue = (int)m_objIGXFeatureControl.GetIntFeature("ExpectedGrayValue").GetValue();
                }
                m_objIGXFeatureControl.GetIntFeature("ExpectedGrayValue").SetValue(m_ExpectedGrayValue);


                // ExposureAuto
                m_ExposureAuto = GxCam.ReadSetting("ExposureAuto");
                if (m_ExposureAuto == null)
                {
                    m_ExposureAuto = m_objIGXFeatureControl.GetEnumFeature("ExposureAuto").GetValue();
                }
                m_objIGXFeatureControl.GetEnumFeature("ExposureAuto").SetValue(m_ExposureAuto);

                // AutoExposureTimeMin
                string AutoExposureTimeMin = GxCam.ReadSetting("AutoExposureTimeMin");
                if (!long.TryParse(AutoExposureTimeMin, out m_AutoExposureTimeMin))
                {
                    m_AutoExposureTimeMin = (long)m_objIGXFeatureControl.GetFloatFeature("AutoExposureTimeMin").GetValue();
                }
                m_objIGXFeatureControl.GetFloatFeature("AutoExposureTimeMin").SetValue(m_AutoExposureTimeMin);

                // AutoExposureTimeMax
                string AutoExposureTimeMax = GxCam.ReadSetting("AutoExposureTimeMax");
                if (!long.TryParse(AutoExposureTimeMax, out m_AutoExposureTimeMax))
                {
                    m_AutoExposureTimeMax = (long)m_objIGXFeatureControl.GetFloatFeature("AutoExposureTimeMax").GetValue();
                }
                m_objIGXFeatureControl.GetFloatFeature("AutoExposureTimeMax").SetValue(m_AutoExposureTimeMax);


                // The frame rate limit is switched on and fixed at 30 after all the exposure
                // settings.
                m_objIGXFeatureControl.GetEnumFeature("AcquisitionFrameRateMode").SetValue("On");
                m_objIGXFeatureControl.GetFloatFeature("AcquisitionFrameRate").SetValue(30);
            }

            return 0;
        }
        /// <summary>
        /// An out-of-range index is silently ignored; otherwise the mode is applied to the device
        /// and saved to the config file.
        /// </summary>
        public void setBlanceWhiteAuto(int index)
        {
            if (index >= List_AWBValue.Count || index < 0)
            {
                return;
            }

            m_BalanceWhiteAuto = List_AWBValue[index];
            m_objIGXFeatureControl.GetEnumFeature("BalanceWhiteAuto").SetValue(m_BalanceWhiteAuto);
            GxCam.AddUpdateAppSettings("BalanceWhiteAuto", m_BalanceWhiteAuto);
        }
        /// <summary>
        /// Same pattern as setBlanceWhiteAuto, indexing the lamp preset list.
        /// </summary>
        public void setAWBLamp(int index)
        {
            if (index >= List_AWBLamp.Count || index < 0)
            {
                return;
            }

            m_AWBLampHouse = List_AWBLamp[index];
            m_objIGXFeatureControl.GetEnumFeature("AWBLampHouse").SetValue(m_AWBLampHouse);
            GxCam.AddUpdateAppSettings("AWBLampHouse", m_AWBLampHouse);
        }
        /// <summary>
        /// Both checks must pass before anything is written. Example: m_nWidth 1920 and
        /// m_AWBROIOffsetX 200 allow widths 0 to 1720, and 1721 is rejected.
        /// </summary>
        public void setAWBRoi(int width, int height)
        {
            if (width > (m_nWidth  - m_AWBROIOffsetX) || width < 0)
            {
                return;
            }

            if (height > (m_nHeight - m_AWBROIOffsetY) || height < 0)
            {
                return;
            }

            m_AWBROIWidth = width;
            m_AWBROIHeight = height;
            m_objIGXFeatureControl.GetIntFeature("AWBROIWidth").SetValue(m_AWBROIWidth);
            GxCam.AddUpdateAppSettings("AWBROIWidth", m_AWBROIWidth.ToString());
            m_objIGXFeatureControl.GetIntFeature("AWBROIHeight").SetValue(m_AWBROIHeight);
            GxCam.AddUpdateAppSettings("AWBROIHeight", m_AWBROIHeight.ToString());
        }
        /// <summary>
        /// Offsets are bounded by the current ROI size. For example, a frame 1920 wide with an ROI
        /// 800 wide allows x from 0 to 1120. To both grow and move the region, call these setters
        /// in the order that keeps each intermediate rectangle inside the frame.
        /// </summary>
        public void setAWBRoiOffset(int x, int y)
        {
            if (x > (m_nWidth - m_AWBROIWidth) || x < 0)
            {
                return;
            }

            if (y > (m_nHeight - m_AWBROIHeight) || y < 0)
            {
                return;
            }

            m_AWBROIOffsetX = x;
            m_AWBROIOffsetY = y;
            m_objIGXFeatureControl.GetIntFeature("AWBROIOffsetX").SetValue(x);
            GxCam.AddUpdateAppSettings("AWBROIOffsetX", x.ToString());
            m_objIGXFeatureControl.GetIntFeature("AWBROIOffsetY").SetValue(y);
            GxCam.AddUpdateAppSettings("AWBROIOffsetY", y.ToString());
        }
        /// <summary>
        /// Switching to Off does not reapply m_Gain; setGain must be called afterwards to push a
        /// fixed gain.
        /// </summary>
        public void setGainAuto(int index)
        {
            if (index >= List_GainAuto.Count || index < 0)
            {
                return;
            }

            m_GainAuto = List_GainAuto[index];
            m_objIGXFeatureControl.GetEnumFeature("GainAuto").SetValue(m_GainAuto);
            GxCam.AddUpdateAppSettings("GainAuto", m_GainAuto);
        }
        /// <summary>
        /// A long compared with 23.9 accepts 0 to 23. The value is stored even while auto gain is
        /// on, but it only reaches the device and the config file when GainAuto is "Off".
        /// </summary>
        public void setGain(long value)
        {
            if (value < 0 || value > 23.9)
            {
                return;
            }

            m_Gain = value;
            if (m_GainAuto == "Off")
            {
                m_objIGXFeatureControl.GetFloatFeature("Gain").SetValue(m_Gain);
                GxCam.AddUpdateAppSettings("Gain", m_Gain.ToString());
            }
        }
        /// <summary>
        /// Accepts 0 to 23, the same bounds as setGain.
        /// </summary>
        public void setAutoGainMin(long value)
        {
            if (value < 0 || value > 23.9)
            {
                return;
            }

            m_AutoGainMin = value;
            m_objIGXFeatureControl.GetFloatFeature("AutoGainMin").SetValue(m_AutoGainMin);
            GxCam.AddUpdateAppSettings("AutoGainMin", m_AutoGainMin.ToString());
        }
        public void setAutoGainMax(long value)
        {
            if (value < 0 || value > 23.9)
            {
                return;
            }

            m_AutoGainMax = value;
            m_objIGXFeatureControl.GetFloatFeature("AutoGainMax").SetValue(m_AutoGainMax);
            GxCam.AddUpdateAppSettings("AutoGainMax", m_AutoGainMax.ToString());
        }
        public void setExposureAuto(int index)
        {
            if (index >= List_ExposureAuto.Count || index < 0)
            {
                return;
            }

            m_ExposureAuto = List_ExposureAuto[index];
            m_objIGXFeatureControl.GetEnumFeature("ExposureAuto").SetValue(m_ExposureAuto);
            GxCam.AddUpdateAppSettings("ExposureAuto", m_ExposureAuto);
        }
        /// <summary>
        /// Accepts 20 to 1000000 inclusive; the same bounds apply to the maximum.
        /// </summary>
        public void setAutoExposureTimeMin(long value)
        {
            if (value < 20 || value > 1000000)
            {
                return;
            }

            m_AutoExposureTimeMin = value;
            m_objIGXFeatureControl.GetFloatFeature("AutoExposureTimeMin").SetValue(m_AutoExposureTimeMin);
            GxCam.AddUpdateAppSettings("AutoExposureTimeMin", m_AutoExposureTimeMin.ToString());
        }
        public void setAutoExposureTimeMax(long value)
        {
            if (value < 20 || value > 1000000)
            {
                return;
            }

            m_AutoExposureTimeMax = value;
            m_objIGXFeatureControl.GetFloatFeature("AutoExposureTimeMax").SetValue(m_AutoExposureTimeMax);
            GxCam.AddUpdateAppSettings("AutoExposureTimeMax", m_AutoExposureTimeMax.ToString());
        }
        /// <summary>
        /// Accepts 0 to 255 inclusive.
        /// </summary>
        public void setExpectedGrayValue(int value)
        {
            if (value < 0 || value > 255)
            {
                return;
            }

            m_ExpectedGrayValue = value;
            m_objIGXFeatureControl.GetIntFeature("ExpectedGrayValue").SetValue(m_ExpectedGrayValue);
            GxCam.AddUpdateAppSettings("ExpectedGrayValue", m_ExpectedGrayValue.ToString());
        }
        /// <summary>
        /// CameraSelect is an index into the enumerated device list. When no device exists at that
        /// index, the object is left with no device, stream or feature control and isdeviceexsit
        /// false.
        /// </summary>
        public GxCam(int CameraSelect = 0)
        {
            // 获取枚举设备
            m_objIGXFactory = IGXFactory.GetInstance();
            // The factory must be initialised before any enumeration or open call.
            m_objIGXFactory.Init();
            List<IGXDeviceInfo> listGXDeviceInfo = new List<IGXDeviceInfo>();
            // The handles are still null here, so these close calls do nothing on a new object.
            __CloseStream();
            __CloseDevice();
            // Fills listGXDeviceInfo with the devices found.
            m_objIGXFactory.UpdateDeviceList(200, listGXDeviceInfo);

            // 相机不存在
            if (listGXDeviceInfo.Count <= CameraSelect)
            {
                // Reached when CameraSelect is not a valid index, for example one device found and
                // CameraSelect 1, since 1 <= 1.
                Console.WriteLine("No devices found!");
                isdeviceexsit = false;
                return;
            }

            // 打开设备
            m_objIGXDevice = m_objIGXFactory.OpenDeviceBySN(listGXDeviceInfo[CameraSelect].GetSN(), GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
            // Exclusive access means no other process can open the camera while this object holds
            // it.
            m_objIGXFeatureControl = m_objIGXDevice.GetRemoteFeatureControl();

            // 开启流通道
            if (m_objIGXDevice != null)
            {
                // The first stream channel is the one every later grab reads from.
                m_objIGXStream = m_objIGXDevice.OpenStream(0);
                m_objIGXStreamFeatureControl = m_objIGXStream.GetFeatureControl();
            }

            // 设置设备数据包长度
            GX_DEVICE_CLASS_LIST objDeviceClass = m_objIGXDevice.GetDeviceInfo().GetDeviceClass();
            // Packet size tuning applies only to GigE Vision devices, and only when the camera
            // implements GevSCPSPacketSize.
            if (GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_GEV == objDeviceClass)
            {
                // 判断设备是否支持流通道数据包功能
                if (m_objIGXFeatureControl.IsImplemented("GevSCPSPacketSize"))
                {
                    // 获取当前网络环境的最优包长值
                    uint nPacketSize = m_objIGXStream.GetOptimalPacketSize();
                    // 将最优包长值设置为当前设备的流通道包长值
                    m_objIGXFeatureControl.GetIntFeature("GevSCPSPacketSize").SetValue(nPacketSize);
                }
            }

            // 获取设备的基础信息
            if (m_objIGXDevice != null)
            {
                // Cached once; later changes to Width, Height or PayloadSize on the device are not
                // seen by the buffer sizes below.
                m_nPayloadSize = (int)m_objIGXDevice.GetRemoteFeatureControl().GetIntFeature("PayloadSize").GetValue();
                m_nWidth = (int)m_objIGXDevice.GetRemoteFeatureControl().GetIntFeature("Width").GetValue();
                m_nHeight = (int)m_objIGXDevice.GetRemoteFeatureControl().GetIntFeature("Height").GetValue();
                // Always computed with the colour stride, so the buffer is sized for RGB24
                // whatever m_bIsColor says.
                m_nColorSize = __GetStride(m_nWidth, true) * m_nHeight;

                // 判断是否为彩色相机
                if (m_objIGXDevice.GetRemoteFeatureControl().IsImplemented("PixelColorFilter"))
                {
                    // A camera with no PixelColorFilter feature, or one reporting "None", leaves
                    // m_bIsColor false.
                    string strPixelColorFilter = m_objIGXDevice.GetRemoteFeatureControl().GetEnumFeature("PixelColorFilter").GetValue();
                    if ("None" != strPixelColorFilter)
                    {
                        m_bIsColor = true;
                    }
                }
            }
        }

       /// <summary>
       /// 开采
       /// </summary>
       public int StartGxCam()
        {
            // Order matters: the host stream starts grabbing before the camera is told to start,
            // so the first frames have buffers to land in. Returns 0 on success and -1 if any step
            // throws.
            int ret = 0;
            try
            {
                // 设置采集缓冲区处理模式为OldestFirst
                if (m_objIGXStreamFeatureControl != null)
                {
                    // OldestFirst hands frames out in arrival order.
                    m_objIGXStreamFeatureControl.GetEnumFeature("StreamBufferHandlingMode").SetValue("OldestFirst");
                }

                // 开启流通道采集
                if (m_objIGXStream != null)
                {
                    m_objIGXStream.StartGrab();
                }

                // 发送开采命令
                if (m_objIGXFeatureControl != null)
                {
                    m_objIGXFeatureControl.GetCommandFeature("AcquisitionStart").Execute();
                }

                // 开采标志
                m_bIsSnap = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // On failure m_bIsSnap keeps its previous value, and steps already done are not
                // undone.
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// 停采
        /// </summary>
        public int StopGxCam()
        {
            // Stops in the reverse order of StartGxCam: the camera stops sending first, then the
            // host stream stops grabbing. Returns 0 or -1 like StartGxCam.
            int ret = 0;

            try
            {
                // 发送停采命令
                if (m_objIGXFeatureControl != null)
                {
                    m_objIGXFeatureControl.GetCommandFeature("AcquisitionStop").Execute();
                }

                // 关闭流通道采集
                if (m_objIGXStream != null)
                {
                    m_objIGXStream.StopGrab();
                }

                // 停采标志
                m_bIsSnap = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// Returns one RGB24 frame of m_nColorSize bytes, or null when there is no stream or any
        /// step throws, including a timeout.
        /// </summary>
        public byte[] GetImageBuffer()
        {
            byte[] Image = null;
            try
            {
                uint timeout = 500;

                // 清空输出队列
                if (m_objIGXStream != null)
                {
                    // Discards queued frames so the frame returned was captured after this call,
                    // not taken from the backlog.
                    m_objIGXStream.FlushQueue();
                }

                // 获取采集图像
                if (m_objIGXStream != null)
                {
                    // Waits up to timeout milliseconds; if no frame arrives in time, the exception
                    // goes to the catch and null is returned.
                    IImageData objIImageData = m_objIGXStream.GetImage(timeout);
                    // The returned pointer is not used; the conversion below supplies the data.
                    objIImageData.GetBuffer();

                    // Converts with neighbour Bayer interpolation from bits 0 to 7, with the flip
                    // flag set. The pointer refers to the library's memory, so it is copied out
                    // before Destroy.
                    IntPtr Address = objIImageData.ConvertToRGB24(GX_VALID_BIT_LIST.GX_BIT_0_7, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR, true);

                    // 拷贝图像
                    Image = new byte[m_nColorSize];
                    // Exactly m_nColorSize bytes are copied, so the device's frame size must still
                    // match the cached width and height.
                    Marshal.Copy(Address, Image, 0, m_nColorSize);

                    // BGR 转换为 RGB
                    for (int index = 0; index < m_nColorSize; index += 3)
                    {
                        // Swaps the first and third byte of each triple, for example 10, 20, 30
                        // becomes 30, 20, 10. m_nColorSize is a multiple of 3, so index + 2 stays
                        // in range.
                        byte temp = Image[index];
                        Image[index] = Image[index + 2];
                        Image[index + 2] = temp;
                    }                                   

                    // 释放数据
                    objIImageData.Destroy();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // null when no stream exists or an exception occurred.
            return Image;
        }
        /// <summary>
        /// Same flush, grab and copy flow as GetImageBuffer, but it returns 8-bit raw data of
        /// m_nPayloadSize bytes with no channel swap.
        /// </summary>
        public byte[] GetRawBuffer()
        {
            byte[] Image = null;
            try
            {
                uint timeout = 500;

                // 清空输出队列
                if (m_objIGXStream != null)
                {
                    m_objIGXStream.FlushQueue();
                }

                // 获取采集图像
                if (m_objIGXStream != null)
                {
                    IImageData objIImageData = m_objIGXStream.GetImage(timeout);

                    // Keeps bits 0 to 7 of each pixel.
                    IntPtr Address = objIImageData.ConvertToRaw8(GX_VALID_BIT_LIST.GX_BIT_0_7);

                    // 拷贝图像
                    Image = new byte[m_nPayloadSize];
                    Marshal.Copy(Address, Image, 0, m_nPayloadSize);

                    // 释放数据
                    objIImageData.Destroy();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return Image;
        }

        /// <summary>
        /// Bytes per row: 3 per pixel for colour, 1 otherwise. The only caller passes true.
        /// </summary>
        private int __GetStride(int nWidth, bool bIsColor)
        {
            if (bIsColor)
            {
                return nWidth * 3;
            }
            else
            {
                return nWidth;
            }
        }

        /// <summary>
        /// Exceptions are swallowed. Nulling the fields makes repeated calls harmless.
        /// </summary>
        public void __CloseStream()
        {
            // 判断流对象是否为空
            try
            {
                if (m_objIGXStream != null)
                {
                    // 关闭流对象
                    m_objIGXStream.Close();
                    m_objIGXStream = null;
                    m_objIGXStreamFeatureControl = null;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Same pattern as __CloseStream; the stream should be closed before its device.
        /// </summary>
        public void __CloseDevice()
        {
            // 判断设备句柄是否为空
            try
            {
                if (m_objIGXDevice != null)
                {
                    // 关闭设备句柄
                    m_objIGXDevice.Close();
                    m_objIGXDevice = null;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// AppSettings returns null for a missing key, and a configuration error also maps to null,
        /// which initGxCam treats as "use the device value".
        /// </summary>
        public static string ReadSetting(string key)
        {
            try
            {
                return ConfigurationManager.AppSettings[key];
            }
            catch (ConfigurationErrorsException)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds the key if missing, otherwise overwrites it, then saves only the modified entries
        /// to the exe's config file. Configuration errors are swallowed, so a failed save leaves
        /// the device changed but the file unchanged.
        /// </summary>
        public static void AddUpdateAppSettings(string key, string value)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                configFile.Save(ConfigurationSaveMode.Modified);
                // Without this refresh, ConfigurationManager.AppSettings, and so ReadSetting,
                // would keep returning the cached value rather than the one just saved.
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
            }
        }
    }
}
