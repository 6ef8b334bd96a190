// GxCam's jobs on the simulated cameras of stubs/GxIAPINET; settings go to the test host's config file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using GxIAPINET;
using Xunit;

// the tests share the simulated cameras and one settings file
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GxCamTests
{
    /// <summary>
    /// xUnit makes a new instance for each test. The constructor therefore wipes saved settings,
    /// and Dispose closes every camera the test made and resets the camera count. This matters
    /// because the simulated cameras live on in the process-wide factory, and opening one that is
    /// still open throws.
    /// </summary>
    public class GxCamTests : IDisposable
    {
        readonly List<GxCam.GxCam> m_listCam = new List<GxCam.GxCam>();

        public GxCamTests()
        {
            // each test starts with no saved settings
            Configuration objConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Clear empties appSettings in the test host's config file. RefreshSection then makes
            // the next ConfigurationManager read load the file instead of the cached section.
            objConfig.AppSettings.Settings.Clear();
            objConfig.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Every GxCam made is listed, even one that found no device, so that Dispose closes it
        /// too.
        /// </summary>
        GxCam.GxCam Open(int nCameraSelect)
        {
            GxCam.GxCam objCam = new GxCam.GxCam(nCameraSelect);
            m_listCam.Add(objCam);
            return objCam;
        }

        /// <summary>
        /// This reads GxCam's private m_objIGXFeatureControl by reflection to see what actually
        /// reached the camera, so renaming that field breaks these tests.
        /// </summary>
        static IGXFeatureControl Remote(GxCam.GxCam objCam)
        {
            FieldInfo objField = typeof(GxCam.GxCam).GetField("m_objIGXFeatureControl", BindingFlags.NonPublic | BindingFlags.Instance);
            return (IGXFeatureControl)objField.GetValue(objCam);
        }

        public void Dispose()
        {
            foreach (GxCam.GxCam objCam in m_listCam)
            {
                objCam.__CloseStream();
                objCam.__CloseDevice();
            }
            // Unsetting the variable makes the next UpdateDeviceList fall back to one camera.
            Environment.SetEnvironmentVariable("GXIAPINET_CAMERAS", null);
        }

        [Fact]
        public void OpensTheSelectedCamera()
        {
            GxCam.GxCam objCam = Open(0);
            Assert.True(objCam.isdeviceexsit);
            Assert.Equal(640, objCam.m_nWidth);
            Assert.Equal(480, objCam.m_nHeight);

            // With two cameras, index 1 exists and index 2 lies past the end.
            Environment.SetEnvironmentVariable("GXIAPINET_CAMERAS", "2");
            Assert.True(Open(1).isdeviceexsit);
            Assert.False(Open(2).isdeviceexsit);

            Environment.SetEnvironmentVariable("GXIAPINET_CAMERAS", "0");
            Assert.False(Open(0).isdeviceexsit);
        }

        [Fact]
        public void InitAppliesSavedSettingsElseTheCameras()
        {
            GxCam.GxCam objCam = Open(0);
            // The width is saved before initGxCam, so init must take 320 from the config file.
            // ExpectedGrayValue was not saved, so it must keep the camera's own value.
            GxCam.GxCam.AddUpdateAppSettings("AWBROIWidth", "320");
            long nCameraGray = Remote(objCam).GetIntFeature("ExpectedGrayValue").GetValue();

            Assert.Equal(0, objCam.initGxCam());
            Assert.Equal(320, objCam.m_AWBROIWidth);
            Assert.Equal(320, Remote(objCam).GetIntFeature("AWBROIWidth").GetValue());
            Assert.Equal(nCameraGray, objCam.m_ExpectedGrayValue);
        }

        [Fact]
        public void SettersSetAndSaveValuesInRange()
        {
            GxCam.GxCam objCam = Open(0);
            // Each setter is called once in range and once out of range. The asserts show that
            // mode 3, gray 256 and an exposure maximum of 19 (below the camera's minimum of 20)
            // change neither the camera nor the saved value.
            objCam.setBlanceWhiteAuto(1);
            objCam.setBlanceWhiteAuto(3);
            objCam.setExpectedGrayValue(100);
            objCam.setExpectedGrayValue(256);
            objCam.setAutoExposureTimeMax(5000);
            objCam.setAutoExposureTimeMax(19);

            Assert.Equal("Continuous", Remote(objCam).GetEnumFeature("BalanceWhiteAuto").GetValue());
            Assert.Equal("Continuous", GxCam.GxCam.ReadSetting("BalanceWhiteAuto"));
            Assert.Equal(100, Remote(objCam).GetIntFeature("ExpectedGrayValue").GetValue());
            Assert.Equal("100", GxCam.GxCam.ReadSetting("ExpectedGrayValue"));
            Assert.Equal(5000, Remote(objCam).GetFloatFeature("AutoExposureTimeMax").GetValue());
            Assert.Equal("5000", GxCam.GxCam.ReadSetting("AutoExposureTimeMax"));
        }

        [Fact]
        public void GainIsSavedOnlyWhileGainAutoIsOff()
        {
            GxCam.GxCam objCam = Open(0);
            objCam.setGainAuto(0);
            objCam.setGain(5);
            // Gain 24 is refused, so 5 stays both on the camera and in the config file.
            objCam.setGain(24);
            Assert.Equal(5, Remote(objCam).GetFloatFeature("Gain").GetValue());
            Assert.Equal("5", GxCam.GxCam.ReadSetting("Gain"));

            // With GainAuto on, setGain changes neither the camera gain nor the saved one.
            objCam.setGainAuto(1);
            objCam.setGain(7);
            Assert.Equal(5, Remote(objCam).GetFloatFeature("Gain").GetValue());
            Assert.Equal("5", GxCam.GxCam.ReadSetting("Gain"));
        }

        [Fact]
        public void AWBRoiMustStayInTheFrame()
        {
            GxCam.GxCam objCam = Open(0);
            // A 600 x 400 ROI in a 640 x 480 frame leaves 40 columns and 80 rows for the offset,
            // so an X offset of 41 is refused and nothing is saved. The offset 40, 80 fits
            // exactly. After that, width 601 at offset 40 would end at 641, past 640, so the width
            // stays 600.
            objCam.setAWBRoi(600, 400);
            objCam.setAWBRoiOffset(41, 0);
            Assert.Null(GxCam.GxCam.ReadSetting("AWBROIOffsetX"));

            objCam.setAWBRoiOffset(40, 80);
            objCam.setAWBRoi(601, 400);
            Assert.Equal("600", GxCam.GxCam.ReadSetting("AWBROIWidth"));
            Assert.Equal("40", GxCam.GxCam.ReadSetting("AWBROIOffsetX"));
            Assert.Equal("80", GxCam.GxCam.ReadSetting("AWBROIOffsetY"));
            Assert.Equal(600, Remote(objCam).GetIntFeature("AWBROIWidth").GetValue());
        }

        [Fact]
        public void GrabsRGBAndRawFramesWhileAcquiring()
        {
            GxCam.GxCam objCam = Open(0);
            // Before StartGxCam nothing is acquiring, so no frame is returned.
            Assert.Null(objCam.GetImageBuffer());

            Assert.Equal(0, objCam.StartGxCam());
            byte[] abyRGB = objCam.GetImageBuffer();
            byte[] abyRaw = objCam.GetRawBuffer();
            Assert.Equal(640 * 480 * 3, abyRGB.Length);
            Assert.Equal(640 * 480, abyRaw.Length);
            // Pixel (0, 0) sits on an R site of the Bayer RG pattern. Its R is raw[0], its G is
            // the right neighbour raw[1], and its B is the diagonal raw[641], which is row 1,
            // column 1 of a 640-wide frame. So GxCam's RGB buffer must start in R, G, B order.
            Assert.Equal(new[] { abyRaw[0], abyRaw[1], abyRaw[641] }, new[] { abyRGB[0], abyRGB[1], abyRGB[2] });

            Assert.Equal(0, objCam.StopGxCam());
            Assert.Null(objCam.GetImageBuffer());
        }

        [Fact]
        public void ClosedCameraOpensAgain()
        {
            GxCam.GxCam objCam = Open(0);
            // Closing the device clears the stub's open flag, so a second GxCam can open the same
            // serial number without the already-open exception.
            objCam.__CloseStream();
            objCam.__CloseDevice();
            Assert.True(Open(0).isdeviceexsit);
        }
    }
}
