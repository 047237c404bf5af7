// Stand-in for the framework's pages that can ask for a temporary admin passcode (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum TempAdminAccessPasscodePage
    {
        PasscodeConfiguration,
        TakeAdminRights,
        RunAll,
        AutoDiag,
        DefaultOrPartialScan,
        ComprehensiveScan,
        TroubleShootGuideOrBsod,
        BSODLog,
        HardwareQuickTests,
        HWTileScan,
        HWTileComponent,
        HWTileRec,
        SystemOptimization,
        Driver,
        GetSupport,
        Connect,
    }
}
