// Stand-in for the Galaxy SDK for .NET (GxIAPINET) and a simulated camera, used because neither can be had here.
// It holds only the members that GxCam calls; the cameras live in this process.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    public enum GX_ACCESS_MODE
    {
        GX_ACCESS_EXCLUSIVE
    }

    public enum GX_DEVICE_CLASS_LIST
    {
        GX_DEVICE_CLASS_GEV
    }

    public enum GX_VALID_BIT_LIST
    {
        GX_BIT_0_7
    }

    public enum GX_BAYER_CONVERT_TYPE_LIST
    {
        GX_RAW2RGB_NEIGHBOUR
    }

    public class IGXFactory
    {
        static readonly IGXFactory m_objInstance = new IGXFactory();

        // simulated cameras, kept with their feature values while the process runs
        readonly List<IGXDevice> m_listDevice = new List<IGXDevice>();
        int m_nDeviceCount = 0;

        public static IGXFactory GetInstance()
        {
            return m_objInstance;
        }

        /// <summary>
        /// This does nothing in this stub, unlike the SDK, where Init initialises the library.
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// nTimeout is ignored because nothing is searched for. Cameras are made in memory, and
        /// their count is read from GXIAPINET_CAMERAS on each call. A camera once made is kept, so
        /// a later smaller count only hides it: with 2 and then 0, the list comes back empty and
        /// OpenDeviceBySN can reach neither camera.
        /// </summary>
        public void UpdateDeviceList(uint nTimeout, List<IGXDeviceInfo> listGXDeviceInfo)
        {
            // GXIAPINET_CAMERAS: how many cameras are connected, 1 if unset
            if (!int.TryParse(Environment.GetEnvironmentVariable("GXIAPINET_CAMERAS"), out m_nDeviceCount))
            {
                m_nDeviceCount = 1;
            }

            listGXDeviceInfo.Clear();
            for (int i = 0; i < m_nDeviceCount; i++)
            {
                if (i == m_listDevice.Count)
                {
                    m_listDevice.Add(new IGXDevice(new IGXDeviceInfo("SIM" + (i + 1).ToString("D5"))));
                }
                listGXDeviceInfo.Add(m_listDevice[i].GetDeviceInfo());
            }
        }

        public IGXDevice OpenDeviceBySN(string strSN, GX_ACCESS_MODE emAccessMode)
        {
            for (int i = 0; i < m_nDeviceCount; i++)
            {
                if (m_listDevice[i].GetDeviceInfo().GetSN() == strSN)
                {
                    m_listDevice[i].Open();
                    return m_listDevice[i];
                }
            }
            throw new InvalidOperationException("No device with SN " + strSN);
        }
    }

    public class IGXDeviceInfo
    {
        readonly string m_strSN;

        internal IGXDeviceInfo(string strSN)
        {
            m_strSN = strSN;
        }

        public string GetSN()
        {
            return m_strSN;
        }

        /// <summary>
        /// This is fixed to GigE Vision here for every camera, where the SDK reports the real
        /// device class.
        /// </summary>
        public GX_DEVICE_CLASS_LIST GetDeviceClass()
        {
            return GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_GEV;
        }
    }

    public class IGXDevice
    {
        readonly IGXDeviceInfo m_objDeviceInfo;
        readonly IGXFeatureControl m_objFeatureControl = new IGXFeatureControl();
        bool m_bIsOpen = false;
        internal bool m_bIsAcquiring = false;

        internal IGXDevice(IGXDeviceInfo objDeviceInfo)
        {
            m_objDeviceInfo = objDeviceInfo;

            // remote features with their defaults: a 640 x 480 Bayer RG camera, 8 bits a pixel
            string[] astrEnum =
            {
                "AcquisitionMode", "Continuous", "DeviceLinkThroughputLimitMode", "On",
                "BalanceWhiteAuto", "Off", "AWBLampHouse", "Adaptive", "GainAuto", "Off",
                "GainSelector", "AnalogAll", "ExposureAuto", "Off", "AcquisitionFrameRateMode", "Off",
                "PixelColorFilter", "BayerRG"
            };
            for (int i = 0; i < astrEnum.Length; i += 2)
            {
                m_objFeatureControl.Add(astrEnum[i], astrEnum[i + 1]);
            }
            m_objFeatureControl.Add("AWBROIWidth", 640L);
            m_objFeatureControl.Add("AWBROIHeight", 480L);
            m_objFeatureControl.Add("AWBROIOffsetX", 0L);
            m_objFeatureControl.Add("AWBROIOffsetY", 0L);
            m_objFeatureControl.Add("ExpectedGrayValue", 120L);
            m_objFeatureControl.Add("GevSCPSPacketSize", 576L);
            m_objFeatureControl.Add("PayloadSize", 640L * 480L);
            m_objFeatureControl.Add("Width", 640L);
            m_objFeatureControl.Add("Height", 480L);
            m_objFeatureControl.Add("Gain", 0.0);
            m_objFeatureControl.Add("AutoGainMin", 0.0);
            m_objFeatureControl.Add("AutoGainMax", 16.0);
            m_objFeatureControl.Add("AutoExposureTimeMin", 20.0);
            m_objFeatureControl.Add("AutoExposureTimeMax", 100000.0);
            m_objFeatureControl.Add("AcquisitionFrameRate", 60.0);
            m_objFeatureControl.AddCommand("AcquisitionStart", () => m_bIsAcquiring = true);
            m_objFeatureControl.AddCommand("AcquisitionStop", () => m_bIsAcquiring = false);
        }

        internal void Open()
        {
            if (m_bIsOpen)
            {
                throw new InvalidOperationException("Device " + m_objDeviceInfo.GetSN() + " is open already");
            }
            m_bIsOpen = true;
        }

        public IGXFeatureControl GetRemoteFeatureControl()
        {
            return m_objFeatureControl;
        }

        /// <summary>
        /// nStreamID is ignored, and each call makes a new stream object.
        /// </summary>
        public IGXStream OpenStream(uint nStreamID)
        {
            return new IGXStream(this);
        }

        public IGXDeviceInfo GetDeviceInfo()
        {
            return m_objDeviceInfo;
        }

        public void Close()
        {
            m_bIsOpen = false;
        }
    }

    public class GXFeature<T>
    {
        T m_value;

        internal GXFeature(T value)
        {
            m_value = value;
        }

        public T GetValue()
        {
            return m_value;
        }

        public void SetValue(T value)
        {
            m_value = value;
        }
    }

    public class GXCommandFeature
    {
        readonly Action m_action;

        internal GXCommandFeature(Action action)
        {
            m_action = action;
        }

        public void Execute()
        {
            m_action();
        }
    }

    public class IGXFeatureControl
    {
        // each name is held under one type only
        readonly Dictionary<string, object> m_dictFeature = new Dictionary<string, object>();

        internal void Add<T>(string strName, T value)
        {
            m_dictFeature.Add(strName, new GXFeature<T>(value));
        }

        internal void AddCommand(string strName, Action action)
        {
            m_dictFeature.Add(strName, new GXCommandFeature(action));
        }

        public bool IsImplemented(string strName)
        {
            return m_dictFeature.ContainsKey(strName);
        }

        public GXFeature<string> GetEnumFeature(string strName)
        {
            return __GetFeature<GXFeature<string>>(strName, "enum");
        }

        public GXFeature<long> GetIntFeature(string strName)
        {
            return __GetFeature<GXFeature<long>>(strName, "int");
        }

        public GXFeature<double> GetFloatFeature(string strName)
        {
            return __GetFeature<GXFeature<double>>(strName, "float");
        }

        public GXCommandFeature GetCommandFeature(string strName)
        {
            return __GetFeature<GXCommandFeature>(strName, "command");
        }

        T __GetFeature<T>(string strName, string strType) where T : class
        {
            m_dictFeature.TryGetValue(strName, out object objFeature);
            if (objFeature is T)
            {
                return (T)objFeature;
            }
            throw new InvalidOperationException("No " + strType + " feature " + strName);
        }
    }

    public class IGXStream
    {
        readonly IGXDevice m_objDevice;
        readonly IGXFeatureControl m_objFeatureControl = new IGXFeatureControl();
        bool m_bIsGrab = false;

        internal IGXStream(IGXDevice objDevice)
        {
            m_objDevice = objDevice;
            m_objFeatureControl.Add("StreamBufferHandlingMode", "NewestOnly");
        }

        public IGXFeatureControl GetFeatureControl()
        {
            return m_objFeatureControl;
        }

        /// <summary>
        /// This is a fixed value, where the SDK works the size out for the actual link.
        /// </summary>
        public uint GetOptimalPacketSize()
        {
            // the simulated link's packet size
            return 1500;
        }

        public void StartGrab()
        {
            m_bIsGrab = true;
        }

        public void StopGrab()
        {
            m_bIsGrab = false;
        }

        public void FlushQueue()
        {
            // each frame is made on demand, so none wait
        }

        /// <summary>
        /// nTimeout is never waited on. Unless both a grab and acquisition are running, this throws
        /// at once. Otherwise a new frame is built on each call, unlike the SDK, which waits up to
        /// nTimeout for a frame delivered by the camera.
        /// </summary>
        public IImageData GetImage(uint nTimeout)
        {
            if (!m_bIsGrab || !m_objDevice.m_bIsAcquiring)
            {
                throw new TimeoutException("GetImage: no frame within " + nTimeout + " ms");
            }

            // the scene is a plain colour field (R, G, B) seen through the Bayer RG filter
            IGXFeatureControl objRemote = m_objDevice.GetRemoteFeatureControl();
            int nWidth = (int)objRemote.GetIntFeature("Width").GetValue();
            int nHeight = (int)objRemote.GetIntFeature("Height").GetValue();
            byte[] abyScene = { 200, 120, 40 };
            byte[] abyRaw = new byte[nWidth * nHeight];
            for (int y = 0; y < nHeight; y++)
            {
                for (int x = 0; x < nWidth; x++)
                {
                    abyRaw[y * nWidth + x] = abyScene[(x & 1) + (y & 1)];
                }
            }
            return new IImageData(nWidth, nHeight, abyRaw);
        }

        public void Close()
        {
            m_bIsGrab = false;
        }
    }

    public class IImageData
    {
        readonly int m_nWidth;
        readonly int m_nHeight;
        readonly byte[] m_abyRaw;
        readonly List<IntPtr> m_listMemory = new List<IntPtr>();
        readonly IntPtr m_pRaw;

        internal IImageData(int nWidth, int nHeight, byte[] abyRaw)
        {
            m_nWidth = nWidth;
            m_nHeight = nHeight;
            m_abyRaw = abyRaw;
            m_pRaw = __Alloc(abyRaw);
        }

        public IntPtr GetBuffer()
        {
            return m_pRaw;
        }

        public IntPtr ConvertToRaw8(GX_VALID_BIT_LIST emValidBits)
        {
            // the frame has 8 bits a pixel, so bits 0-7 are all of them
            return __Alloc(m_abyRaw);
        }

        /// <summary>
        /// emConvertType and bFlag are ignored, so one fixed interpolation runs whatever is asked,
        /// unlike the SDK, where the conversion type chooses the algorithm.
        /// </summary>
        public IntPtr ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlag)
        {
            // nearest neighbour: R and B from the pixel's 2 x 2 Bayer RG cell, G its own or its neighbour in the row
            byte[] abyBGR = new byte[m_nWidth * m_nHeight * 3];
            for (int y = 0; y < m_nHeight; y++)
            {
                for (int x = 0; x < m_nWidth; x++)
                {
                    int nIndex = (y * m_nWidth + x) * 3;
                    int nCell = (y & ~1) * m_nWidth + (x & ~1);
                    abyBGR[nIndex] = m_abyRaw[nCell + m_nWidth + 1];
                    abyBGR[nIndex + 1] = m_abyRaw[y * m_nWidth + (((x + y) & 1) == 1 ? x : x ^ 1)];
                    abyBGR[nIndex + 2] = m_abyRaw[nCell];
                }
            }
            return __Alloc(abyBGR);
        }

        public void Destroy()
        {
            foreach (IntPtr pMemory in m_listMemory)
            {
                Marshal.FreeHGlobal(pMemory);
            }
            m_listMemory.Clear();
        }

        IntPtr __Alloc(byte[] abyData)
        {
            IntPtr pMemory = Marshal.AllocHGlobal(abyData.Length);
            Marshal.Copy(abyData, 0, pMemory, abyData.Length);
            m_listMemory.Add(pMemory);
            return pMemory;
        }
    }
}
