/*
 * Describes hardware options in two ways: as power-of-two bit values that can be OR-ed into one
 * integer, and as structs holding one bool per option in the same order.
 */
using System.Runtime.InteropServices;

namespace VMSNetworkClassLib.VMSBluetooth
{
    public enum enumABConfigBits
    {
        SignMovementEN = 1,
        BecaonEN = 2,
        AutoDimEN = 4,
        ExtraBeaconEN = 8,
        BecaonSound = 16,
        /// <summary>
        /// Value 0x20 is unused, so this option sits at bit 6; for example, SignMovementEN |
        /// AutoSignMoveEN = 0x41.
        /// </summary>
        AutoSignMoveEN = 0x40,
        ManualSignMoveEN = 0x80,
        PilotLightEN = 0x100,
        FrontControllerEN = 0x200

    }
    [StructLayout(LayoutKind.Sequential)]
    public struct ABHWConfigFlags
    {
        bool SignMovement;
        bool Becaon;
        bool AutoDim;
        bool ExtraBeacon;
        bool BecaonSound;
        bool AutoSignMove;
        bool ManualSignMove;
        bool PilotLight;
        bool FrontController;
    }
    public enum enumVMSHWConfigBits
    {
        VMS=1,
        AB=2,
        Radar=4
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct VMSHWConfigFlags
    {
        bool VMS;
        bool AB;
        bool Radar;
    }
}
