// Example caller of GxCam: opens camera number args[0] (default 0), applies its saved settings,
// grabs one RGB and one raw frame, then stops and closes the camera.
using System;

int nCameraSelect = args.Length > 0 ? int.Parse(args[0]) : 0;
GxCam.GxCam objGxCam = new GxCam.GxCam(nCameraSelect);
// With no camera at that index the program exits with code 1 before any setting is applied.
if (!objGxCam.isdeviceexsit)
{
    return 1;
}

objGxCam.initGxCam();
Console.WriteLine($"Camera {nCameraSelect}: {objGxCam.m_nWidth} x {objGxCam.m_nHeight}");
Console.WriteLine($"White balance {objGxCam.m_BalanceWhiteAuto}, lamp {objGxCam.m_AWBLampHouse}, ROI {objGxCam.m_AWBROIWidth} x {objGxCam.m_AWBROIHeight} at ({objGxCam.m_AWBROIOffsetX}, {objGxCam.m_AWBROIOffsetY})");
Console.WriteLine($"Gain auto {objGxCam.m_GainAuto}, gain {objGxCam.m_Gain}, auto gain {objGxCam.m_AutoGainMin}-{objGxCam.m_AutoGainMax}, expected gray {objGxCam.m_ExpectedGrayValue}");
Console.WriteLine($"Exposure auto {objGxCam.m_ExposureAuto}, auto exposure {objGxCam.m_AutoExposureTimeMin}-{objGxCam.m_AutoExposureTimeMax} us");

objGxCam.StartGxCam();
// Both grabs need StartGxCam first, because without acquisition GetImageBuffer gives null, as the
// tests show.
byte[] abyRGB = objGxCam.GetImageBuffer();
byte[] abyRaw = objGxCam.GetRawBuffer();
if (abyRGB != null)
{
    Console.WriteLine($"RGB frame: {abyRGB.Length} bytes, first pixel R {abyRGB[0]} G {abyRGB[1]} B {abyRGB[2]}");
}
if (abyRaw != null)
{
    Console.WriteLine($"Raw frame: {abyRaw.Length} bytes");
}

// Acquisition is stopped before the stream and then the device are closed.
objGxCam.StopGxCam();
objGxCam.__CloseStream();
objGxCam.__CloseDevice();
// Exit code 0 comes only when both the RGB and the raw frame arrived.
return abyRGB != null && abyRaw != null ? 0 : 1;
